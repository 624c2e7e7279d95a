using System;
using System.Collections.Generic;
using System.IO;

namespace App.Media {
    /// <summary>
    /// Finds the native device libraries and the user's data folders.
    /// </summary>
    internal static class ItunesLocator {
        private static readonly string[] components = { "iTunesMobileDevice.dll", "CoreFoundation.dll" };

        /// <summary>
        /// True when the native libraries stand beside the program, where the loader finds them.
        /// </summary>
        public static bool TryInstallLocatedComponents() {
            foreach (string component in components) {
                if (!File.Exists(Path.Combine(AppContext.BaseDirectory, component)))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The user's application data folder (folder &lt; 0) or the special folder given, or null
        /// when it does not exist.
        /// </summary>
        public static string GetUserAppDataPath(int folder) {
            Environment.SpecialFolder specialFolder = folder < 0 ? Environment.SpecialFolder.ApplicationData : (Environment.SpecialFolder)folder;
            string path = Environment.GetFolderPath(specialFolder);
            return Directory.Exists(path) ? path : null;
        }

        /// <summary>
        /// The dictionary a property list file holds, or null when the file is no such list.
        /// </summary>
        public static Dictionary<object, object> ReadPlistFile(string path) {
            try {
                return NativeCoreFoundation.CFObjectToManagedObject(NativeCoreFoundation.CreatePropertyListFromBytes(File.ReadAllBytes(path)), true) as Dictionary<object, object>;
            } catch {
                return null;
            }
        }
    }
}
