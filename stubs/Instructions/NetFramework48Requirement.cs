/*
 * Part of the sample install instruction: the product needs .NET Framework 4.8.
 */
using InstInterface.Requirements;
using Microsoft.Win32;

namespace Instructions
{
    public class NetFramework48Requirement : ProductRequirement
    {
        /// <summary>
        /// The Release value of .NET Framework 4.8.
        /// </summary>
        private const int Release48 = 528040;

        public NetFramework48Requirement()
        {
            WarningText = "Не установлен .NET Framework 4.8";
            ExternalLink = "https://dotnet.microsoft.com/download/dotnet-framework/net48";
        }

        public override void Define()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
            {
                IsAvailable = key?.GetValue("Release") is int release && release >= Release48;
            }
        }
    }
}
