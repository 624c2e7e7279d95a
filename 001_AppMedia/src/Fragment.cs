/*
 * Reads and writes a box with a raw byte payload after its header, plus an item count and a length
 * value taken from the size fields. ReadHeader sizes the payload as the end position minus the
 * header size.
 */
using System.IO;
using System.Text;

namespace App.Media
{
	internal sealed class Fragment : Box
	{
		protected int itemCount;
		private int length;
		private byte[] data;

		public Fragment()
		{

		}

		public override string BoxType
		{
			get
			{
				return StringTable.GetString(9434);
			}
		}

		public int Length
		{
			get
			{
				return length;
			}
		}

		protected override void ReadHeader(System.IO.BinaryReader reader)
		{
			base.ReadHeader(reader);

			// Computed as a long so the subtraction cannot overflow. End position 120 with size 88
			// gives 32 payload bytes. A result that is negative, above int.MaxValue or past the
			// stream's remaining bytes throws.
			long count = (long)endPosition - size;
			Stream stream = reader.BaseStream;

			if (count < 0 || count > int.MaxValue || (stream.CanSeek && count > stream.Length - stream.Position))
				throw new InvalidDataException("Box size exceeds the available data.");

			data = reader.ReadBytes((int)count);
		}

		protected override void ReadSizeFields(System.IO.BinaryReader reader)
		{
			base.ReadSizeFields(reader);
			itemCount = reader.ReadInt32();
			length = reader.ReadInt32();
		}

		protected override void Write(System.IO.BinaryWriter writer)
		{
			if (data == null)
				data = new byte[0];

			if (size <= 0)
				size = 88;

			// The payload follows the header, where ReadHeader reads it.
			endPosition = data.Length + size;

			base.Write(writer);

			writer.Write(data);
		}

		protected override void WriteSizeFields(System.IO.BinaryWriter writer)
		{
			base.WriteSizeFields(writer);

			writer.Write(itemCount);
			writer.Write(length);
		}
	}
}
