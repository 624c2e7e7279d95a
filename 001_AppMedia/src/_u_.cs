using System.IO;

namespace App.Media
{
	internal sealed class CompressedAtom : Library
	{
		public CompressedAtom()
		{
		}

		protected override void ReadContent(BinaryReader reader)
		{
			MemoryStream buffer = DefaultHolder115.Call();
			ZlibInputStream inputStream;
			ZlibInputStream newInputStream = new ZlibInputStream(BinaryReaderStream.Invoke(reader));
			newInputStream.IsStreamOwner = false;
			inputStream = newInputStream;
			try
			{
				StreamCopier.Copy(inputStream, buffer, 4096);
			}
			finally
			{
				if (inputStream != null)
				{
					CommandDisposer.Invoke(inputStream);
				}
			}
			SingletonHolder154.Invoke(buffer, 0L);
			BinaryReader bufferReader = SingletonHolder119.Call(buffer);
			try
			{
				base.ReadContent(bufferReader);
			}
			finally
			{
				if (bufferReader != null)
				{
					CommandDisposer.Invoke(bufferReader);
				}
			}
		}

		protected override void WriteContent(BinaryWriter writer)
		{
			MemoryStream buffer = DefaultHolder115.Call();
			BinaryWriter bufferWriter = DefaultHolder53.Call(buffer);
			try
			{
				base.WriteContent(bufferWriter);
				ZlibOutputStream outputStream;
				ZlibOutputStream newOutputStream = new ZlibOutputStream(SingletonHolder060.Invoke(writer));
				newOutputStream.IsStreamOwner = false;
				outputStream = newOutputStream;
				try
				{
					SingletonHolder154.Invoke(buffer, 0L);
					StreamCopier.Copy(buffer, outputStream, 4096);
				}
				finally
				{
					if (outputStream != null)
					{
						CommandDisposer.Invoke(outputStream);
					}
				}
			}
			finally
			{
				if (bufferWriter != null)
				{
					CommandDisposer.Invoke(bufferWriter);
				}
			}
		}
	}

	internal sealed class DataAtom : Box
	{
		public DataAtom()
		{
		}

		public override string BoxType
		{
			get
			{
				return StringTable.Get(9461);
			}
		}

		public DataAtom.DataObjectType DataType
		{
			get
			{
				return this.dataType;
			}
			set
			{
				this.dataType = value;
			}
		}

		public DataObject Value
		{
			get
			{
				return this.value;
			}
			set
			{
				this.value = value;
			}
		}

		protected override void ReadHeader(BinaryReader reader)
		{
			base.ReadHeader(reader);
			this.value = DataObject.ReadObject(this.dataType, reader);
			this.trailingData = InstanceHolder007.Invoke(reader, DataAtom.LimitToRemaining(reader, this.endPosition - (int)(StreamLengthReader.Call(BinaryReaderStream.Invoke(reader)) - this.startPosition)));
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

		protected override void ReadSizeFields(BinaryReader reader)
		{
			base.ReadSizeFields(reader);
			this.rawDataType = SingletonHolder090.Invoke(reader);
			if (TypeEquality.Call(Shared50.Call(typeof(DataAtom.DataObjectType).TypeHandle), this.rawDataType))
			{
				this.dataType = (DataAtom.DataObjectType)this.rawDataType;
			}
			else
			{
				this.dataType = DataAtom.DataObjectType.Unknown;
			}
			this.reserved = Int64Io.Invoke(reader);
		}

		protected override void Write(BinaryWriter writer)
		{
			byte[] valueBytes;
			if (this.value != null)
			{
				valueBytes = DataObject.Serialize(this.value);
			}
			else
			{
				valueBytes = new byte[0];
			}
			if (this.trailingData == null)
			{
				this.trailingData = new byte[0];
			}
			if (this.size <= 0)
			{
				this.size = 24;
			}
			this.endPosition = valueBytes.Length + this.trailingData.Length + this.size;
			base.Write(writer);
			SingletonHolder077.Invoke(writer, valueBytes);
			SingletonHolder077.Invoke(writer, this.trailingData);
		}

		protected override void WriteSizeFields(BinaryWriter writer)
		{
			base.WriteSizeFields(writer);
			if (this.dataType != DataAtom.DataObjectType.Unknown)
			{
				this.rawDataType = (int)this.dataType;
			}
			InstanceHolder110.Invoke(writer, this.rawDataType);
			Int64Writer.Invoke(writer, this.reserved);
		}

		private int rawDataType;

		private DataAtom.DataObjectType dataType;

		private long reserved;

		private DataObject value;

		private byte[] trailingData;

		public enum DataObjectType
		{
			Unknown,
			Title,
			Location,
			Album,
			Artist,
			Genre,
			Filetype,
			EQSetting,
			Comment,
			Category = 9,
			Composer = 12,
			Grouping,
			Description,
			PodcastEnclosureURL,
			PodcastRSSURL,
			TVShow = 19,
			AlbumArtist = 22,
			ArtistSort,
			TitleSort = 27,
			AlbumSort,
			AlbumArtistSort,
			ComposerSort,
			TVShowSort,
			PlaylistItemPosition = 100,
			AlbumInAlbumList = 200,
			ArtistInAlbumList,
			ArtistSortInAlbumList,
			PodcastURLInAlbumList,
			TVShowInAlbumList
		}
	}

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
			this.textType = SingletonHolder090.Invoke(reader);
			this.length = SingletonHolder090.Invoke(reader);
			this.reserved = Int64Io.Invoke(reader);
			this.text = StringDecoder.Invoke(InstanceHolder108.Call(), InstanceHolder007.Invoke(reader, TextAtom.LimitToRemaining(reader, this.length)));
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
				textBytes = InstanceHolder047.Invoke(InstanceHolder108.Call(), this.text);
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
			InstanceHolder110.Invoke(writer, this.textType);
			InstanceHolder110.Invoke(writer, this.length);
			Int64Writer.Invoke(writer, this.reserved);
			SingletonHolder077.Invoke(writer, textBytes);
		}

		private int textType;

		private int length;

		private long reserved;

		private string text;
	}

	internal sealed class StringUtil
	{
		public StringUtil()
		{
		}

		public static bool ContainsAnyOf(char[] chars, string value)
		{
			bool result;
			if (chars == null && value == null)
			{
				result = true;
			}
			else if (chars != null && value != null)
			{
				string charsText = InstanceHolder092.Call(chars);
				result = InstanceHolder140.Contains(charsText, value);
			}
			else
			{
				result = false;
			}
			return result;
		}
	}
}
