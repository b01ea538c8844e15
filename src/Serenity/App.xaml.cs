using System;
using System.IO;
using System.Linq;
using System.Windows;
using Serenity.Functions;
using Serenity.Models;
using Serenity.Views;

namespace Serenity
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region Properties
        public static SettingsFile SettingsFile { get; private set; }
        public static SPSettings SPSettings { get; private set; }
        #endregion

        #region Functions
        /// <summary>
        /// Writes the window's placement and the player's settings to the settings file.
        /// </summary>
        public static void WriteSettings(MainWindow window)
        {
            SettingsFile.WriteSetting("Window", "Height", window.Height);
            SettingsFile.WriteSetting("Window", "Left", window.Left);
            SettingsFile.WriteSetting("Window", "Maximized", window.WindowState == WindowState.Maximized);
            SettingsFile.WriteSetting("Window", "Top", window.Top);
            SettingsFile.WriteSetting("Window", "Width", window.Width);

            SPSettings.Random = Views.MainWindow.PlayerStatus.Random;
            SettingsFile.WriteSetting("SPSettings", "LastFMUser", SPSettings.LastFMUser);
            SettingsFile.WriteSetting("SPSettings", "LastPath", SPSettings.LastPath);
            SettingsFile.WriteSetting("SPSettings", "LastPlayed", SPSettings.LastPlayed);
            SettingsFile.WriteSetting("SPSettings", "Random", SPSettings.Random);
            SettingsFile.Save();
        }
        #endregion

        #region Event Handlers
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // The folder holds playlist.bin, the settings file and the Last.fm session files.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Serenity.Properties.Resources.AppName);
            Directory.CreateDirectory(folder);

            SettingsFile = new SettingsFile(Path.Combine(folder, "settings.ini"));
            SPSettings = new SPSettings
            {
                LastFMUser = SettingsFile.ReadSetting("SPSettings", "LastFMUser", string.Empty),
                LastPath = SettingsFile.ReadSetting("SPSettings", "LastPath", string.Empty),
                LastPlayed = SettingsFile.ReadSetting("SPSettings", "LastPlayed", string.Empty),
                Random = SettingsFile.ReadSetting("SPSettings", "Random", 0)
            };
            LastFM.ApiRoot = SettingsFile.ReadSetting("LastFM", "ApiRoot", LastFM.ApiRoot);
            LastFM.AuthUrl = SettingsFile.ReadSetting("LastFM", "AuthUrl", LastFM.AuthUrl);

            new MainWindow(e.Args.FirstOrDefault()).Show();
        }
        #endregion
    }
}
