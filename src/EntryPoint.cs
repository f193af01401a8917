using System;
using System.Linq;
using System.Windows;
using InstGlobal;
using InstHostWpf.Forms;
using InstHostWpf.Services;
using InstInterface;

namespace InstHostWpf
{
    /// <summary>
    /// Start of the installer. Switches:
    /// /uninstall - uninstall the product;
    /// /extinstructions - take the instruction from every Instruction*.dll beside the exe;
    /// /trace - write each request to the account service into the log;
    /// /reloadlicense - sign in again and request the licence of the installed product.
    /// </summary>
    static class EntryPoint
    {
        public static bool NeedTraceRequests { get; set; }

        public static bool ExtInstallInstruction { get; set; }

        [STAThread]
        public static void Main(string[] args)
        {
            bool HasSwitch(string name) => args.Any(arg => string.Equals(arg, "/" + name, StringComparison.OrdinalIgnoreCase));

            InstHost.AppSettings.Instance.Uninstall = HasSwitch("uninstall");
            ExtInstallInstruction = HasSwitch("extinstructions");
            NeedTraceRequests = HasSwitch("trace");
            Logger.Write("Запуск установщика: " + string.Join(" ", args));

            var application = new Application();
            if (HasSwitch("reloadlicense"))
            {
                ReloadLicense();
                return;
            }
            application.Run(new InstallationWindow());
        }

        /// <summary>
        /// Signs the user in again for the product of the instruction and requests its licence.
        /// </summary>
        private static void ReloadLicense()
        {
            var loader = InstructionLoader.GetInstance();
            loader.LoadSoftInstructions(null);
            var authorizationService = AuthorizationService.GetInstance();
            authorizationService.CurrentProduct = loader.product;

            var description = loader.product.ProductDescription;
            if (new ReloadLicenseWindow(description).ShowDialog() == true)
            {
                authorizationService.GetLicense();
                MessageBox.Show(EnumSupport.GetEnumDescription(authorizationService.ErrorCode), description.Name);
            }
        }
    }
}
