/*
 * Collects the requirements of every product instruction in Soft and evaluates each one. When any
 * requirement asks for a reboot, it records that in the registry, enables the shutdown privilege
 * and restarts Windows. Define runs the whole pass, and the Defined callback fires once the list
 * is complete, before any reboot starts. Results stay on the shared instance: Requirements lists
 * what was found, ContainsMissing reports any unavailable one and NeedReboot marks the reboot.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using InstInterface;
using Microsoft.Win32;
using InstInterface.Requirements;
using Application = System.Windows.Forms.Application;
using System.Collections.Generic;

namespace InstHostWpf.Services
{
    class RequirementService
    {
        private static RequirementService instance;

        /// <summary>
        /// Called with no arguments at the end of each Define pass; null means nobody listens.
        /// </summary>
        public Action Defined;

        /// <summary>
        /// Mirrors TOKEN_PRIVILEGES with a single privilege entry (count, 64-bit LUID, attributes),
        /// packed so AdjustTokenPrivileges reads the fields without padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TokPriv1Luid
        {
            public int Count;
            public long Luid;
            public int Attr;
        }

        internal const int SE_PRIVILEGE_ENABLED = 0x00000002;
        internal const int TOKEN_QUERY = 0x00000008;
        internal const int TOKEN_ADJUST_PRIVILEGES = 0x00000020;
        internal const string SE_SHUTDOWN_NAME = "SeShutdownPrivilege";
        /// <summary>
        /// Shutdown reason: planned, application, installation.
        /// </summary>
        internal const uint SHTDN_REASON_PLANNED_INSTALLATION = 0x80040002;

        [DllImport("advapi32.dll", SetLastError = true, ExactSpelling = true)]
        internal static extern bool AdjustTokenPrivileges(IntPtr htok, bool disall,
          ref TokPriv1Luid newst, int len, IntPtr prev, IntPtr relen);

        [DllImport("kernel32.dll", ExactSpelling = true)]
        internal static extern IntPtr GetCurrentProcess();

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool CloseHandle(IntPtr handle);

        [DllImport("advapi32.dll", SetLastError = true, ExactSpelling = true)]
        internal static extern bool OpenProcessToken(IntPtr h, int acc, ref IntPtr phtok);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool LookupPrivilegeValue(string host, string name,
            ref long pluid);

        /// <summary>
        /// Maps to InitiateSystemShutdownEx, whose last argument is the shutdown reason code.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "InitiateSystemShutdownEx")]
        private static extern int InitiateSystemShutdown(
          string lpMachineName,
          string lpMessage,
          int dwTimeout,
          bool bForceAppsClosed,
          bool bRebootAfterShutdown,
          uint dwReason);

        private readonly List<ProductRequirement> requirements = new List<ProductRequirement>(); 

        /// <summary>
        /// Possibility to create only one requirement service instance
        /// </summary>
        public static RequirementService GetInstance()
        {
            return instance ?? (instance = new RequirementService());
        }

        private RequirementService()
        {
        }

        public bool NoAddSoftware { get; set; }

        /// <summary>
        /// Product instructions whose requirements are inspected
        /// </summary>
        public List<IProductInstallInstruction> Soft { get; set; }

        public bool ContainsMissing
        {
            get
            {
                // True when at least one requirement reports IsAvailable as false; an empty list
                // gives false.
                return requirements.Select(req => req.IsAvailable).Contains(false);
            }
        }

        public List<ProductRequirement> Requirements
        {
            get { return requirements; }
        }

        /// <summary>
        /// Define only ever sets this to true, never back to false, so a true value from an earlier
        /// pass persists.
        /// </summary>
        public bool NeedReboot { get; set; }

        public void Define()
        {
            DefineRequirements();
        }

        private void DefineRequirements()
        {
            // Clears the previous pass so the list is rebuilt from scratch.
            if (Soft != null)
                requirements.Clear();

            var stop = false;
            foreach (var product in Soft)
            {
                if (stop)
                    break;
                    // Requirements already in the list by equality are not defined again, so a
                    // requirement shared by two products is evaluated once.
                    foreach (var requirement in product.GetRequirements())
                    {
                        if (!requirements.Contains(requirement))
                        {
                            // NoAddSoftware is copied onto each requirement before Define, so it
                            // evaluates with the current setting.
                            requirement.NoAddSoftware = NoAddSoftware;
                            requirement.Define();
                            requirements.Add(requirement);
                            // A BreakProccess requirement stops both loops: the inner break leaves
                            // this product and the stop flag keeps later products from being
                            // examined.
                            if (requirement.BreakProccess)
                            {
                                stop = true;
                                break;
                            }
                        }
                    }
            }
            foreach (var requirement in requirements)
            {
                if (requirement.NeedReboot)
                {
                    NeedReboot = true;
                    break;
                }
            }
            // Subscribers run before the reboot sequence, which ends the application.
            DefinedCall();
            if (NeedReboot)
            {
                NeedRebootToRegistry();
                SetPriv();
                // Reboots after a 10-second timeout without forcing applications closed, with
                // SHTDN_REASON_PLANNED_INSTALLATION as the reason.
                InitiateSystemShutdown(null, null, 10, false, true, SHTDN_REASON_PLANNED_INSTALLATION);
                Application.Exit();
            }
        }

        private void DefinedCall()
        {
            if (Defined != null)
                Defined();
        }

        private void NeedRebootToRegistry()
        {
            try
            {
                var run = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion", true);
                if (run != null)
                {
                    // Reuses the OfflineStateProducts subkey when present, else creates it.
                    var offStateProducts = run.GetSubKeyNames().Contains("OfflineStateProducts")
                        ? run.OpenSubKey("OfflineStateProducts", true)
                        : run.CreateSubKey("OfflineStateProducts");
                    if (offStateProducts != null)
                    {

                        // Stores the current local time as the 64-bit value from
                        // DateTime.ToBinary, which DateTime.FromBinary turns back into a date.
                        offStateProducts.SetValue("RestartNeeded", DateTime.Now.ToBinary());
                        offStateProducts.Close();
                    }
                    run.Close();
                }
            }
            catch (Exception e)
            {
                Logger.Write(@"Exception on NeedRebootTorRegistry " + e, e);
            }
        }

        private void SetPriv()
        {
            try
            {
                IntPtr token = IntPtr.Zero;
                // InitiateSystemShutdownEx needs SeShutdownPrivilege enabled in the process token,
                // so the privilege is looked up and enabled here.
                if (OpenProcessToken(GetCurrentProcess(), TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, ref token))
                {
                    // One privilege entry with the enabled attribute; the LUID starts at zero
                    // until the lookup fills it.
                    var tokenPrivileges = new TokPriv1Luid { Count = 1, Attr = SE_PRIVILEGE_ENABLED, Luid = 0 };
                    LookupPrivilegeValue(null, SE_SHUTDOWN_NAME, ref tokenPrivileges.Luid);
                    AdjustTokenPrivileges(token, false, ref tokenPrivileges, 0, IntPtr.Zero, IntPtr.Zero);
                    CloseHandle(token);
                }
            }
            catch (Exception e)
            {
                Logger.Write(@"Exception on NeedRebootTorRegistry " + e, e);
            }
        }
    }
}
