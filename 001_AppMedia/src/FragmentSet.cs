/*
 * Reads and writes a section box holding a list of Fragment boxes. Here endPosition is used as a
 * child count rather than a byte offset. ReadHeader loops that many times, and Write sets it from
 * the list and defaults the header size to 92.
 */
using System.IO;
using System.Collections.Generic;
using System.Text;

namespace App.Media
{
	internal sealed class FragmentSet : SectionBase
	{
		protected System.Collections.Generic.List<Fragment> fragmentList = new System.Collections.Generic.List<Fragment>();

		public FragmentSet()
		{

		}

		public override string BoxType
		{
			get
			{
				return StringTable.GetString(9398);
			}
		}

		public System.Collections.Generic.List<Fragment> Fragments
		{
			get
			{
				return fragmentList;
			}
		}

		protected override void ReadHeader(System.IO.BinaryReader reader)
		{
			base.ReadHeader(reader);

			// Rejects a negative count, or on a seekable stream one larger than the bytes left.
			CheckCount(reader, endPosition);

			for (int index = 0; index < endPosition; index++)
			{
				// Children that are not Fragment are dropped from the list.
				Fragment fragment = Box.ReadBox(reader) as Fragment;

				if (fragment != null)
					fragmentList.Add(fragment);
			}
		}

		protected override void Write(System.IO.BinaryWriter writer)
		{
			using (System.IO.BinaryWriter buffer = new System.IO.BinaryWriter(new MemoryStream()))
			{
				for (int index = 0; index < fragmentList.Count; index++)
					buffer.Write(Box.Serialize(fragmentList[index]));

				if (size <= 0)
					size = 92;

				// The header carries the fragment count that ReadHeader loops over.
				endPosition = fragmentList.Count;

				base.Write(writer);

				writer.Write(((MemoryStream)buffer.BaseStream).ToArray());
			}
		}

		private static void CheckCount(System.IO.BinaryReader reader, long count)
		{
			Stream stream = reader.BaseStream;

			if (count < 0 || (stream.CanSeek && count > stream.Length - stream.Position))
				throw new InvalidDataException("Box count exceeds the available data.");
		}
	}
}
