/*
 * Base node of a tree that holds MediaTrack children and keeps a running total of their sizes and
 * the latest DateAdded among them. AddChild and RemoveChild update both values and subscribe or
 * unsubscribe the node to each track's SizeChanged event, so later size changes also adjust the
 * total. Parent links let lookups climb to the nearest TrackLibrary.
 */
using System;
using System.Collections.Generic;

namespace App.Media {
	public abstract class FileNode {
		private FileNode parent;

		private string sanitizedName;

		private string name;

		private bool isAnonymous;

		private long totalSize;

		protected List<MediaTrack> children = new List<MediaTrack>();

		/// <summary>
		/// This fixed starting value is also what RemoveChild falls back to, so a node with no
		/// children reports it.
		/// </summary>
		private DateTime lastModified = new DateTime(1904, 1, 1);

		public FileNode()
			: this((string)null) { }

		public FileNode(string name) {
			if (name == null) {
				isAnonymous = true;
				// A null name marks the node anonymous and uses the virtual default; any subclass
				// override runs before that subclass's constructor body.
				name = GenerateDefaultName();
			}
			Name = name;
		}

		private static char[] invalidChars = System.IO.Path.GetInvalidFileNameChars();

		internal virtual FileNode Parent {
			get {
				return parent;
			}
			set {
				parent = value;
			}
		}

		public virtual string SanitizedName
		{
			get {
				return sanitizedName;
			}
			// Characters are swapped for '_' first, then the result is lowercased, so two names
			// differing only in case share a SanitizedName.
			private set {
				string result = value;
				for (int index = 0; index < invalidChars.Length; index++) {
					result = result.Replace(invalidChars[index], '_');
				}
				result = result.ToLower();
				sanitizedName = result;
			}
		}

		public string Name
		{
			get {
				return name;
			}
			// SanitizedName is recomputed on every assignment, so it always matches Name.
			private set {
				name = value;
				SanitizedName = value;
			}
		}

		public bool IsAnonymous {
			get {
				return isAnonymous;
			}
		}

		public IList<MediaTrack> Children {
			get {
				// The wrapper is read-only, so additions go through AddChild, which keeps
				// TotalSize and LastModified in step.
				return children.AsReadOnly();
			}
		}

		public long TotalSize {
			get {
				return totalSize;
			}
		}

		public DateTime LastModified {
			get {
				return lastModified;
			}
		}

		protected virtual string GenerateDefaultName() {
			return "placeholder";
		}

		internal virtual void AddChild(MediaTrack track) {
			children.Add(track);
			totalSize = totalSize + track.Size;
			track.SizeChanged += OnSizeChanged;
			// LastModified only moves forward here; a track added earlier than the current value
			// leaves it unchanged.
			if (lastModified >= track.DateAdded) {
				return;
			}
			lastModified = track.DateAdded;
		}

		internal virtual bool RemoveChild(MediaTrack track) {
			DateTime latest;
			bool removed = children.Remove(track);
			if (removed) {
				totalSize = totalSize - track.Size;
				track.SizeChanged -= OnSizeChanged;
				// The remaining children are rescanned only if the removed track held the latest
				// date; with dates 3 and 5, removing 5 resets it to 3.
				if (lastModified == track.DateAdded) {
					latest = new DateTime(1904, 1, 1);
					for (int index = 0; index < children.Count; index++) {
						if (latest < children[index].DateAdded) {
							latest = children[index].DateAdded;
						}
					}
					lastModified = latest;
				}
			}
			return removed;
		}

		private void OnSizeChanged(MediaTrack track, long newSize, long oldSize) {
			// The difference is applied: a total of 100 with a track growing from 40 to 60 becomes
			// 120.
			totalSize = totalSize + newSize - oldSize;
		}

		public virtual MediaTrack FindChild(Predicate<MediaTrack> match) {
			return children.Find(match);
		}

		public virtual List<MediaTrack> FindAllChildren(Predicate<MediaTrack> match) {
			return children.FindAll(match);
		}

		internal virtual TrackLibrary FindRootNode() {
			TrackLibrary library;
			FileNode node = this;
			// The climb starts at this node itself and returns null if no node up the Parent chain
			// is a TrackLibrary.
			while ((library = node as TrackLibrary) == null && node != null) {
				node = node.Parent;
			}
			return library;
		}
	}
}
