namespace Serenity.Models
{
    /// <summary>
    /// The player's settings that the settings file keeps in its section SPSettings.
    /// </summary>
    public class SPSettings : ObservableObject
    {
        private string lastFMUser;
        private int random;
        private string lastPlayed;
        private string lastPath;

        public string LastFMUser { get => lastFMUser; set => Set(ref lastFMUser, value); }
        public int Random { get => random; set => Set(ref random, value); }
        public string LastPlayed { get => lastPlayed; set => Set(ref lastPlayed, value); }
        public string LastPath { get => lastPath; set => Set(ref lastPath, value); }
    }
}
