/*
 * Settings dialog whose commands act on the shared App.SPSettings object: registering audio file
 * associations in the registry, and signing in to or out of Last.fm. Sign-in fetches a request
 * token, asks the user to confirm, gets a session on a worker thread, and saves it to a file named
 * after the user. It then records that user name and writes the settings. Sign-out deletes that
 * file and clears the name. The CanExecute handlers key off whether a user name is stored, so only
 * one of sign-in and sign-out is enabled at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using Serenity.Models;
using Serenity.Functions;
using Serenity.Properties;

namespace Serenity.Views
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        #region Constructors
        public SettingsWindow()
        {
            // This is the same object App holds, so edits here are what App.WriteSettings
            // persists.
            this.SPSettings = App.SPSettings;
            this.InitializeComponent();
        }
        #endregion

        #region Properties
        public SPSettings SPSettings { get; set; }
        #endregion

        #region Event Handlers
        private void Close_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void SignInLastFM_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = string.IsNullOrEmpty(this.SPSettings.LastFMUser);
        }

        private void SignOutLastFM_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !string.IsNullOrEmpty(this.SPSettings.LastFMUser);
        }

        private void Close_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }

        private void RegisterExtensions_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            const string ProgId = "Serenity";

            Assembly assembly = Assembly.GetExecutingAssembly();

            // The path is quoted so the shell command and icon entries still work when the install
            // folder contains spaces. It is the executable in the install folder, whatever the
            // current working directory.
            string path = $"\"{Path.Combine(AppContext.BaseDirectory, assembly.GetName().Name)}.exe\"";

            string[] extensions = new[] { ".aac", ".flac", ".m4a", ".mp3", ".sp", ".wav", ".wma" };
            foreach (string extension in extensions)
            {
                // The key is opened writable, or created when the extension has no entry yet.
                RegistryKey key = Registry.ClassesRoot.OpenSubKey(extension, true);
                if (key == null)
                {
                    key = Registry.ClassesRoot.CreateSubKey(extension, true);
                }

                // For example, ".flac" gets the description "<AppName> FLAC File".
                key.SetValue(string.Empty, $"{Properties.Resources.AppName} {extension.Substring(1).ToUpper()} File");
                // The open command is the quoted executable path followed by the quoted "%1",
                // which the shell replaces with the file being opened.
                key.CreateSubKey(@"shell\open\command").SetValue(string.Empty, $"{ path } \"%1\"");
                // ",0" selects the first icon resource in the executable.
                key.CreateSubKey("DefaultIcon").SetValue(string.Empty, $"{ path },0");
            }

            string[] trgKeys = new[] { @"Software\Classes\Applications\" + $"{ProgId}.exe" };
            foreach (string trgKey in trgKeys)
            {
                // Passing false means a missing key is ignored instead of throwing.
                Registry.CurrentUser.DeleteSubKeyTree(trgKey, false);
                Registry.LocalMachine.DeleteSubKeyTree(trgKey, false);
            }

            // The sysnative alias reaches the 64-bit system folder from a 32-bit process. Clearing
            // the icon cache lets the new DefaultIcon entries show.
            Process.Start(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), @"sysnative\ie4uinit.exe"), "-ClearIconCache");

            MessageBox.Show(Properties.Resources.AssociationsRegistered, Properties.Resources.AppName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
        #endregion
        private async void SignInLastFM_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The token is obtained before the prompt so it exists when GetSession runs after the
            // user confirms.
            LastFM.GetRequestToken();
            if (MessageBox.Show(this, string.Format(Properties.Resources.SignInMessage, Environment.NewLine), Properties.Resources.AppName, MessageBoxButton.OKCancel, MessageBoxImage.Asterisk, MessageBoxResult.Cancel, MessageBoxOptions.None) == MessageBoxResult.OK)
            {
                // The session request runs off the UI thread. A WebException triggers one retry,
                // and a second failure surfaces at this await.
                await Task.Run(() =>
                {
                    try
                    {
                        LastFM.GetSession();
                    }
                    catch(System.Net.WebException)
                    {
                        LastFM.GetSession();
                    }
                });
                // The file path is <LocalApplicationData>\<AppName>\<user name>, the same path
                // sign-out deletes.
                LastFM.SaveSession(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Properties.Resources.AppName), LastFM.session["name"]));
                this.SPSettings.LastFMUser = LastFM.session["name"];
            }
            else
            {
                this.SPSettings.LastFMUser = string.Empty;
            }

            // Settings are written whether the user confirmed or cancelled.
            App.WriteSettings(this.Owner as MainWindow);
        }

        private void SignOutLastFM_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The path is built from LastFM.session["name"], so it relies on the session from
            // sign-in still being loaded.
            File.Delete(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Properties.Resources.AppName), LastFM.session["name"]));

            this.SPSettings.LastFMUser = string.Empty;

            App.WriteSettings(this.Owner as MainWindow);
        }
    }
}
