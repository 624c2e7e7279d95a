using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Xml.Serialization;
using iBetterChargeWin.Model.Data;

namespace iBetterChargeWin.Properties
{
    /// <summary>
    /// The user's settings, one section of the settings file.
    /// </summary>
    public sealed class UserSettings
    {
        private List<CommercialPair> m_CommercialPairs = new List<CommercialPair>();

        /// <summary>
        /// The commercials already shown.
        /// </summary>
        public List<CommercialPair> CommercialPairs
        {
            get { return this.m_CommercialPairs; }
            set { this.m_CommercialPairs = value; }
        }

        public bool HasTweeted { get; set; }

        /// <summary>
        /// Writes these settings to the settings file.
        /// </summary>
        [XmlIgnore]
        public ICommand SaveCommand
        {
            get { return new SaveSettingsCommand(this); }
        }

        private sealed class SaveSettingsCommand : ICommand
        {
            private readonly UserSettings m_Settings;

            public SaveSettingsCommand(UserSettings settings)
            {
                this.m_Settings = settings;
            }

            public event EventHandler CanExecuteChanged { add { } remove { } }

            public bool CanExecute(object parameter)
            {
                return Settings.Saver != null;
            }

            public void Execute(object parameter)
            {
                if (this.CanExecute(parameter))
                    Settings.Saver.Set(this.m_Settings);
            }
        }
    }
}
