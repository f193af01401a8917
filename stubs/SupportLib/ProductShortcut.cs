/*
 * Stand-in for the maker's SupportLib library: puts the product's shortcuts on the desktop as .url
 * files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using InstInterface;

namespace SupportLib
{
    public static class ProductShortcut
    {
        public static void CreateShortcuts(IProductInstallInstruction product, IProductInstallInstructionProcessor processor,
            Dictionary<string, string> shortcuts)
        {
            var desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            foreach (var shortcut in shortcuts)
            {
                File.WriteAllText(Path.Combine(desktop, shortcut.Key + ".url"),
                    "[InternetShortcut]\r\nURL=" + new Uri(shortcut.Value).AbsoluteUri + "\r\n");
                processor.ReportProgress("Создан ярлык " + shortcut.Key + " для " + product.ProductDescription.Name, 100);
            }
        }
    }
}
