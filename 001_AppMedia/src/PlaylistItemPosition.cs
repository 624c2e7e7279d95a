/*
 * Holds a playlist item's position, stored as a 32-bit integer followed by 16 reserved bytes that
 * are read and written back untouched.
 */
using System.IO;

namespace App.Media
{
	sealed class PlaylistItemPosition : DataObject
	{
		public PlaylistItemPosition()
		{
		}

		public int Position
		{
			get
			{
				return position;
			}
			set
			{
				position = value;
			}
		}

		protected override void ReadFields(BinaryReader reader)
		{
			position = reader.ReadInt32();
			reserved = reader.ReadBytes(16);
		}

		protected override void WriteFields(BinaryWriter writer)
		{
			// An object built in code has no reserved bytes yet, so zeros keep the 20-byte layout
			// that ReadFields expects.
			if (reserved == null)
			{
				reserved = new byte[16];
			}
			writer.Write(position);
			writer.Write(reserved);
		}

		private int position;
		private byte[] reserved;
	}

#pragma warning disable 169
}
