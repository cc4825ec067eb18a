using System;
using System.Text;

namespace Alnotor
{
    public static class GO
    {
        /// <summary>The base id carried by a cloud token (Base64 text); a token that is not Base64 is the id itself.</summary>
        public static string DecryptForDevice(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                return token;
            }

            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(token));
            }
            catch (FormatException)
            {
                return token;
            }
        }
    }
}
