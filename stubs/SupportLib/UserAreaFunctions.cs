/*
 * Stand-in for the maker's SupportLib library: the state shared by the account service's client.
 */
using InstGlobal;

namespace SupportLib
{
    public class UserAreaFunctions
    {
        private static UserAreaFunctions instance;

        public static UserAreaFunctions Instance => instance ?? (instance = new UserAreaFunctions());

        /// <summary>
        /// When set, each request to the service is written to the log.
        /// </summary>
        public bool NeedTraceRequests { get; set; }

        /// <summary>
        /// Set when the service can't be reached; every sign-in then answers it.
        /// </summary>
        public ErrCode? Error { get; internal set; }

        /// <summary>
        /// Returns the login to show for a saved login; error tells whether the account is known.
        /// </summary>
        public string ResolveUserLogin(string login, out ErrCode error)
        {
            error = UserOperations.FindPasswordHash(login) != null ? ErrCode.None : ErrCode.WrongCredentials;
            return login;
        }
    }
}
