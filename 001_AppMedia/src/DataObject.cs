/*
 * Base for records stored as binary fields, where each subclass reads and writes its own layout
 * through ReadFields and WriteFields. ReadObject picks the subclass from a DataAtom.DataObjectType
 * and lets it read itself from the reader. Serialize runs WriteFields into a memory buffer and
 * returns the bytes.
 */
using System.IO;

namespace App.Media
{
    abstract class DataObject
	{
		protected abstract void ReadFields(BinaryReader reader);
		protected abstract void WriteFields(BinaryWriter writer);

		protected DataObject()
		{
		}

		/// <summary>
		/// Every string-like type, from titles and sort names to the album-list entries, maps to
		/// TextAtom, and PlaylistItemPosition has its own class. Any other type returns null
		/// without reading, leaving the reader's position unchanged, so callers must handle a null
		/// result.
		/// </summary>
		public static DataObject ReadObject(
			DataAtom.DataObjectType type, BinaryReader reader)
		{
			DataObject result;
			switch (type)
			{
				case DataAtom.DataObjectType.AlbumInAlbumList:
				case DataAtom.DataObjectType.ArtistInAlbumList:
				case DataAtom.DataObjectType.ArtistSortInAlbumList:
				case DataAtom.DataObjectType.TVShowInAlbumList:
				case DataAtom.DataObjectType.Title:
				case DataAtom.DataObjectType.Location:
				case DataAtom.DataObjectType.Album:
				case DataAtom.DataObjectType.Artist:
				case DataAtom.DataObjectType.Genre:
				case DataAtom.DataObjectType.Filetype:
				case DataAtom.DataObjectType.EQSetting:
				case DataAtom.DataObjectType.Comment:
				case DataAtom.DataObjectType.Category:
				case DataAtom.DataObjectType.Composer:
				case DataAtom.DataObjectType.Grouping:
				case DataAtom.DataObjectType.Description:
				case DataAtom.DataObjectType.TVShow:
				case DataAtom.DataObjectType.AlbumArtist:
				case DataAtom.DataObjectType.ArtistSort:
				case DataAtom.DataObjectType.TitleSort:
				case DataAtom.DataObjectType.AlbumSort:
				case DataAtom.DataObjectType.AlbumArtistSort:
				case DataAtom.DataObjectType.ComposerSort:
				case DataAtom.DataObjectType.TVShowSort:
					{
						result = new TextAtom();
						result.ReadFields(reader);
						break;
					}
				case DataAtom.DataObjectType.PlaylistItemPosition:
					{
						result = new PlaylistItemPosition();
						result.ReadFields(reader);
						break;
					}
				default:
					{
						result = null;
						break;
					}
			}
			return result;
		}

		internal static byte[] Serialize(DataObject dataObject)
		{
			// The writer owns the MemoryStream, so disposing it in finally also closes the stream,
			// after ToArray has already copied its bytes out.
			BinaryWriter writer = new BinaryWriter(new MemoryStream());
			try
			{
				dataObject.WriteFields(writer);
				return ((MemoryStream)writer.BaseStream).ToArray();
			}
			finally
			{
				if (writer != null)
				{
					writer.Dispose();
				}
			}
		}
	}
}
