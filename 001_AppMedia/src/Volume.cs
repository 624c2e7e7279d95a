/*
 * Reads and writes a section box holding Chapter boxes, in the same way as FragmentSet.
 * endPosition serves as the chapter count. Write stores the list size there before calling
 * base.Write, and ReadHeader reads that many children after checking the count against the stream.
 */
using System.IO;
using System.Collections.Generic;
using System.Text;

namespace App.Media
{
	internal sealed class Volume : SectionBase
	{
		protected System.Collections.Generic.List<Chapter> chapterList = new System.Collections.Generic.List<Chapter>();

		public Volume()
		{

		}

		public override string BoxType
		{
			get
			{
				return StringTable.GetString(9389);
			}
		}

		public System.Collections.Generic.List<Chapter> Chapters
		{
			get
			{
				return chapterList;
			}
		}

		protected override void ReadHeader(System.IO.BinaryReader reader)
		{
			base.ReadHeader(reader);

			CheckCount(reader, endPosition);

			for (int index = 0; index < endPosition; index++)
			{
				// Non-Chapter children are discarded, so Chapters may hold fewer entries than the
				// header count.
				Chapter chapter = Box.ReadBox(reader) as Chapter;

				if (chapter != null)
					chapterList.Add(chapter);
			}
		}

		private static void CheckCount(System.IO.BinaryReader reader, long count)
		{
			Stream stream = reader.BaseStream;

			if (count < 0 || (stream.CanSeek && count > stream.Length - stream.Position))
				throw new InvalidDataException("Box count exceeds the available data.");
		}
		
		protected override void Write(System.IO.BinaryWriter writer)
		{
			using (System.IO.BinaryWriter buffer = new System.IO.BinaryWriter(new MemoryStream()))
			{
				for (int index = 0; index < chapterList.Count; index++)
				{
					buffer.Write(Box.Serialize(chapterList[index]));
				}

				if (size <= 0)
					size = 92;

				// A count, not a byte offset: three chapters store 3 here.
				endPosition = chapterList.Count;
				
				base.Write(writer);

				writer.Write(((MemoryStream)buffer.BaseStream).ToArray());
			}
		}
	}
}
