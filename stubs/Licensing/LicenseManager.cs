// Stand-in for the licence check (Alnotor.Licensing): there is no licence, so every check refuses.
using System;
using Alnotor.Infrastructure;

namespace Alnotor.Licensing
{
    public static class LicenseManager
    {
        public enum DeviceType
        {
            Default
        }

        /// <summary>Always throws LicensingException: no key is ever accepted.</summary>
        public static void CheckLicense(string[] licenceDirs, string deviceId, AppInstanceInfo app, object licenceData, object environmentId,
            bool checkSupport = false, DeviceType deviceType = default(DeviceType), DateTime? now = null, DateTime? releaseDate = null)
        {
            throw new LicensingException("No licence for device " + deviceId);
        }
    }
}
