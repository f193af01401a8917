/*
 * Stand-in for the maker's hardware-id program, a device tool: writes an id derived from this
 * machine into the file named by its argument.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace HidGen
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: hidgen <output file>");
                return 1;
            }
            var machine = string.Join("|", Environment.MachineName, Environment.ProcessorCount,
                Environment.OSVersion, Environment.Is64BitOperatingSystem);
            using (var sha = SHA256.Create())
            {
                File.WriteAllText(args[0], BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(machine))).Replace("-", string.Empty));
            }
            return 0;
        }
    }
}
