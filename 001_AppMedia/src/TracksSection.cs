/*
 * Groups the media tracks of one section kind into keyed lists of albums, artists, genres,
 * composers and track nodes, so that tracks point at shared items rather than at copies. Adding a
 * track resolves its five links through GetOrAddItem and subscribes to the track's change events.
 * Each change handler re-resolves only the links that the changed value affects. Removing a track
 * unsubscribes those handlers and clears the links. The section's display name is looked up in a
 * string table by its kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
namespace App.Media {
	public sealed class TracksSection: FolderNode {
		protected WelteVio.Media.TracksSectionType Kind;
		KeyedItemList<ComposerNode> composers = new KeyedItemList<ComposerNode>();
		KeyedItemList<LabeledItem> albums = new KeyedItemList<LabeledItem>();
		KeyedItemList<ArtistNode> artists = new KeyedItemList<ArtistNode>();
		KeyedItemList<GenreNode> genres = new KeyedItemList<GenreNode>();
		KeyedItemList<TrackNode> tracks = new KeyedItemList<TrackNode>();
		/// <summary>
		/// The base receives the name for this kind, which is null for kinds outside the switch
		/// because useDefaultName is left false.
		/// </summary>
		public TracksSection(WelteVio.Media.TracksSectionType kind): base(GetSectionName(kind)) {
			this.Kind=kind;
		}
		public WelteVio.Media.TracksSectionType SectionKind {
			get {
				return Kind;
			}
		}
		public KeyedItemList<ComposerNode> Composers {
			get {
				return composers;
			}
		}
		public KeyedItemList<LabeledItem> Albums {
			get {
				return albums;
			}
		}
		public KeyedItemList<ArtistNode> Artists {
			get {
				return artists;
			}
		}
		public KeyedItemList<GenreNode> Genres {
			get {
				return genres;
			}
		}
		public KeyedItemList<TrackNode> Tracks {
			get {
				return tracks;
			}
		}
		/// <summary>
		/// Uses the same fallback string as the default case of GetSectionName.
		/// </summary>
		protected override string GenerateDefaultName() {
			return GetDefaultName();
		}
		static string GetDefaultName() {
			return StringTable.GetString(25915);
		}
		internal override void AddChild(MediaTrack track) {
			base.AddChild(track);
			// The track's current Album is passed as existing, so the old link survives when the
			// new name has no stored match but the old item is still in the list. A null AlbumName
			// gives a null candidate, which resolves to the selected item or a fresh blank one.
			track.Album=this.GetOrAddItem(albums, track.AlbumName!=null?new LabeledItem(track.AlbumName):null, track.Album);
			track.Artist=this.GetOrAddItem(artists, track.ArtistName!=null?new ArtistNode(track.ArtistName):null, track.Artist);
			track.Genre=this.GetOrAddItem(genres, track.GenreName!=null?new GenreNode(track.GenreName):null, track.Genre);
			track.Composer=this.GetOrAddItem(composers, track.ComposerName!=null?new ComposerNode(track.ComposerName):null, track.Composer);
			// The track node is keyed on album, sort title and number. It is only built when album
			// or sort title is set, so a track with neither falls back to the selected or blank
			// item.
			track.SourceFile=this.GetOrAddItem(tracks, track.AlbumName!=null||track.SortTitle!=null?new TrackNode(track.AlbumName, track.SortTitle, track.TrackNumber):null, track.SourceFile);
			track.AlbumChanged+=OnAlbumChanged;
			track.ArtistChanged+=OnArtistChanged;
			track.SortTitleChanged+=OnSortTitleChanged;
			track.GenreChanged+=OnGenreChanged;
			track.ComposerChanged+=OnComposerChanged;
			track.TrackNumberChanged+=OnTrackNumberChanged;
		}
		internal override bool RemoveChild(MediaTrack track) {
			var removed=base.RemoveChild(track);
			// Only a track that the base actually removed is detached; a failed removal leaves its
			// links and subscriptions in place.
			if(removed) {
				track.AlbumChanged-=OnAlbumChanged;
				track.ArtistChanged-=OnArtistChanged;
				track.SortTitleChanged-=OnSortTitleChanged;
				track.GenreChanged-=OnGenreChanged;
				track.ComposerChanged-=OnComposerChanged;
				track.TrackNumberChanged-=OnTrackNumberChanged;
				// The links are cleared, but the items themselves stay in their collections; this
				// method does not call RemoveItem.
				track.Album=null;
				track.Artist=null;
				track.Genre=null;
				track.Composer=null;
				track.SourceFile=null;
			}
			return removed;
		}
		/// <summary>
		/// Picks the item to point at, in this order. First the collection's selected item, when
		/// the candidate is null or has the same SanitizedName under the collection's comparer. Then an item
		/// already stored under the candidate's SanitizedName. Then existing, if it is still in the
		/// collection. Otherwise the candidate itself. A null candidate never yields null.
		/// </summary>
		private T GetOrAddItem<T>(KeyedItemList<T> collection, T candidate, T existing=null)where T: FileNode, new() {
			T result=default(T);
			var selected=(T)collection.FindFirstSelected();
			var isNew=selected==null;
			if(isNew) {
				// With nothing selected, a blank T stands in. It is stored only if the first
				// branch picks it, because the later branches set isNew themselves.
				selected=new T();
			}
			if(candidate==null||collection.Comparer.Equals(candidate.SanitizedName, selected.SanitizedName)) {
				// Example: the selected item is named "Rock" and the candidate's SanitizedName
				// compares equal under the comparer. The selected item is returned and the
				// candidate is dropped.
				result=selected;
			} else if(collection.TryGetValue(candidate.SanitizedName, out result)) {
				// A stored item with the same sanitized name wins, and the new candidate object is
				// discarded.
				isNew=false;
			} else if(existing!=null&&collection.Contains(existing)) {
				result=existing;
				isNew=false;
			} else {
				result=candidate;
				isNew=true;
			}
			if(isNew) {
				// Parent is set before Add, so the item already points at this section when the
				// collection receives it.
				result.Parent=this;
				collection.Add(result);
			}
			return result;
		}
		private bool RemoveItem<T>(KeyedItemList<T> collection, T item)where T: FileNode {
			bool removed;
			// A null item is reported as not removed without touching the collection.
			if(item==null) {
				removed=false;
			} else {
				removed=collection.Remove(item);
				if(removed) {
					// Each child of a removed item gets MarkLoaded and then IncrementFlag before
					// the item loses its parent.
					for(var i=0;i<item.Children.Count;i++) {
						item.Children[i].MarkLoaded();
						item.Children[i].IncrementFlag();
					}
					item.Parent=null;
				}
			}
			return removed;
		}
		/// <summary>
		/// An album change also re-resolves the track node, because the node's key includes the
		/// album name.
		/// </summary>
		private void OnAlbumChanged(MediaTrack track, string newValue, string oldValue) {
			track.Album=this.GetOrAddItem(albums, newValue!=null?new LabeledItem(newValue):null);
			track.SourceFile=this.GetOrAddItem(tracks, newValue!=null||track.SortTitle!=null?new TrackNode(newValue, track.SortTitle, track.TrackNumber):null);
		}
		private void OnSortTitleChanged(MediaTrack track, string newValue, string oldValue) {
			track.SourceFile=this.GetOrAddItem(tracks, track.AlbumName!=null||newValue!=null?new TrackNode(track.AlbumName, newValue, track.TrackNumber):null);
		}
		private void OnArtistChanged(MediaTrack track, string newValue, string oldValue) {
			track.Artist=this.GetOrAddItem(artists, newValue!=null?new ArtistNode(newValue):null);
		}
		private void OnGenreChanged(MediaTrack track, string newValue, string oldValue) {
			track.Genre=this.GetOrAddItem(genres, newValue!=null?new GenreNode(newValue):null);
		}
		private void OnComposerChanged(MediaTrack track, string newValue, string oldValue) {
			track.Composer=this.GetOrAddItem(composers, newValue!=null?new ComposerNode(newValue):null);
		}
		/// <summary>
		/// Only the track node depends on the number, so it is the only link rebuilt here.
		/// </summary>
		private void OnTrackNumberChanged(MediaTrack track, uint newValue, uint oldValue) {
			track.SourceFile=this.GetOrAddItem(tracks, track.AlbumName!=null||track.SortTitle!=null?new TrackNode(track.AlbumName, track.SortTitle, newValue):null);
		}
		/// <summary>
		/// A section is its own nearest section, so upward searches stop here.
		/// </summary>
		internal override TracksSection FindSection() {
			return this;
		}
		public static string GetSectionName(WelteVio.Media.TracksSectionType kind, bool useDefaultName=false) {
			string name;
			switch(kind) {
			case WelteVio.Media.TracksSectionType.Audio:
				name=StringTable.GetString(25930);
				break;
			case WelteVio.Media.TracksSectionType.Video:
				name=StringTable.GetString(25941);
				break;
			case WelteVio.Media.TracksSectionType.AudioAndVideo:
				name=StringTable.GetString(25954);
				break;
			case WelteVio.Media.TracksSectionType.Podcast:
				name=StringTable.GetString(25979);
				break;
			case WelteVio.Media.TracksSectionType.VideoPodcast:
				name=StringTable.GetString(25996);
				break;
			case WelteVio.Media.TracksSectionType.TVShow:
				name=StringTable.GetString(26025);
				break;
			case WelteVio.Media.TracksSectionType.Book:
				name=StringTable.GetString(23638);
				break;
			case WelteVio.Media.TracksSectionType.Audiobook:
				name=StringTable.GetString(26042);
				break;
			case WelteVio.Media.TracksSectionType.Ringtone:
				name=StringTable.GetString(26063);
				break;
			case WelteVio.Media.TracksSectionType.ItunesU:
				name=StringTable.GetString(26082);
				break;
			case WelteVio.Media.TracksSectionType.VoiceMemo:
				name=StringTable.GetString(26099);
				break;
			default:
				// Unknown kinds give null unless the caller asks for the default name.
				name=useDefaultName?GetDefaultName():null;
				break;
			}
			return name;
		}
		/// <summary>
		/// The candidate is never null here, so the lookup runs by name. A selected item with an
		/// equal sanitized name is still returned in preference to a stored match.
		/// </summary>
		public FileNode GetOrAddComposer(string name) {
			return this.GetOrAddItem(composers, new ComposerNode(name));
		}
		public FileNode GetOrAddAlbum(string name) {
			return this.GetOrAddItem(albums, new LabeledItem(name));
		}
		public FileNode GetOrAddArtist(string name) {
			return this.GetOrAddItem(artists, new ArtistNode(name));
		}
		public FileNode GetOrAddGenre(string name) {
			return this.GetOrAddItem(genres, new GenreNode(name));
		}
		public FileNode GetOrAddTrack(string name) {
			return this.GetOrAddItem(tracks, new TrackNode(name));
		}
		/// <summary>
		/// The removal wrappers return false for null or for items not in the matching list; tracks
		/// that still link to a removed item are not updated here.
		/// </summary>
		public bool RemoveComposer(ComposerNode item) {
			return this.RemoveItem(composers, item);
		}
		public bool RemoveAlbum(LabeledItem item) {
			return this.RemoveItem(albums, item);
		}
		public bool RemoveArtist(ArtistNode item) {
			return this.RemoveItem(artists, item);
		}
		public bool RemoveGenre(GenreNode item) {
			return this.RemoveItem(genres, item);
		}
		public bool RemoveTrack(TrackNode item) {
			return this.RemoveItem(tracks, item);
		}
	}
}
