/*
 * Tests, reads and writes values of registry subkeys; every method works under HKEY_CURRENT_USER,
 * with paths relative to that hive.
 */
using InstInterface;
using Microsoft.Win32;
using System;

namespace InstHostWpf.Services
{
    static class RegistryActions
    {
        /// <summary>
        /// Check is subkey exists
        /// </summary>
        /// <param name="registryPath">String path of subkey</param>
        /// <returns>Is exists</returns>
        public static bool IsSubKeyExists(string registryPath)
        {
            // Opened read-only; a null key means the path does not exist.
            using (var softwareKey = Registry.CurrentUser.OpenSubKey(registryPath, false))
            {
                if (softwareKey == null)
                    return false;
                
                softwareKey.Close();
                return true;
            }
        }

        /// <summary>
        /// Returns false when the subkey is absent and create is false; with create set,
        /// CreateSubKey builds any missing intermediate keys before the value is written.
        /// </summary>
        public static bool WriteValueToSubKey(string registryPath, string name, object value, bool create = false)
        {
            if (!IsSubKeyExists(registryPath))
            {
                if (create)
                {
                    using (var softwareKey = Registry.CurrentUser.CreateSubKey(registryPath))
                    {
                        softwareKey.SetValue(name, value);
                        softwareKey.Close();
                        return true;
                    }
                }
                return false;
            }

            // Writable access is needed for SetValue; the key was confirmed to exist above.
            using (var softwareKey = Registry.CurrentUser.OpenSubKey(registryPath, true))
            {
                softwareKey.SetValue(name, value);
                softwareKey.Close();
                return true;
            }
        }

        public static object GetSubKeyValue(string registryPath, string name)
        {
            // If the key does not exist, softwareKey is null and so is the value returned.
            using (var softwareKey = Registry.CurrentUser.OpenSubKey(registryPath))
            {
                var value = softwareKey?.GetValue(name);
                softwareKey?.Close();
                return value;
            }
        }
    }
}
