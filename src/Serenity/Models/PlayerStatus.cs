using System;
using System.Windows.Media;

namespace Serenity.Models
{
    /// <summary>
    /// The player's state, which the main window shows.
    /// </summary>
    public class PlayerStatus : ObservableObject
    {
        private TimeSpan totalDuration;
        private int random;
        private bool isPlaying;
        private bool isPaused;
        private bool isStopped;
        private Audio currentSong;
        private TimeSpan currentSongTime;
        private ImageSource image;
        private bool isPlayListPopulated;

        public TimeSpan TotalDuration { get => totalDuration; set => Set(ref totalDuration, value); }

        /// <summary>0 plays in order, 1 shuffles, 2 shuffles without repeats.</summary>
        public int Random { get => random; set => Set(ref random, value); }

        public bool IsPlaying { get => isPlaying; set => Set(ref isPlaying, value); }
        public bool IsPaused { get => isPaused; set => Set(ref isPaused, value); }
        public bool IsStopped { get => isStopped; set => Set(ref isStopped, value); }
        public Audio CurrentSong { get => currentSong; set => Set(ref currentSong, value); }
        public TimeSpan CurrentSongTime { get => currentSongTime; set => Set(ref currentSongTime, value); }
        public ImageSource Image { get => image; set => Set(ref image, value); }
        public bool IsPlayListPopulated { get => isPlayListPopulated; set => Set(ref isPlayListPopulated, value); }
    }
}
