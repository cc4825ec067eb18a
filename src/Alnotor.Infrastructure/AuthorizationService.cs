using Alnotor.CompactForms;
using Alnotor.Utils;
using Alnotor.Warehouse;

namespace Alnotor.Infrastructure
{
    /// <summary>
    /// Login to an application that needs server authorization: the login form collects the user and password
    /// (IsForceAuth), the application is opened again with them and the user is logged in.
    /// </summary>
    public static class AuthorizationService
    {
        public static bool IsForceAuth { get; set; }

        public static string ForceAuthUser { get; set; }

        public static string ForceAuthPwd { get; set; }

        /// <summary>After the forced authorization the application is open: log in the user given then.</summary>
        public static bool TryForceAuthSecondLogin()
        {
            if (!IsForceAuth || string.IsNullOrEmpty(ForceAuthPwd))
            {
                return false;
            }

            var user = Environment.Users.FindById(ForceAuthUser) ?? Environment.Users.FindByName(ForceAuthUser);
            var ok = user != null && CheckPassword(user, ForceAuthPwd);
            IsForceAuth = false;
            ForceAuthUser = null;
            ForceAuthPwd = null;
            if (!ok)
            {
                return false;
            }

            FormStack.Session["currentUser"] = user;
            return true;
        }

        /// <summary>No saved login on this client.</summary>
        public static bool TryAutologin()
        {
            return false;
        }

        /// <summary>No device-based authorization on this client.</summary>
        public static bool TryAutoAuthorization()
        {
            return false;
        }

        /// <summary>The password matches the user's: plain text or its MD5 hash; no password accepts an empty entry.</summary>
        public static bool CheckPassword(User user, string password)
        {
            password = password ?? "";
            var stored = user.Password ?? "";
            if (stored == "" || MD5.IsMD5FromEmptyString(stored))
            {
                return password == "";
            }

            return stored == password || string.Equals(stored, MD5.GetHash(password), System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
