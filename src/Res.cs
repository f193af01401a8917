/*
 * Wraps a ResourceManager over the InstHostWpf.Res resources of this assembly and exposes each
 * entry as a static string property whose getter looks the entry up by the property's own name.
 * The class caches nothing itself: every read calls GetString, which uses the current UI culture
 * and falls back through parent cultures to the neutral resources.
 */
using System.Resources;

namespace InstHostWpf
{
    /// <summary>
    /// Texts of the pages and of the log, from Res.resx.
    /// </summary>
    internal static class Res
    {
        /// <summary>
        /// The base name must match the embedded resource's full name, which is the namespace plus
        /// the file name without .resources. Constructing the manager does not check this; if no
        /// resources exist under that name for the culture or its fallbacks, the first GetString
        /// throws MissingManifestResourceException.
        /// </summary>
        private static readonly ResourceManager manager = new ResourceManager("InstHostWpf.Res", typeof(Res).Assembly);

        /// <summary>
        /// nameof makes each key equal the property name, so renaming a property also changes the
        /// key it reads. A key missing from the resx gives null rather than an exception, and the
        /// caller then gets null text.
        /// </summary>
        internal static string L95 => manager.GetString(nameof(L95));
        internal static string L97 => manager.GetString(nameof(L97));
        internal static string L531 => manager.GetString(nameof(L531));
        internal static string L690 => manager.GetString(nameof(L690));
        internal static string L110 => manager.GetString(nameof(L110));
        internal static string L106 => manager.GetString(nameof(L106));
        internal static string L140 => manager.GetString(nameof(L140));
        internal static string title0 => manager.GetString(nameof(title0));
        internal static string label1 => manager.GetString(nameof(label1));
        internal static string label3 => manager.GetString(nameof(label3));
        internal static string button0 => manager.GetString(nameof(button0));
        internal static string button1 => manager.GetString(nameof(button1));
        internal static string message0 => manager.GetString(nameof(message0));
        internal static string message1 => manager.GetString(nameof(message1));
        internal static string message2 => manager.GetString(nameof(message2));
        internal static string message3 => manager.GetString(nameof(message3));
        internal static string message4 => manager.GetString(nameof(message4));
        internal static string message5 => manager.GetString(nameof(message5));
        internal static string message6 => manager.GetString(nameof(message6));
        internal static string message7 => manager.GetString(nameof(message7));
        internal static string message8 => manager.GetString(nameof(message8));
        internal static string message9 => manager.GetString(nameof(message9));
        internal static string title2 => manager.GetString(nameof(title2));
        internal static string title3 => manager.GetString(nameof(title3));
        internal static string title4 => manager.GetString(nameof(title4));
        internal static string title5 => manager.GetString(nameof(title5));
        internal static string license => manager.GetString(nameof(license));
        /// <summary>
        /// Keys are matched with their case as written, because the manager's IgnoreCase is left
        /// false; label and a Label entry would be different keys.
        /// </summary>
        internal static string label => manager.GetString(nameof(label));
        internal static string label0 => manager.GetString(nameof(label0));
        internal static string L1391 => manager.GetString(nameof(L1391));
        internal static string L1257 => manager.GetString(nameof(L1257));
        internal static string L1334 => manager.GetString(nameof(L1334));
        internal static string L481 => manager.GetString(nameof(L481));
        internal static string L467 => manager.GetString(nameof(L467));
        internal static string L504 => manager.GetString(nameof(L504));
        internal static string L49 => manager.GetString(nameof(L49));
        internal static string L41 => manager.GetString(nameof(L41));
        internal static string L1463 => manager.GetString(nameof(L1463));
        internal static string L438 => manager.GetString(nameof(L438));
        internal static string L695 => manager.GetString(nameof(L695));
        internal static string L109 => manager.GetString(nameof(L109));
        internal static string L401 => manager.GetString(nameof(L401));
        internal static string L522 => manager.GetString(nameof(L522));
        internal static string L1237 => manager.GetString(nameof(L1237));
        internal static string L549 => manager.GetString(nameof(L549));
        internal static string L1298 => manager.GetString(nameof(L1298));
        internal static string L1302 => manager.GetString(nameof(L1302));
        internal static string L497 => manager.GetString(nameof(L497));
        internal static string L545 => manager.GetString(nameof(L545));
        internal static string L538 => manager.GetString(nameof(L538));
        internal static string L554 => manager.GetString(nameof(L554));
        internal static string L1419 => manager.GetString(nameof(L1419));
    }
}
