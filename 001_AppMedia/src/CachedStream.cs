#pragma warning disable 1591

namespace App.Media
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Threading;


	/// <summary>
	/// A device file stream that caches written and read data in
	/// memory and moves it to a temporary file once it grows large.
	/// </summary>
	public sealed class CachedStream : AfcFileStream
	{
		#region Private Fields

		/// <summary>
		/// This <see cref="bool"/> specifies whether the pending
		/// data is committed when the stream is closed.
		/// </summary>
		private bool commitOnClose;

		/// <summary>
		/// A <see cref="List{T}"/> containing all the regions held
		/// by the backing stream.
		/// </summary>
		private List<ByteRange> sections;

		/// <summary>
		/// A <see cref="Stream"/> object holding the cached data.
		/// </summary>
		private Stream backing;

		/// <summary>
		/// A <see cref="long"/> representing the length of the memory
		/// data when it was moved to disk.
		/// </summary>
		private long flushedLength;

		/// <summary>
		/// A <see cref="bool"/> specifying whether the memory data
		/// has been released.
		/// </summary>
		private bool memoryReleased;

		/// <summary>
		/// A <see cref="Comparison{T}"/> used to sort the
		/// <see cref="ByteRange"/> lists.
		/// </summary>
		private static Comparison<ByteRange> rangeComparison;

		/// <summary>
		/// The size in bytes before which the data is stored
		/// in the ram instead of on the disk.
		/// </summary>
		/// <value>
		/// Default: 15 MiB
		/// </value>
		private int maxMemory = 1024 * 1024 * 15;

		/// <summary>
		/// A <see cref="List{T}"/> of <see cref="ByteRange"/> containing
		/// the regions held in memory.
		/// </summary>
		private List<ByteRange> memorySections = new List<ByteRange> ();



		/// <summary>
		/// A <see cref="MemoryStream"/> containing the cached data
		/// while it is small enough.
		/// </summary>
		private MemoryStream memoryStream = new
		MemoryStream ();

		/// <summary>
		/// A <see cref="SyncGate"/> coordinating the copy of the
		/// memory data to disk.
		/// </summary>
		private SyncGate gate =
		new SyncGate ();

#endregion



#region Constructors

		/// <summary>
		/// Constructs and initializes a new instance of <see
		/// cref="CachedStream" />.
		/// </summary>
		/// <param name="client">A <see cref="AfcClient" /> object
		/// used to access the device.</param>
		/// <param name="path">A <see cref="string" /> object pointing
		/// to the file on the device.</param>
		/// <param name="handle">A <see cref="IntPtr" /> containing
		/// the handle of the opened file.</param>
		/// <param name="canRead">A <see cref="bool" /> passed to the
		/// base stream.</param>
		/// <param name="canWrite">A <see cref="bool" /> passed to the
		/// base stream.</param>
		/// <param name="share">A <see cref="FileShare" /> specifying how the file is shared.</param>
		/// <param name="commitOnClose">A <see cref="bool"/> specifying
		/// whether the pending data is committed on close.</param>
		internal CachedStream(AfcClient client,
		                        string path,
		                        IntPtr handle,
		                        bool canRead,
		                        bool canWrite,
		                        FileShare share,
		                        bool commitOnClose = true) :
			base (client, path, handle, canRead, canWrite, share)
		{
			this.commitOnClose = commitOnClose;
			// The cache starts in memory, and sections points to memorySections until a flush.
			backing = memoryStream;
			sections = memorySections;
		}



#endregion
#region Public Properties

		/// <summary>
		/// The size of the buffer before it is flushed from memory
		/// and stored on the disk.
		/// </summary>
		/// <value>
		/// A <see cref="int"/> specifying the number of bytes to
		/// maintain in RAM until they should be written to the
		/// disk.
		/// </value>
		public int MaxMemory
		{
			get {return maxMemory;}
			set {maxMemory = value;}
		}

		/// <summary>
		/// Gets whether or not the instance is storing the cached
		/// data on disk.
		/// </summary>
		/// <value>
		/// A <see cref="bool"/> indicating whether or not the
		/// instance is storing its data in a temporary file.
		/// </value>
		private bool IsOnDisk
		{
			// Only FlushToDisk replaces backing, so this stays false until a flush succeeds.
			get {return backing != memoryStream;}
		}

#endregion



#region Public Methods

		/// <summary>
		/// Gets a <see cref="Stream" /> object for the file's
		/// contents.
		/// </summary>
		/// <returns>A <see cref="Stream" /> object representing
		/// the file.</returns>
		public override Stream GetUnderlyingStream()
		{
			// Once closed, backing is returned as it stands, without a commit.
			if (closed)
				return backing;

			try
			{
				// Committing first makes backing hold the whole file. Any failure returns null.
				return DispatcherHost.Instance.InvokeFunc<Stream> (
					new Func<Stream> (CommitAndGetStream));
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Commits the pending data if the stream is still open and
		/// returns the backing stream.
		/// </summary>
		private Stream CommitAndGetStream()
		{
			if (!closed)
				CommitRemainingData ();

			return backing;
		}

		/// <summary>
		/// Writes a block of bytes to the file.
		/// </summary>
		/// <param name="data">A <see cref="byte"/> array
		/// containing the data to write.</param>
		/// <param name="position">A <see cref="long"/> specifying the position parameter in the file.</param>
		/// <param name="originalLength">A <see cref="uint"/> value specifying the maximum amount of data from the original file that should should be covered by the new data.</param>
		public override bool WriteAt(byte [] data,
		                             long position,
		                             uint originalLength)
		{
			return DispatcherHost.Instance.InvokeFunc<bool, byte[], long, uint> (
				new Func<byte[], long, uint, bool> (WriteCore),
				data, position, originalLength);
		}

		/// <summary>
		/// Writes the block to the file and adds it to the cache.
		/// </summary>
		private bool WriteCore(byte [] data,
		                       long position,
		                       uint originalLength)
		{
			bool retVal = base.WriteAt(
				data, position, originalLength);

			// A block is cached only when the device write succeeded.
			if (retVal)
				AddToCache(new CachedStream.CacheChunk(position,
					data, originalLength));

			return retVal;
		}

		/// <summary>
		/// Reads the file data starting at a specified point.
		/// </summary>
		/// <param name="position">A <see cref="long"/> specifying
		/// the position parameter in the file.</param>
		/// <param name="length">A <see cref="uint"/> value
		/// specifying the amount of data to read.</param>
		/// <param name="data">A <see cref="byte"/> array containing the
		/// requested data.</param>
		/// <returns>A <see cref="bool"/> specifying whether the data
		/// was read.</returns>
		public override bool ReadAt(
			long position,
			uint length, out byte [] data)
		{
			data = DispatcherHost.Instance.InvokeFunc<byte[], long, uint> (
				new Func<long, uint, byte[]> (ReadCore),
				position, length);

			// A null result means the read failed.
			return data != null;
		}

		/// <summary>
		/// Reads the file data starting at a specified point.
		/// </summary>
		/// <returns>A <see cref="byte"/> array containing the
		/// requested data.</returns>
		private byte [] ReadCore(long position, uint length)
		{
			byte[] retVal = new byte[length];
			ByteRange invalid =
			    new ByteRange (position, position + length);
			long current = position;

			List<CachedStream.CacheChunk>
			values = new List<CachedStream.CacheChunk> ();

			// First, check the edited areas that have
			// not yet been committed.
			if (IsOnDisk &&
			    !memoryReleased)
			{
				MergeSections (memorySections);
				current = ReadSections(
				              retVal, current, invalid,
				              memorySections, memoryStream,
				              values);
			}

			// Next, check the areas which have already been committed.
			if (current < invalid.End)
			{
				MergeSections (sections);
				current = ReadSections(
				              retVal, current, invalid,
				              sections, backing,
				              values);
			}

			// Finally, fill any remaining spaces from
			// the source file, if needed.
			if (current < invalid.End)
			{
				byte [] area;
				if (base.ReadAt(
					current,
					(uint)(invalid.End - current),
					out area))
				{

					values.Add(
						new CachedStream.CacheChunk(
							current,
							area,
							area.Length));
				}
				else
				{
					// A failed device read leaves zeros in the result, and that area is not
					// cached.
					area = new byte [
						    invalid.End -
						    current];
				}

				Array.Copy(
					area, 0L, retVal,
					current - position,
					area.Length);

				current = invalid.End;
			}

			// Cache the data read from the source file.
			for (int i = 0; i < values.Count; i ++)
				AddToCache (
					values [i]);

			return retVal;
		}

		/// <summary>
		/// Copies the cached sections that overlap the requested
		/// area into a buffer.
		/// </summary>
		/// <returns>A <see cref="long"/> containing the position
		/// reached in the file.</returns>
		private long ReadSections(byte [] buffer,
		                     long current,
		                     ByteRange invalid,
		                     List<ByteRange> sections,
		                     Stream stream,
		                     List<CachedStream.CacheChunk> dependancies)
		{
			// The list must already be merged and sorted by start, because gaps are filled only
			// forward from current. A gap in front of a section is read from the device and
			// recorded in dependancies.
			for (int i = 0; i < sections.Count; i ++)
			{
				ByteRange section = sections [i];
				if (!section.Intersects (invalid))
					continue;

				// The copy thread seeks and reads this stream under the same lock, so the seek and
				// the read must not interleave with it.
				lock (stream)
				{
					long start = Math.Max (section.Start, invalid.Start);

					if (start > current)
					{
						byte[] dependancy;
						if (base.ReadAt(
							current, (uint)(start - current),
							out dependancy))
						{

							dependancies.Add (
								new CachedStream.CacheChunk(
									current,
									dependancy,
									dependancy.Length));
						}
						else
						{
							dependancy = new byte [
								    start - current];
						}

						Array.Copy(dependancy,
							          0L, buffer,
							          current - invalid.Start,
							          dependancy.Length);

						current = start;
					}

					// abcissa is the offset into the buffer and length stops at the end of the
					// section or of the request, whichever comes first. For example, with a
					// request of [100, 200) and a section of [150, 300), abcissa is 50 and length
					// is min(150, 50) = 50.
					long abcissa = start - invalid.Start,
					     length = Math.Min(
					                  section.End - invalid.Start - abcissa,
					                  invalid.Length - abcissa);

					// Seek to the start of the section.
					if (stream.Position != start)
						stream.Position = start;

					stream.Read (buffer,
					                            (int) abcissa, (int) length);

					current += length;
				}
			}

			return current;
		}

		/// <summary>
		/// Merges the overlapping regions of a list and sorts it.
		/// </summary>
		/// <param name="from">A <see cref="List{T}"/> of <see cref="ByteRange"/> objects
		/// containing the areas to merge.</param>
		private void MergeSections(List<ByteRange> from)
		{
			for (int i = 0; i < from.Count - 1; i ++)
			{
				bool stuck = true;

				// After a merge from[i] has grown and may now overlap entries already passed, so
				// the scan restarts.
				do
				{
					stuck = false;

					for (int k = i + 1; k < from.Count; k ++)
					{
						if (!from [i].Overlaps (
							    from [k]))
							continue;

						from [i] = ByteRange.FromRange (
							    from [i].Union (from [k]));

						from.RemoveAt (k);

						stuck = true;
						break;
					}
				} while (stuck);
			}

			if (rangeComparison == null)
				rangeComparison = new Comparison<ByteRange> (CompareRanges);

			// Sorting by start is what ReadSections and CommitRemainingData rely on.
			from.Sort (rangeComparison);
		}

		/// <summary>
		/// Adds a specified block to the cache.
		/// </summary>
		/// <param name="invalid">A <see cref="CachedStream.CacheChunk"/> object containing the area to store.</param>
		private void AddToCache(CachedStream.CacheChunk invalid)
		{
			long needed
			= invalid.Range.End;

			// If we've topped the max size, flush to disk.
			if (needed > maxMemory)
				FlushToDisk ();

			long required
			= invalid.Range.Start;

			// Ensure there are no holes.
			if (backing.Length < required)
				backing.SetLength (
					required);

			// While the copy thread is still moving bytes below flushedLength, it could later
			// overwrite this write with the older memory data, so wait for the copy to finish
			// first.
			if (IsOnDisk &&
			    flushedLength >
			    invalid.Range.Start)
			{
				gate.WaitForCompletion ();
			}

			// Seek and write are paired under the lock that the copy thread also takes on backing.
			lock (backing)
			{
				// Seek to the start of the block.
				if (backing.Position != invalid.Range.Start)
					backing.Position =
						invalid.Range.Start;

				backing.Write (invalid.Data, 0,
				                       (int) invalid.Range.Length);
			}

			// Before a flush this list is memorySections. Afterwards it only lists regions written
			// to the temporary file.
			sections.Add (invalid.Range);
		}

		/// <summary>
		/// Runs the base check and flushes the cached data if it
		/// succeeds.
		/// </summary>
		/// <returns>A <see cref="bool"/> containing the result of
		/// the base check.</returns>
		public override bool Flush()
		{
			return DispatcherHost.Instance.InvokeFunc<bool> (
				new Func<bool> (FlushCore));
		}

		/// <summary>
		/// Runs the base check and flushes the backing stream.
		/// </summary>
		private bool FlushCore()
		{
			bool retVal = base.Flush ();
			// backing is flushed only when the base check succeeds.
			if (retVal)
				backing.Flush ();

			return retVal;
		}

		/// <summary>
		/// Changes the length of the file.
		/// </summary>
		/// <param name="newLength">A <see cref="ulong"/> value
		/// specifying the new length of the file.</param>
		public override bool SetSize(ulong newLength)
		{
			return DispatcherHost.Instance.InvokeFunc<bool, ulong> (
				new Func<ulong, bool> (SetSizeCore), newLength);
		}

		/// <summary>
		/// Changes the length of the file and the cache.
		/// </summary>
		private bool SetSizeCore(ulong newLength)
		{
			// current is taken before base.SetSize changes the file and decides whether the cache
			// grows or is trimmed.
			long current = GetSize();
			long required = (long)newLength;
			bool retVal = base.SetSize(newLength);

			if (retVal && required != current)
			{
				// If it no longer fits in ram, flush.
				if (required > maxMemory)
					FlushToDisk ();

				// Wait so that the copy thread does not write into backing while its length
				// changes.
				if (IsOnDisk)
					gate.WaitForCompletion ();

				backing.SetLength (required);

				if (required > current)
				{
					// The new area is held by the backing stream.
					sections.Add (
						new ByteRange (current, required));
				}
				else
				{
					// Trim the memory regions.
					for (int i = 0; i < memorySections.Count; i ++)
					{
						if (memorySections [i].Start >= required)
						{
							// Step back so the entry shifted into index i is checked too.
							memorySections.RemoveAt (i);
							i --;
						}
						else if (memorySections [i].Contains (required))
							memorySections [i] = ByteRange.FromRange (
								memorySections [i].Split (required) [0]);
					}

					// Trim the disk regions.
					if (IsOnDisk)
						for (int i = 0; i < sections.Count; i ++)
						{
							if (sections [i].Start >= required)
							{
								sections.RemoveAt (i);
								i --;
							}
							else if (sections [i].Contains (required))
								sections [i] = ByteRange.FromRange (
									sections [i].Split (required) [0]);
						}

				}
			}

			return retVal;
		}

		/// <summary>
		/// Closes the file, committing or discarding the pending
		/// data.
		/// </summary>
		internal override void ReleaseHandle()
		{
			if (closed)
				return;

			try
			{
				DispatcherHost.Instance.InvokeVoid (
					new Action (CloseCore));
			}
			catch {}
		}

		/// <summary>
		/// Commits or discards the pending data and closes the
		/// base stream.
		/// </summary>
		private void CloseCore()
		{
			try
			{
				if (commitOnClose)
					CommitRemainingData ();
				else if (IsOnDisk)
				{
					// Stop the copy after its current block and wait, so the thread no longer
					// touches backing when it is closed and deleted.
					gate.RequestStop ();
					gate.WaitForCompletion ();
					// backing is a FileStream whenever IsOnDisk is true, because only FlushToDisk
					// replaces it.
					string tempPath = ((FileStream)backing).Name;

					// Close down our handle.
					backing.Close ();

					// Delete the file.
					try {File.Delete (tempPath);}
					catch {}
				}
				else
					backing.Dispose ();
			}
			catch {}

			// The device handle is released even when committing or discarding throws.
			base.ReleaseHandle ();
		}

#endregion



#region Private Methods

		/// <summary>
		/// Copies all data not yet cached from the file into the
		/// backing stream.
		/// </summary>
		private void CommitRemainingData()
		{
			List<ByteRange> commit =
			new List<ByteRange> (
				memorySections.Count + sections.Count);

			// When the data lives on disk, wait for the copy
			// and include the regions still held in memory.
			if (IsOnDisk)
			{
				// Regions still in memorySections have not been merged into sections yet, but they
				// are cached all the same.
				gate.WaitForCompletion ();
				commit.AddRange (memorySections);
				commit.AddRange (sections);
			}
			else
				commit.AddRange (sections);

			MergeSections (commit);

			long required = GetSize();

			ByteRange invalid
			= new ByteRange (0L, required);
			long current = 0L;

			// Cached sections are only skipped over. Only the gaps between them are read from the
			// device, and a failed read leaves that gap uncached.
			for (int i = 0; i < commit.Count; i ++)
			{
				ByteRange section = commit [i];
				if (!section.Intersects (invalid))
					continue;

				// No lock is held here: AddToCache takes the one on backing itself, and a flush it
				// starts waits for the copy thread, which needs that lock.
				long start = Math.Max (section.Start,
				                      invalid.Start);

				if (start > current)
				{
					byte[] dependancy;
					if (base.ReadAt(
						current, (uint)(start - current),
						out dependancy))
					{

						AddToCache (
							new CachedStream.CacheChunk(
								current,
								dependancy,
								dependancy.Length));
					}

					current = start;
				}

				long abcissa = start - invalid.Start,
				     length = Math.Min(
				                  section.End - invalid.Start - abcissa,
				                  invalid.Length - abcissa);

				current += length;
			}

			// Read the tail between the last cached section and the end of the file.
			if (current < invalid.End)
			{
				byte[] dependancy;
				if (base.ReadAt(
					current, (uint)(invalid.End - current),
					out dependancy))
				{

					AddToCache (
						new CachedStream.CacheChunk(
							current,
							dependancy,
							dependancy.Length));
				}
			}

			// Trim backing so that it ends where the file ends.
			if (backing.Length > required)
				backing.SetLength (required);
		}

		/// <summary>
		/// Tries to move the data from memory to disk.
		/// </summary>
		private void FlushToDisk()
		{
			if (IsOnDisk)
				return;

			DirectoryInfo temp = DispatcherHost.Instance.GetTempDirectory ();
			// With no temporary directory the cache simply stays in memory.
			if (temp == null)
				return;

			try
			{
				// The copy thread moves exactly this much, since memoryStream no longer receives
				// writes after the swap.
				flushedLength = memoryStream.Length;

				string path =
				System.IO.Path.Combine (temp.FullName,
				                      Guid.NewGuid ().ToString ());

				Stream stream = new FileStream (
					                path, FileMode.Create,
					                FileAccess.ReadWrite,
					                FileShare.None);

				// Since many file formats need this to
				// function correctly, we set the length
				// of the file up front.
				stream.SetLength (flushedLength);

				// From here on new writes go to the file, while memorySections keep the older
				// regions readable from memoryStream.
				backing = stream;

				// Any failure before this point leaves the cache in memory.
				sections = new List<ByteRange> ();

				StartCopyThread ();
			}
			catch {}
		}

		/// <summary>
		/// Starts the thread copying the memory data to disk.
		/// </summary>
		private void StartCopyThread()
		{
			Thread thread = new Thread (new ThreadStart (CopyToDisk));
			thread.IsBackground = true;
			thread.Start ();
		}

		/// <summary>
		/// Reads data from <see cref="memoryStream"/> and
		/// writes it to disk.
		/// </summary>
		private void CopyToDisk()
		{
			// Data is copied in 64 KiB blocks. Locks are always taken memoryStream first, then
			// backing.
			int bsize = 1024 * 64;
			byte [] buffer   = new byte [bsize];
			int count    = 0;
			long position = 0;

			if (!gate.IsCancelled)
			{
				// Write the full chunk to the disk, syncing in both.
				while (true)
				{
					lock (memoryStream)
					{
						// Go to the last position seeked to.
						if (memoryStream.Position != position)
							memoryStream.Position =
							          position;

						// Read the section that needs to be written.
						count = memoryStream.Read (
							        buffer, 0, bsize);

						// If there's data to be read.
						if (count > 0)
						{
							lock (backing)
							{
								// Go to the last position seeked to.
								if (backing.Position != position)
									backing.Position =
										position;

								// Write the data to disk.
								backing.Write (buffer,
								                    0, count);
							}
						}
					}

					// The position is tracked locally because other threads may move both streams
					// between blocks.
					position += count;

					// Quit if there's no data.
					if (count <= 0 || gate.IsCancelled)
						break;
				}
			}

			// Completion is signalled even after a stop request, so that threads waiting on the
			// gate never block forever.
			gate.Complete ();

			try
			{
				// We no longer need the memory data, so free it
				// up.
				Action waitCallback = new Action (ReleaseMemory);
				// ReleaseMemory runs on the dispatcher, the same thread that runs every other
				// operation on the section lists.
				DispatcherHost.Instance.InvokeVoid (waitCallback);
			}
			catch (ObjectDisposedException)
			{
				// If the dispatcher is gone, the memory is freed here without merging the section
				// lists.
				memoryStream.Dispose ();
				memoryReleased = true;
			}
		}

#endregion



#region Private Static Methods

		/// <summary>
		/// Sorts two <see cref="ByteRange"/> objects based on their
		/// start.
		/// </summary>
		/// <param name="a">A <see cref="ByteRange"/> object containing
		/// a value to compare.</param>
		/// <param name="b">A <see cref="ByteRange"/> object containing
		/// a value to compare.</param>
		/// <returns>A <see cref="int"/> value containing the value
		/// of comparison.</returns>
		private static int CompareRanges(ByteRange a, ByteRange b)
		{
			long a1 = a.Start;
			return a1.CompareTo(b.Start);
		}

		/// <summary>
		/// Releases <see cref="memoryStream" /> once its data is on disk.
		/// </summary>
		private void ReleaseMemory()
		{
			sections.AddRange (memorySections);

			memorySections.Clear ();
			memoryStream.Dispose ();
			memoryReleased = true;
		}

#endregion

		private sealed class CacheChunk
		{
			private ByteRange range;
			private byte[] data;

			public CacheChunk(long position, byte[] data, long length)
			{
				// The range covers [position, position + length).
				range = new ByteRange(position, position + length);
				this.data = data;
			}

			public ByteRange Range
			{
				get { return range; }
			}

			public byte[] Data
			{
				get { return data; }
			}
		}
	}
}

#pragma warning restore 1591
