using System;
using System.IO;

namespace App.Media
{
    internal sealed class BlobElement : Box {
        private string msSectionType;
        private byte[] mContent;

        public BlobElement(string sectionType) {
            msSectionType = sectionType;
        }

        public override string BoxType {
            get { return msSectionType; }
        }

        public byte[] Payload {
            get { return mContent; }
        }

        protected override void ReadHeader(BinaryReader br) {
            base.ReadHeader(br);
            // The payload length is endPosition minus size. For example, endPosition 112 with size
            // 12 reads 100 bytes.
            mContent = ReadContent(br, endPosition - size);
        }

        private static byte[] ReadContent(BinaryReader br, int count) {
            if(count < 0)
                throw new ArgumentOutOfRangeException("count");

            using(MemoryStream ms = new MemoryStream()) {
                byte[] chunk;

                while(count > 0) {
                    chunk = br.ReadBytes(Math.Min(count, 81920));

                    // Reading stops at the end of the stream, so the result can be shorter than
                    // count.
                    if(chunk.Length == 0)
                        break;

                    ms.Write(chunk, 0, chunk.Length);
                    count -= chunk.Length;
                }

                return ms.ToArray();
            }
        }

        protected override void Write(BinaryWriter bw) {
            // An empty array keeps WriteSizeFields from being handed null content.
            if(mContent == null)
                mContent = new byte[0];

            if(size <= 0) {
                size = payload == null ? 12 : payload.Length + 12;
            }

            // This mirrors ReadHeader: 100 content bytes with size 12 give endPosition 112.
            endPosition = mContent.Length + size;
            base.Write(bw);
            // The content follows the whole header, where ReadHeader reads it.
            bw.Write(mContent);
        }
    }
}
