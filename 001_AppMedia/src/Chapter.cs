/*
 * Reads and writes a box holding DataAtom pages and a revision number. ReadSizeFields takes the
 * page count and revision after the base fields, and ReadHeader then reads that many child boxes.
 * Write serializes the pages into a buffer first so that the end position can include their total
 * length.
 */
using System.IO;
using System.Collections.Generic;

namespace App.Media
{
	internal sealed class Chapter : Box
	{
		protected int pageCount;
		private int revision;

		private System.Collections.Generic.List<DataAtom> pages = new System.Collections.Generic.List<DataAtom>();

		public Chapter()
		{

		}

		public override string BoxType
		{
			get
			{
				return StringTable.GetString(9425);
			}
		}

		public int Revision
		{
			get
			{
				return revision;
			}
			set
			{
				revision = value;
			}
		}

		public System.Collections.Generic.List<DataAtom> Pages
		{
			get
			{
				return pages;
			}
		}

		protected override void ReadHeader(System.IO.BinaryReader reader)
		{
			base.ReadHeader(reader);

			// Rejects a negative count, or on a seekable stream one larger than the bytes left.
			// For example, 50 with 10 bytes left throws.
			CheckCount(reader, pageCount);

			for (int index = 0; index < pageCount; index++)
			{
				// A child that is not a DataAtom is dropped, so Pages can end up shorter than
				// pageCount.
				DataAtom page = Box.ReadBox(reader) as DataAtom;

				if (page != null)
					pages.Add(page);
			}
		}

		private static void CheckCount(System.IO.BinaryReader reader, long count)
		{
			Stream stream = reader.BaseStream;

			if (count < 0 || (stream.CanSeek && count > stream.Length - stream.Position))
				throw new InvalidDataException("Box count exceeds the available data.");
		}

		protected override void ReadSizeFields(System.IO.BinaryReader reader)
		{
			base.ReadSizeFields(reader);

			pageCount = reader.ReadInt32();
			revision = reader.ReadInt32();
		}
		
		protected override void Write(System.IO.BinaryWriter writer)
		{
			using (System.IO.BinaryWriter buffer = new System.IO.BinaryWriter(new MemoryStream()))
			{
				for (int index = 0; index < pages.Count; index++)
				{
					buffer.Write(Box.Serialize(pages[index]));
				}

				if (size <= 0)
					size = 88;

				// Payload length plus header size: 40 bytes of pages with size unset gives 40 + 88
				// = 128.
				endPosition = (int)buffer.BaseStream.Length + size;

				base.Write(writer);

				writer.Write(((MemoryStream)buffer.BaseStream).ToArray());
			}
		}

		protected override void WriteSizeFields(System.IO.BinaryWriter writer)
		{
			base.WriteSizeFields(writer);

			// Refreshed from the list so the written count matches the pages that follow.
			pageCount = pages.Count;

			writer.Write(pageCount);
			writer.Write(revision);
		}
	}
}
