/*
 * Declares a contract made only of getter methods, with no setters, through which callers read a
 * media item's text metadata, track number, section, path details, size and modification time.
 */
using WelteVio.Media;
using System;

namespace App.Media
{
    internal interface IMediaItem
    {
        long GetPersistentId();
        string GetTitle();
        string GetArtist();
        string GetAlbum();
        string GetGenre();
        string GetComment();
        string GetCodec();
        string GetFormat();
        string GetPath();
        string GetFileName();
        string GetCopyright();
        string GetLyrics();
        int GetTrackNumber();
        TracksSectionType GetTracksSection();
        string GetUrl();
        long GetSize();
        DateTime GetModifiedTime();
    }
}
