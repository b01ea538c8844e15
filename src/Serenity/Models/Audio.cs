using System;

namespace Serenity.Models
{
    /// <summary>
    /// A track of the play list.
    /// </summary>
    public class Audio : ObservableObject
    {
        private string filename;
        private TimeSpan duration;
        private bool hasPlayed;
        private bool isValid;
        private string albumArtist;
        private string albumName;
        private string trackArtist;
        private string trackName;
        private uint trackNumber;

        public string Filename { get => filename; set => Set(ref filename, value); }
        public TimeSpan Duration { get => duration; set => Set(ref duration, value); }
        public bool HasPlayed { get => hasPlayed; set => Set(ref hasPlayed, value); }
        public bool IsValid { get => isValid; set => Set(ref isValid, value); }
        public string AlbumArtist { get => albumArtist; set => Set(ref albumArtist, value); }
        public string AlbumName { get => albumName; set => Set(ref albumName, value); }
        public string TrackArtist { get => trackArtist; set => Set(ref trackArtist, value); }
        public string TrackName { get => trackName; set => Set(ref trackName, value); }
        public uint TrackNumber { get => trackNumber; set => Set(ref trackNumber, value); }
    }
}
