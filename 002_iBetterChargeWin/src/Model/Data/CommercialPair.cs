/*
 * XML-serializable record pairing a numeric ID with a Shown flag, written as ID and Shown child
 * elements; PreloadingHelper keeps a list of these in user settings to remember which IDs were
 * shown.
 */
using System.Xml.Serialization;

namespace iBetterChargeWin.Model.Data
{
    [XmlRoot("CommercialPair")]
    public sealed class CommercialPair
    {
        #region Fields (2) 

        private uint _id;
        private bool _shown;

        #endregion Fields 

        #region Properties (2) 

        [XmlElement("ID")]
        public uint ID
        {
            get { return _id; }
            set { _id = value; }
        }

        [XmlElement("Shown")]
        public bool Shown
        {
            get { return _shown; }
            set { _shown = value; }
        }

        #endregion Properties 
    }
}
