// Stand-in for the licence check's exceptions (Alnotor.Licensing).
using System;

namespace Alnotor.Licensing
{
    public class LicensingException : Exception
    {
        public LicensingException(string message)
            : base(message)
        {
        }
    }

    /// <summary>The update support period ended before the release date of the update.</summary>
    public class SupportUntilLicensingException : LicensingException
    {
        public SupportUntilLicensingException(DateTime untilDate)
            : base("Update support ended on " + untilDate.ToShortDateString())
        {
            UntilDate = untilDate;
        }

        public DateTime UntilDate { get; private set; }
    }
}
