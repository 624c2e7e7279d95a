/*
 * Holds one media track's descriptive text, sort names, counts and media kind. An instance is
 * built empty, copied from another instance, or made by merging an earlier instance with tags read
 * through TagLib. In the merge, most text fields keep the earlier value and fall back to cleaned
 * tag text, while sort names come from BuildSortName, which calls ToSortName when no stored sort
 * name applies. Numeric fields keep an earlier positive value and otherwise take the file's value.
 * Later on, SyncSortNames and ResolveMediaKind fill derived fields only where they are still
 * empty, while the Set methods replace a value and rebuild its sort name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TagLib;

namespace App.Media {

public sealed class TrackMetadata  {
		/// <summary>
		/// Stores the instance passed in as o before any blank default is put in its place, so it
		/// stays null when no earlier instance was given.
		/// </summary>
		private TrackMetadata source;
		private TagLib.File file;
		private string title;
		private string artist;
		private string album;
		private string albumArtist;
		private string composer;
		private string genre;
		private string titleSort;
		private string artistSort;
		private string albumSort;
		private string composerSort;
		private string genreSort;
		private uint trackNumber;
		private string comment;
		private uint discNumber;
		private uint trackCount;
		private uint discCount;
		private uint year;
		private int bpm;
		private int rating;
		private int playCount;
		private ulong durationTicks;
		private long fileSize;
		private string kindName;
		private WelteVio.Media.TracksSectionType mediaKind;
		private bool? isVideo;
		private string description;
		/// <summary>
		/// Defaults that a blank instance hands on: zero duration, creation time as date added, and
		/// an empty picture list rather than null.
		/// </summary>
		private TimeSpan duration = TimeSpan.Zero;
		private DateTime dateAdded = DateTime.Now;
		private List<Stream> pictures = new List<Stream>();

        public TrackMetadata() : this(null) {
        }
        public TrackMetadata(TagLib.File file) : this(null, file) {
        }
        /// <summary>
        /// With a file, the tags are merged over o; without one, o's fields are copied; with
        /// neither, the defaults above remain.
        /// </summary>
        public TrackMetadata(TrackMetadata o, TagLib.File file) {
			this.source = o;
			this.file = file;
			// A blank o lets the merge below read o's fields without null checks; its null and
			// zero fields make every fallback pick the tag value.
			if (file != null) { if (o == null) o = new TrackMetadata();
				var tag = file.Tag;
				var stringType = TagEncoding.GetStringType(tag);
				var tagTitle = CleanTagValue(tag.Title, stringType);
				var tagTitleSort = CleanTagValue(tag.TitleSort, stringType);
				var tagPerformer = CleanTagValue(tag.FirstPerformer, stringType);
				var tagPerformerSort = CleanTagValue(tag.FirstPerformerSort, stringType);
				var tagAlbum = CleanTagValue(tag.Album, stringType);
				var tagAlbumSort = CleanTagValue(tag.AlbumSort, stringType);
				var tagFirstAlbumArtist = CleanTagValue(tag.FirstAlbumArtist, stringType);
				var tagComposer = CleanTagValue(tag.FirstComposer, stringType);
				var tagComposerSort = CleanTagValue(tag.FirstComposerSort, stringType);
				var tagFirstGenre = CleanTagValue(tag.FirstGenre, stringType);
				var tagComment = CleanTagValue(tag.Comment, stringType);

				this.title = !string.IsNullOrEmpty(tag.Title) ? tagTitle : o.title;
				// Sort names are built from the earlier value and sort name together with the
				// tag's pair, so an existing sort name survives a tag reload.
				this.titleSort = BuildSortName(o.title, o.titleSort, tagTitle, tagTitleSort);

				this.artist = o.artist ?? tagPerformer;
				this.artistSort = BuildSortName(o.artist, o.artistSort, tagPerformer, tagPerformerSort);

				this.album = o.album ?? tagAlbum;
				this.albumSort = BuildSortName(o.album, o.albumSort, tagAlbum, tagAlbumSort);

				this.genre = o.genre ?? tagFirstGenre;
				this.genreSort = BuildSortName(o.genre, o.genreSort, tagFirstGenre, null);
				// Album and genre stand in for each other: with album empty and genre "Jazz", both
				// album and albumSort take the genre's values; with album "Blue" and genre empty,
				// genre takes "Blue" and its sort name.
				if (string.IsNullOrEmpty(this.album)) {
					this.album = this.genre;
					this.albumSort = this.genreSort;
				} else if (string.IsNullOrEmpty(this.Genre)) {
					this.genre = this.album;
					this.genreSort = this.albumSort;
				}

				this.composer = o.composer ?? tagComposer;
				this.composerSort = BuildSortName(o.composer, o.composerSort, tagComposer, tagComposerSort);

				this.albumArtist = o.albumArtist ?? tagFirstAlbumArtist;
				this.comment = o.comment ?? tagComment;

				// Zero counts as unknown, so an earlier 0 falls back to the tag, and a tag value
				// of 0 stays 0.
				this.trackNumber = o.trackNumber != 0 ? o.trackNumber : tag.Track;
				this.duration = o.duration != TimeSpan.Zero ? o.duration : file.Properties.Duration;
				this.discNumber = o.discNumber > 0 ? o.discNumber : tag.Disc;
				this.trackCount = o.trackCount > 0 ? o.trackCount : tag.TrackCount;
				this.discCount = o.discCount > 0 ? o.discCount : tag.DiscCount;
				this.year = o.year > 0 ? o.year : tag.Year;
				// Taken from o as is; when o was the blank default, this is the time that blank
				// was created.
				this.dateAdded = o.dateAdded;
				this.bpm = o.bpm > 0 ? o.bpm : file.Properties.AudioSampleRate;
				this.rating = o.rating > 0 ? o.rating : file.Properties.AudioChannels;
				this.playCount = o.playCount > 0 ? o.playCount : file.Properties.AudioBitrate;
				this.durationTicks = o.durationTicks > 0 ? o.durationTicks : (ulong)(this.duration.TotalSeconds * this.PlayCount);
				this.fileSize = o.fileSize;
				// Path.GetExtension keeps the leading dot, so a file named "a.mp3" gives ".mp3".
				this.kindName = !string.IsNullOrEmpty(o.kindName) ? o.kindName : Path.GetExtension(file.Name);
				// A media kind of 0 means not set yet; it is parsed from the extension, and an
				// empty extension gives Unknown.
				this.mediaKind = o.mediaKind == 0 ? (!string.IsNullOrEmpty(this.kindName) ? TrackConverter.ParseTracksSectionType(this.kindName) : WelteVio.Media.TracksSectionType.Unknown) : o.mediaKind;
				// The TagLib media types are passed in here, so a file whose own kind is unclear
				// can still be recognised as video from its properties.
				this.isVideo = o.isVideo.HasValue ? o.isVideo : IsVideoKind(this.mediaKind, file.Properties.MediaTypes, this.kindName);
				this.description = !string.IsNullOrEmpty(o.description) ? o.description : TrackConverter.GetMediaKindName(this.kindName);
				// Earlier streams come first and embedded pictures follow; the list is new, but
				// its Stream objects are the same ones o holds.
				this.pictures.AddRange(o.pictures);
				if (tag.Pictures != null) {
					for (int i = 0; i < tag.Pictures.Length; i++) {
						// A picture that ImageHelper.ToStream returns as null is dropped, so the
						// list may hold fewer entries than tag.Pictures.
						var stream = ImageHelper.ToStream(tag.Pictures[i].Data.Data, ImageKind.Cover);
						if (stream != null) this.pictures.Add(stream);
					}
				}
				// Returns here so that the plain copy branch below never runs over the merged
				// values.
				return;
			}
			if (o != null) {
				this.title = o.title;
				this.titleSort = o.titleSort;
				this.artist = o.artist;
				this.artistSort = o.artistSort;
				this.album = o.album;
				this.albumSort = o.albumSort;
				this.genre = o.genre;
				this.genreSort = o.genreSort;
				this.composer = o.composer;
				this.composerSort = o.composerSort;
				this.albumArtist = o.albumArtist;
				this.comment = o.comment;

				this.trackNumber = o.trackNumber;
				this.duration = o.duration;
				this.discNumber = o.discNumber;
				this.trackCount = o.trackCount;
				this.discCount = o.discCount;
				this.year = o.year;
				this.dateAdded = o.dateAdded;
				this.bpm = o.bpm;
				this.rating = o.rating;
				this.playCount = o.playCount;
				this.durationTicks = o.durationTicks;
				this.fileSize = o.fileSize;
				this.kindName = o.kindName;
				this.mediaKind = o.mediaKind;
				this.isVideo = o.isVideo;
				this.description = o.description;
				// Assigning the list shares the same instance, so adding or removing pictures on
				// either object shows on both.
				this.pictures = o.pictures;
			}
		}
		// Properties
		public string Title {
			get {
				return this.title;
			}
			set {
				this.title = value;
			}
		}
		public string Artist {
			get {
				return this.artist;
			}
			set {
				this.artist = value;
			}
		}
		public string Album {
			get {
				return this.album;
			}
			set {
				this.album = value;
			}
		}
		public string AlbumArtist {
			get {
				return this.albumArtist;
			}
			set {
				this.albumArtist = value;
			}
		}
		public string Composer {
			get {
				return this.composer;
			}
			set {
				this.composer = value;
			}
		}
		public string Genre {
			get {
				return this.genre;
			}
			set {
				this.genre = value;
			}
		}
		public string TitleSort {
			get {
				return this.titleSort;
			}
			set {
				this.titleSort = value;
			}
		}
		public string ArtistSort {
			get {
				return this.artistSort;
			}
			set {
				this.artistSort = value;
			}
		}
		public string AlbumSort {
			get {
				return this.albumSort;
			}
			set {
				this.albumSort = value;
			}
		}
		public string ComposerSort {
			get {
				return this.composerSort;
			}
			set {
				this.composerSort = value;
			}
		}
		public string GenreSort {
			get {
				return this.genreSort;
			}
			set {
				this.genreSort = value;
			}
		}
		public uint TrackNumber {
			get {
				return this.trackNumber;
			}
			set {
				this.trackNumber = value;
			}
		}
		public string Comment {
			get {
				return this.comment;
			}
			set {
				this.comment = value;
			}
		}
		public TimeSpan Duration {
			get {
				return this.duration;
			}
			set {
				this.duration = value;
			}
		}
		public uint DiscNumber {
			get {
				return this.discNumber;
			}
			set {
				this.discNumber = value;
			}
		}
		public uint TrackCount {
			get {
				return this.trackCount;
			}
			set {
				this.trackCount = value;
			}
		}
		public uint DiscCount {
			get {
				return this.discCount;
			}
			set {
				this.discCount = value;
			}
		}
		public uint Year {
			get {
				return this.year;
			}
			set {
				this.year = value;
			}
		}
		public DateTime DateAdded {
			get {
				return this.dateAdded;
			}
			set {
				this.dateAdded = value;
			}
		}
		public int Bpm {
			get {
				return this.bpm;
			}
			set {
				this.bpm = value;
			}
		}
		public int Rating {
			get {
				return this.rating;
			}
			set {
				this.rating = value;
			}
		}
		public int PlayCount {
			get {
				return this.playCount;
			}
			set {
				this.playCount = value;
			}
		}
		public ulong DurationTicks {
			get {
				return this.durationTicks;
			}
			set {
				this.durationTicks = value;
			}
		}
		public long FileSize {
			get {
				return this.fileSize;
			}
			set {
				this.fileSize = value;
			}
		}
		public string KindName {
			get {
				return this.kindName;
			}
			set {
				this.kindName = value;
			}
		}
		public WelteVio.Media.TracksSectionType MediaKind {
			get {
				return this.mediaKind;
			}
			set {
				this.mediaKind = value;
			}
		}
		public bool? IsVideo {
			get {
				return this.isVideo;
			}
			set {
				this.isVideo = value;
			}
		}
		public string Description {
			get {
				return this.description;
			}
			set {
				this.description = value;
			}
		}
		public List<Stream> Pictures {
			get {
				return this.pictures;
			}
			set {
				this.pictures = value;
			}
		}
		/// <summary>
		/// Returns null for an empty value or for any value that TextQuality.Score rates below 5,
		/// so unreadable tag text falls through to the other source.
		/// </summary>
		private string CleanTagValue(string value, StringType stringType) {
			return string.IsNullOrEmpty(value) ? null : (TextQuality.Score(value, false) < 5) ? null : value;
		}
		/// <summary>
		/// A known audio-like or video kind decides at once; otherwise any set TagLib media type
		/// decides by its Video flag, and with none set the kind text is parsed again and compared
		/// with Video.
		/// </summary>
		private static bool IsVideoKind(WelteVio.Media.TracksSectionType type, TagLib.MediaTypes tagLibMediaTypes, string kind) {
			switch (type) {
				case WelteVio.Media.TracksSectionType.Audio:
				case WelteVio.Media.TracksSectionType.Book:
				case WelteVio.Media.TracksSectionType.Audiobook:
				case WelteVio.Media.TracksSectionType.Ringtone:
				case WelteVio.Media.TracksSectionType.VoiceMemo:
					return false;
				case WelteVio.Media.TracksSectionType.Video:
				case WelteVio.Media.TracksSectionType.TVShow:
					return true;
			}
			if (tagLibMediaTypes != TagLib.MediaTypes.None) return ((tagLibMediaTypes & TagLib.MediaTypes.Video) != 0);
			return TrackConverter.ParseTracksSectionType(kind) == WelteVio.Media.TracksSectionType.Video;
		}
		/// <summary>
		/// Order of preference: stored sort name, then the tag's sort name if the value still
		/// equals the tag's, then a sort name derived from the value. Example: with oldSort empty,
		/// oldValue "X", tagValue "X" and tagSort "Y", the result is "Y"; with tagValue "Z", it is
		/// ToSortName("X").
		/// </summary>
		private string BuildSortName(string oldValue, string oldSort, string tagValue, string tagSort) {
			if (!string.IsNullOrEmpty(oldSort)) { return oldSort; }// an existing sort name has priority
			if (!string.IsNullOrEmpty(oldValue)) {
				if (oldValue == tagValue) {
					if (!string.IsNullOrEmpty(tagSort)) return tagSort;// the tag's sort name applies when the value is the tag's
				}
				return ToSortName(oldValue);
			}
			if (!string.IsNullOrEmpty(tagSort)) return tagSort;
			if (!string.IsNullOrEmpty(tagValue)) return ToSortName(tagValue);
			return null;
		}
		private string ToSortName(string value) {
			// If the value starts with table entry 17108, format entry 17117 is filled with the
			// text from index 4 on and the first three characters; if it starts with entry 17134,
			// it uses the text from index 2 and the first character; any other value is returned
			// unchanged.
			return value.StartsWith(StringTable.Get(17108), StringComparison.OrdinalIgnoreCase) ? (string.Format(StringTable.Get(17117), value.Substring(4), value.Substring(0, 3))) : value.StartsWith(StringTable.Get(17134), StringComparison.OrdinalIgnoreCase) ? (string.Format(StringTable.Get(17117), value.Substring(2), value.Substring(0, 1))) : value;
		}
		/// <summary>
		/// Only empty sort names are filled in, so sort names that are already set stay as they
		/// are.
		/// </summary>
		public void SyncSortNames() {
			FillSortName(ref this.titleSort, this.title);
			FillSortName(ref this.artistSort, this.artist);
			FillSortName(ref this.albumSort, this.album);
			FillSortName(ref this.genreSort, this.genre);
			FillSortName(ref this.composerSort, this.composer);
		}
		/// <summary>
		/// Takes the field by reference, so the one helper can write whichever sort field it is
		/// passed; an empty value leaves the field as it is.
		/// </summary>
		private void FillSortName(ref string s, string v) {
			if (string.IsNullOrEmpty(s) && !string.IsNullOrEmpty(v)) s = ToSortName(v);
		}
		/// <summary>
		/// Does the same fills as the merge constructor for an object built without a file, passing
		/// no TagLib media types, so video detection falls back to the kind text.
		/// </summary>
		public void ResolveMediaKind() {
			if (this.mediaKind == 0 && !string.IsNullOrEmpty(this.kindName)) this.mediaKind = TrackConverter.ParseTracksSectionType(this.kindName);
			if (!this.isVideo.HasValue) this.isVideo = IsVideoKind(this.mediaKind, TagLib.MediaTypes.None, this.kindName);
			if (string.IsNullOrEmpty(this.description)) this.description = TrackConverter.GetMediaKindName(this.kindName);
		}
		/// <summary>
		/// Clearing the sort name first makes FillSortName derive it again from the new title, so
		/// an old sort name cannot outlive the value it came from.
		/// </summary>
		public void SetTitle(string value) {
			this.title = value;
			this.titleSort = null;
			FillSortName(ref this.titleSort, this.title);
		}
		public void SetArtist(string value) {
			this.artist = value;
			this.artistSort = null;
			FillSortName(ref this.artistSort, this.artist);
		}
		public void SetAlbum(string value) {
			this.album = value;
			this.albumSort = null;
			FillSortName(ref this.albumSort, this.album);
		}
		/// <summary>
		/// Album artist has no sort field, so only the value changes.
		/// </summary>
		public void SetAlbumArtist(string value) {
			this.albumArtist = value;
		}
		public void SetComposer(string value) {
			this.composer = value;
			this.composerSort = null;
			FillSortName(ref this.composerSort, this.composer);
		}
}
}
