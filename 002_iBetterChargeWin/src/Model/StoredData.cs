using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.IO.IsolatedStorage;

using Common.Core;
using Common.Core.Serialization;


namespace iBetterChargeWin.Model
{
    #region Classes

    #region StoredData

    [XmlRoot("StoredData")]
    public sealed class StoredData
    {
        #region Instance members

        private Data.StoredDevicesCollection m_DevicesData;

        #endregion

        #region Constructors

        public StoredData()
        {
        }

        #endregion

        #region Public properties

        [XmlElement("DevicesData")]
        public Data.StoredDevicesCollection DevicesData
        {
            get
            {
                return m_DevicesData;
            }

            set
            {
                m_DevicesData = value;
            }
        }

        #endregion

        #region Public methods

        private static StoredData s_Current;
        private static SettingsSaverBase s_CurrentSaver;
        public static StoredData GetCurrent(SettingsSaverBase saver = null)
        {
            if (saver == null)
                saver = s_CurrentSaver;

            if (saver != null && (s_CurrentSaver != saver || s_Current == null))
            {
                s_CurrentSaver = saver;
                s_Current = saver.Get(typeof(StoredData)) as StoredData;
            }
            return s_Current;
        }

        public static SettingsSaverBase CurrentSaver 
        { 
            get { return s_CurrentSaver; } 
            set 
            {
                s_CurrentSaver = value;
            } 
        }

        public bool Save(SettingsSaverBase saver = null)
        {
            if (saver == null)
                saver = s_CurrentSaver;

            s_Current = this;
            if (saver != null)
            {
                s_CurrentSaver = saver;
                return saver.Set(this);
            }
            else
            {
                return false;
            }
        }

        #endregion
    }

    #endregion

    #endregion
}
