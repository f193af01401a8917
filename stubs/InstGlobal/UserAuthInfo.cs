/*
 * Stand-in for the maker's InstGlobal library: the signed-in user saved per product under
 * HKCU\Software\<manufacturer>\<locale>\<name>, so that the sign-in pages can fill it in again.
 */
using InstGlobal.UserAuth;
using Microsoft.Win32;

namespace InstGlobal
{
    public static class UserAuthInfo
    {
        private const string LoginValue = "Login";
        private const string PasswordHashValue = "PasswordHash";

        public static void StoreAuthInfoToRegistry(string manufacturer, string locale, string name, User user)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(KeyPath(manufacturer, locale, name)))
            {
                key.SetValue(LoginValue, user.Login ?? string.Empty);
                key.SetValue(PasswordHashValue, user.PasswordHash ?? string.Empty);
            }
        }

        /// <summary>
        /// Returns the saved user, or null when none was saved.
        /// </summary>
        public static User GetAuthInfoFromRegistry(string manufacturer, string locale, string name)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(KeyPath(manufacturer, locale, name)))
            {
                var login = key?.GetValue(LoginValue) as string;
                if (login == null)
                    return null;
                return new User { Login = login, PasswordHash = key.GetValue(PasswordHashValue) as string };
            }
        }

        private static string KeyPath(string manufacturer, string locale, string name)
        {
            return $@"Software\{manufacturer}\{locale}\{name}";
        }
    }
}
