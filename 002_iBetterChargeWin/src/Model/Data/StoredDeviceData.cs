using System.Xml.Serialization;

namespace iBetterChargeWin.Model.Data
{
    /// <summary>
    /// What is stored of one device in StoredData.
    /// </summary>
    [XmlRoot("StoredDeviceData")]
    public sealed class StoredDeviceData
    {
    }
}
