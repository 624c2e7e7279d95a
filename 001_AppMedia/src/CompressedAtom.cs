using System.IO;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace App.Media
{
	internal sealed class CompressedAtom : Library
	{
		public CompressedAtom()
		{
		}

		protected override void ReadContent(BinaryReader reader)
		{
			MemoryStream buffer = new MemoryStream();
			InflaterInputStream inputStream = new InflaterInputStream(reader.BaseStream);
			inputStream.IsStreamOwner = false;
			try
			{
				inputStream.CopyTo(buffer, 4096);
			}
			finally
			{
				if (inputStream != null)
				{
					inputStream.Dispose();
				}
			}
			buffer.Position = 0L;
			BinaryReader bufferReader = new BinaryReader(buffer);
			try
			{
				base.ReadContent(bufferReader);
			}
			finally
			{
				if (bufferReader != null)
				{
					bufferReader.Dispose();
				}
			}
		}

		protected override void WriteContent(BinaryWriter writer)
		{
			MemoryStream buffer = new MemoryStream();
			BinaryWriter bufferWriter = new BinaryWriter(buffer);
			try
			{
				base.WriteContent(bufferWriter);
				DeflaterOutputStream outputStream = new DeflaterOutputStream(writer.BaseStream);
				outputStream.IsStreamOwner = false;
				try
				{
					buffer.Position = 0L;
					buffer.CopyTo(outputStream, 4096);
				}
				finally
				{
					if (outputStream != null)
					{
						outputStream.Dispose();
					}
				}
			}
			finally
			{
				if (bufferWriter != null)
				{
					bufferWriter.Dispose();
				}
			}
		}
	}
}
