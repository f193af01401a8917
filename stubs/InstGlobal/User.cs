/*
 * Stand-in for the maker's InstGlobal library: a user of the account service.
 */
namespace InstGlobal.UserAuth
{
    public class User
    {
        public string Login { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// The hash that the account service keeps; sent instead of the password when it is empty.
        /// </summary>
        public string PasswordHash { get; set; }
    }
}
