using System.Windows;
using Common.Core.Serialization;
using Common;

namespace iBetterChargeWin.Properties
{
    /// <summary>
    /// The program's settings, kept in the settings file that XmlFileSettingsSaverFactory puts in
    /// the application resources.
    /// </summary>
    public sealed class Settings
    {
        private static readonly Settings s_Default = new Settings();
        private UserSettings m_UserSettings;

        public static Settings Default
        {
            get { return s_Default; }
        }

        /// <summary>
        /// The settings file, or null when there is none.
        /// </summary>
        internal static SettingsSaverBase Saver
        {
            get { return Application.Current != null ? Application.Current.Resources[ResourceKeys.SettingsFile] as SettingsSaverBase : null; }
        }

        /// <summary>
        /// Read from the settings file on first use; new settings when it holds none.
        /// </summary>
        public UserSettings UserSettings
        {
            get
            {
                lock (this)
                {
                    if (this.m_UserSettings == null)
                        this.m_UserSettings = (Saver != null ? Saver.Get(typeof(UserSettings)) as UserSettings : null) ?? new UserSettings();
                    return this.m_UserSettings;
                }
            }
        }
    }
}
