using System.IO;
using System.Text;

namespace App.Media
{
	internal sealed class TextAtom : DataObject
	{
		public TextAtom()
		{
		}

		public string Text
		{
			get
			{
				return this.text;
			}
			set
			{
				this.text = value;
			}
		}

		protected override void ReadFields(BinaryReader reader)
		{
			this.textType = reader.ReadInt32();
			this.length = reader.ReadInt32();
			this.reserved = reader.ReadInt64();
			this.text = Encoding.Unicode.GetString(reader.ReadBytes(TextAtom.LimitToRemaining(reader, this.length)));
		}

		private static int LimitToRemaining(BinaryReader reader, int count)
		{
			Stream stream = reader.BaseStream;
			if (count > 0 && stream.CanSeek)
			{
				long remaining = stream.Length - stream.Position;
				if (remaining < count)
				{
					return remaining > 0L ? (int)remaining : 0;
				}
			}
			return count;
		}

		protected override void WriteFields(BinaryWriter writer)
		{
			if (this.textType == 0)
			{
				this.textType = 1;
			}
			byte[] textBytes;
			if (this.text != null)
			{
				textBytes = Encoding.Unicode.GetBytes(this.text);
			}
			else
			{
				textBytes = new byte[0];
			}
			this.length = textBytes.Length;
			if (this.reserved == 0L)
			{
				this.reserved = 1L;
			}
			writer.Write(this.textType);
			writer.Write(this.length);
			writer.Write(this.reserved);
			writer.Write(textBytes);
		}

		private int textType;

		private int length;

		private long reserved;

		private string text;
	}
}
