using System.Collections.Generic;
using System.IO;

namespace App.Media
{
    internal sealed class ElementListSection : SectionBase {
        private string msSectionType;
        private List<Box> mSections = new List<Box>();

        public ElementListSection(string sectionType) {
            msSectionType = sectionType;
        }

        public override string BoxType {
            get { return msSectionType; }
        }

        public List<Box> Children {
            get { return mSections; }
        }

        protected override void ReadHeader(BinaryReader br) {
            base.ReadHeader(br);

            int i;

            // endPosition is the child count here, and each child is read as a whole box.
            for(i = 0; i < endPosition; i++)
                mSections.Add(Box.ReadBox(br));
        }

        protected override void Write(BinaryWriter bw) {
            BinaryWriter bwSections = new BinaryWriter(new MemoryStream());

            try {
                int i;

                for(i = 0; i < mSections.Count; i++)
                    bwSections.Write(Box.Serialize(mSections[i]));

                if(size <= 0) {
                    size = payload == null ? 12 : payload.Length + 12;
                }

                endPosition = mSections.Count;
                base.Write(bw); // write the header
                bw.Write(((MemoryStream)bwSections.BaseStream).ToArray());
            }
            finally {
                if(bwSections != null)
                    bwSections.Close();
            }
        }
    }
}
