using System;
using System.IO;

namespace App.Media
{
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
			this.trailingData = reader.ReadBytes(DataAtom.LimitToRemaining(reader, this.endPosition - (int)(reader.BaseStream.Position - this.startPosition)));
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
			this.rawDataType = reader.ReadInt32();
			if (Enum.IsDefined(typeof(DataAtom.DataObjectType), this.rawDataType))
			{
				this.dataType = (DataAtom.DataObjectType)this.rawDataType;
			}
			else
			{
				this.dataType = DataAtom.DataObjectType.Unknown;
			}
			this.reserved = reader.ReadInt64();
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
			writer.Write(valueBytes);
			writer.Write(this.trailingData);
		}

		protected override void WriteSizeFields(BinaryWriter writer)
		{
			base.WriteSizeFields(writer);
			if (this.dataType != DataAtom.DataObjectType.Unknown)
			{
				this.rawDataType = (int)this.dataType;
			}
			writer.Write(this.rawDataType);
			writer.Write(this.reserved);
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
}
