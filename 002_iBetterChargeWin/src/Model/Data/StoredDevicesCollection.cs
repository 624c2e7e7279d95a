using System.Xml.XPath;
using System.Xml.Serialization;

using Common.Core;



namespace iBetterChargeWin.Model.Data
{
    #region Classes

    #region StoredDevicesCollection

    [XmlRoot("StoredDevicesCollection")]
    public sealed class StoredDevicesCollection
    {
        #region Instance members

        private StoredDevicesList m_Devices;

        #endregion

        #region Constructors

        public StoredDevicesCollection()
        {
        }

        #endregion

        #region Public properties

        [XmlArray("Devices")]
        public StoredDevicesList Devices
        {
            get
            {
                return m_Devices;
            }

            set
            {
                m_Devices = value;
            }
        }

        #endregion
    }

    #endregion

    #region StoredDevicesList

    [XmlRoot("StoredDevicesList")]
    public sealed class StoredDevicesList : SerializableListBase<StoredDeviceData>
    {
        #region Constructors

        public StoredDevicesList()
            : base()
        {
        }

        #endregion
    }

    #endregion

    #endregion
}
