/*
 * Stand-in for the maker's SupportLib library: the client of the maker's account and licence
 * service. The service itself is a plain local stand-in with no network: accounts are kept in a
 * file under the user's local application data, and the licence server always refuses. Each call
 * answers through its Done callback before it returns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using InstGlobal;
using InstGlobal.UserAuth;
using InstInterface;

namespace SupportLib
{
    public class UserOperations
    {
        private static readonly string accountsPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "InstHost", "accounts.txt");

        private static readonly object sync = new object();

        public Action<User, ErrCode> GetUserDone;
        public Action<string> CreateHardwareFileDone;
        public Action<List<SaleHardwareAccessibility>, ErrCode> GetAvailableSalesDone;
        public Action<User, bool, ErrCode> AddDemoSaleDone;
        public Action<ILicense, ErrCode> GetLicensesDone;
        public Action<string> GetProxifierLicenseKeyDone;

        /// <summary>
        /// Opens the account store; when it can't be opened, UserAreaFunctions.Error tells so.
        /// </summary>
        public void Init()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(accountsPath));
                File.AppendAllText(accountsPath, string.Empty);
                UserAreaFunctions.Instance.Error = null;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Logger.Write("Хранилище учётных записей недоступно", e);
                UserAreaFunctions.Instance.Error = ErrCode.NoServerConnection;
            }
        }

        /// <summary>
        /// Creates the account with a generated password and answers the user with its hash.
        /// </summary>
        public void RegisterDemoUser(User user, string locale)
        {
            Trace("RegisterDemoUser " + user.Login + " " + locale);
            lock (sync)
            {
                if (FindPasswordHash(user.Login) != null)
                {
                    GetUserDone?.Invoke(user, ErrCode.UserAlreadyExists);
                    return;
                }
                var password = new byte[12];
                using (var random = RandomNumberGenerator.Create())
                {
                    random.GetBytes(password);
                }
                user.PasswordHash = Hash(Convert.ToBase64String(password));
                File.AppendAllText(accountsPath, user.Login + "\t" + user.PasswordHash + Environment.NewLine);
            }
            GetUserDone?.Invoke(user, ErrCode.None);
        }

        /// <summary>
        /// Checks the password, or the saved hash when the password is empty.
        /// </summary>
        public void GetUser(User user)
        {
            Trace("GetUser " + user.Login);
            var stored = FindPasswordHash(user.Login);
            var given = string.IsNullOrEmpty(user.Password) ? user.PasswordHash : Hash(user.Password);
            if (stored == null || stored != given)
            {
                GetUserDone?.Invoke(user, ErrCode.WrongCredentials);
                return;
            }
            user.PasswordHash = stored;
            GetUserDone?.Invoke(user, ErrCode.None);
        }

        /// <summary>
        /// Runs the hardware-id program and answers the id that it writes.
        /// </summary>
        public void CreateHardwareFile(string path)
        {
            Trace("CreateHardwareFile");
            var output = Path.GetTempFileName();
            try
            {
                // Under Mono an .exe is started through the runtime.
                var onMono = Type.GetType("Mono.Runtime") != null;
                var start = new ProcessStartInfo(onMono ? "mono" : path, (onMono ? $"\"{path}\" " : string.Empty) + $"\"{output}\"")
                {
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                using (var process = Process.Start(start))
                {
                    process.WaitForExit();
                }
                CreateHardwareFileDone?.Invoke(File.ReadAllText(output).Trim());
            }
            finally
            {
                File.Delete(output);
            }
        }

        /// <summary>
        /// The licence server finds no sale that can be activated on this hardware.
        /// </summary>
        public void GetAvailableSales(User user, ProductDescription product, string hardwareId)
        {
            Trace("GetAvailableSales " + user.Login + " " + product.Name);
            GetAvailableSalesDone?.Invoke(new List<SaleHardwareAccessibility>(), ErrCode.None);
        }

        /// <summary>
        /// The licence server gives no licence.
        /// </summary>
        public void GetLicenses(User user, ProductDescription product, SaleHardwareAccessibility accessibility)
        {
            Trace("GetLicenses " + user.Login + " " + product.Name);
            GetLicensesDone?.Invoke(null, ErrCode.CannotActivateThisHardware);
        }

        /// <summary>
        /// The licence server adds no demo sale.
        /// </summary>
        public void AddDemoSaleForUser(User user, string locale, int typeId)
        {
            Trace("AddDemoSaleForUser " + user.Login);
            AddDemoSaleDone?.Invoke(user, false, ErrCode.CannotActivateThisHardware);
        }

        /// <summary>
        /// The licence server gives no proxifier key.
        /// </summary>
        public void GetProxifierLicenseKey(User user, SaleDescription sale)
        {
            Trace("GetProxifierLicenseKey " + user.Login);
            GetProxifierLicenseKeyDone?.Invoke(null);
        }

        /// <summary>
        /// Returns the saved hash of the login's password, or null for an unknown login.
        /// </summary>
        internal static string FindPasswordHash(string login)
        {
            lock (sync)
            {
                if (login == null || !File.Exists(accountsPath))
                    return null;
                return File.ReadAllLines(accountsPath)
                    .Select(line => line.Split('\t'))
                    .Where(account => account.Length == 2 && string.Equals(account[0], login, StringComparison.OrdinalIgnoreCase))
                    .Select(account => account[1])
                    .FirstOrDefault();
            }
        }

        private static string Hash(string password)
        {
            using (var sha = SHA256.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(password ?? string.Empty))).Replace("-", string.Empty);
            }
        }

        private static void Trace(string request)
        {
            if (UserAreaFunctions.Instance.NeedTraceRequests)
                Logger.Write("Запрос к сервису: " + request);
        }
    }
}
