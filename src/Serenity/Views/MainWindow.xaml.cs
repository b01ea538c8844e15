/*
 * Runs the main player window. It keeps a playlist of audio files shown in a grid, plays the
 * selected one through one shared MediaPlayer, and mirrors playback to the taskbar progress, a
 * Discord rich presence and, when a user is set, Last.fm scrobbling. Files and folders come from
 * dialogs, drag and drop, the start-up argument or playlist text files. Loaders read durations on
 * a worker thread and post each song back to the UI thread, then save the list to a binary file in
 * local app data, which is read back when the window loads. PlayList is what the grid shows and
 * may be narrowed by the search box, while PreSearchPlayList holds the full list that is saved.
 * The static PlayerStatus flags hold playback state, a one-second timer advances song time and
 * moves on at the end, and the window handles its own dragging with edge snapping through a native
 * message hook.
 */
using Extra.Controls;
using Extra.Utilities;
using Microsoft.Win32;
using Mantin.Controls.Wpf.Notification;
using Serenity.Functions;
using Serenity.Models;
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shell;
using System.Windows.Threading;
using DiscordRPC;
using WpfScreenHelper;

namespace Serenity.Views
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// One MediaPlayer shared by every playback handler; Open, Play, Pause, Stop and Close are
        /// all called on this instance.
        /// </summary>
        internal static MediaPlayer player = new();
        /// <summary>
        /// Shared playback state. The play, pause and stop handlers always set IsPlaying, IsPaused
        /// and IsStopped together so that exactly one is true.
        /// </summary>
        public static PlayerStatus PlayerStatus { get; private set; }

        /// <summary>
        /// Win32 message for a left button press in the non-client area; WndProc watches for it to
        /// start a window drag.
        /// </summary>
        private const int WM_NCLBUTTONDOWN = 0xA1;

        /// <summary>
        /// The list the grid shows. While a search is active it holds only the matching subset of
        /// PreSearchPlayList.
        /// </summary>
        public ObservableCollection<Audio> PlayList { get; }
        /// <summary>
        /// The full, unfiltered playlist. It is what gets saved and what TextBox_Search restores
        /// before filtering again.
        /// </summary>
        private ObservableCollection<Audio> PreSearchPlayList { get; set; }
        /// <summary>
        /// History of filenames in play order, appended by LoadSong; the last entry is the current
        /// song and the one before it is where PlayPreviousSong_Executed goes back to.
        /// </summary>
        private readonly List<string> playedList = new();
        /// <summary>
        /// True while the seek slider is dragged, so Timer_Tick stops writing taskbar progress
        /// until Slider_DragCompleted clears it.
        /// </summary>
        private static bool dragStarted = false;
        /// <summary>
        /// Path of the binary playlist in local app data. WriteDefaultPlaylist writes it and
        /// MainWindow_Loaded reads it.
        /// </summary>
        private static string playlistFile;

        /// <summary>
        /// One-second timer whose ticks advance the song time, refresh the presence and trigger the
        /// next song.
        /// </summary>
        private static DispatcherTimer timer;

        private static DiscordRpcClient discord;
        /// <summary>
        /// UTC moment the current song would have started from zero; seeking shifts it back so the
        /// presence's elapsed time matches the slider.
        /// </summary>
        private static DateTime discordStartTime;
        /// <summary>
        /// Large-image key for the presence: either a fixed asset key or the address of uploaded
        /// album art.
        /// </summary>
        private static string discordPlayingImage;

        /// <summary>
        /// starterSong is an optional path from start-up. It is held by the Loaded handler and
        /// passed to AddAudio once the grid exists.
        /// </summary>
        public MainWindow(string starterSong)
        {
            CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand, OnCloseWindow));
            CommandBindings.Add(new CommandBinding(SystemCommands.MaximizeWindowCommand, OnMaximizeWindow, OnCanResizeWindow));
            CommandBindings.Add(new CommandBinding(SystemCommands.MinimizeWindowCommand, OnMinimizeWindow, OnCanMinimizeWindow));
            CommandBindings.Add(new CommandBinding(SystemCommands.RestoreWindowCommand, OnRestoreWindow, OnCanResizeWindow));
            // The style is looked up before InitializeComponent, so it has to be reachable from
            // application-level resources.
            Style = FindResource("MyMainWindowStyle") as Style;

            PlayList = new ObservableCollection<Audio>();
            PreSearchPlayList = new ObservableCollection<Audio>();
            // The lambda keeps starterSong so that MainWindow_Loaded can add it after window
            // geometry and the saved playlist are restored.
            Loaded += (sender, e) => MainWindow_Loaded(sender, e, starterSong);

            // PlayerStatus must exist before SetAlbumArt runs below, because SetAlbumArt reads
            // PlayerStatus.CurrentSong. Here that is null, so the icon is shown.
            PlayerStatus = new PlayerStatus
            {
                TotalDuration = TimeSpan.Zero,
                Random = App.SPSettings.Random,
                IsPlaying = false,
                IsPaused = false,
                IsStopped = true
            };

            SetAlbumArt();

            // A one-second interval; Timer_Tick adds exactly this interval to CurrentSongTime
            // instead of reading the player position.
            timer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 1) };
            timer.Tick += Timer_Tick;

            RegisterHotKeys();

            // The app data folder holds both playlist.bin and a session file named after the
            // Last.fm user.
            string playlistsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Properties.Resources.AppName);
            playlistFile = Path.Combine(playlistsFolder, "playlist.bin");

            // A stored user name counts only if its session file exists. Otherwise the name is
            // cleared, which turns off scrobbling in PlaySpecificSong.
            if (!string.IsNullOrEmpty(App.SPSettings.LastFMUser) && File.Exists(Path.Combine(playlistsFolder, App.SPSettings.LastFMUser)))
            {
                LastFM.LoadSession(Path.Combine(playlistsFolder, App.SPSettings.LastFMUser));
            }
            else
            {
                App.SPSettings.LastFMUser = string.Empty;
            }

            // Discord RPC Presence
            discord = new DiscordRpcClient("YOUR_DISCORD_APPLICATION_ID");
            discord.Initialize();

            // Named elements such as searchTextBox exist only after this call, so nothing above
            // may touch them.
            InitializeComponent();
        }

        #region Functions
        /// <summary>
        /// Loads every supported audio file under a folder. The path may end in the add-folder
        /// placeholder name plus ".aac", as returned by the add dialog; removing that leaves the
        /// folder. If what remains is an existing file, the method returns and the file loader
        /// handles it. The caller is not held up: the method returns at the await, songs are posted
        /// to the UI thread one at a time, and WriteDefaultPlaylist is queued after the last of
        /// them.
        /// </summary>
        private async void AddDirectoryToPlayList(string directory)
        {
            string dir = directory.Replace(Properties.Resources.AddFolder + ".aac", "");

            if (File.Exists(dir))
            {
                return;
            }

            await Task.Run(() =>
            {
                // Folders that can't be read, such as a drive's System Volume Information, are skipped.
                IEnumerable<string> files = Directory.EnumerateFiles(dir, "*.*", new EnumerationOptions { RecurseSubdirectories = true, MatchType = MatchType.Win32, AttributesToSkip = 0 })
                    .Where(x => x.EndsWith(".aac", StringComparison.InvariantCultureIgnoreCase)
                        || x.EndsWith("flac", StringComparison.InvariantCultureIgnoreCase)
                        || x.EndsWith("m4a", StringComparison.InvariantCultureIgnoreCase)
                        || x.EndsWith("mp3", StringComparison.InvariantCultureIgnoreCase)
                        || x.EndsWith("ogg", StringComparison.InvariantCultureIgnoreCase)
                        || x.EndsWith("wav", StringComparison.InvariantCultureIgnoreCase)
                        || x.EndsWith("wma", StringComparison.InvariantCultureIgnoreCase));

                // TotalDuration is reset here and summed on the worker thread, so the total covers
                // only songs from this load.
                PlayerStatus.TotalDuration = TimeSpan.Zero;
                foreach (string file in files)
                {
                    Audio audio = new()
                    {
                        Filename = file,
                        HasPlayed = false,
                        IsValid = true
                    };

                    try
                    {
                        // TagLib reads the duration. Files it rejects as corrupt or unsupported
                        // are skipped silently and never reach the list.
                        audio.Duration = TagLib.File.Create(audio.Filename).Properties.Duration;
                        PlayerStatus.TotalDuration += audio.Duration;
                        // PlayList is bound to the grid, so it is changed only through the UI
                        // dispatcher. Each song is queued as its duration is read.
                        Application.Current.Dispatcher.BeginInvoke(new Action(() => PlayList.Add(audio)));
                    }
                    catch (Exception exception) when (exception is TagLib.CorruptFileException || exception is TagLib.UnsupportedFormatException || exception is NullReferenceException) { }
                }
                // Queued after every PlayList.Add above, so the saved file includes all songs from
                // this load.
                Application.Current.Dispatcher.BeginInvoke(new Action(() => WriteDefaultPlaylist()));
            });
        }

        /// <summary>
        /// Adds the given paths that have a supported extension. It uses the same worker-thread
        /// pattern and dispatcher queueing as AddDirectoryToPlayList. Because the extension is
        /// matched only as a suffix, a path such as "x.mp3" passes and is then checked by TagLib.
        /// </summary>
        private async void AddFilesToPlayList(string[] fileNames)
        {
            // Nothing is done unless some entry is an existing file, such as when a folder alone
            // is given. Entries that fail are caught per file below.
            if (!fileNames.Any(File.Exists))
            {
                return;
            }

            await Task.Run(() =>
            {
                PlayerStatus.TotalDuration = TimeSpan.Zero;
                foreach (string f in fileNames)
                {
                    if (f.EndsWith("aac", StringComparison.InvariantCultureIgnoreCase)
                        || f.EndsWith("flac", StringComparison.InvariantCultureIgnoreCase)
                        || f.EndsWith("m4a", StringComparison.InvariantCultureIgnoreCase)
                        || f.EndsWith("mp3", StringComparison.InvariantCultureIgnoreCase)
                        || f.EndsWith("ogg", StringComparison.InvariantCultureIgnoreCase)
                        || f.EndsWith("wav", StringComparison.InvariantCultureIgnoreCase)
                        || f.EndsWith("wma", StringComparison.InvariantCultureIgnoreCase))
                    {
                        Audio audio = new()
                        {
                            Filename = f,
                            HasPlayed = false,
                            IsValid = true
                        };

                        try
                        {
                            audio.Duration = TagLib.File.Create(audio.Filename).Properties.Duration;
                            PlayerStatus.TotalDuration += audio.Duration;
                            Application.Current.Dispatcher.BeginInvoke(new Action(() => PlayList.Add(audio)));
                        }
                        catch (Exception exception) when (exception is TagLib.CorruptFileException || exception is TagLib.UnsupportedFormatException || exception is NullReferenceException || exception is FileNotFoundException) { }
                    }
                }
                Application.Current.Dispatcher.BeginInvoke(new Action(() => WriteDefaultPlaylist()));
            });
        }

        /// <summary>
        /// Opens a song in the shared player and records it as played. It returns false only when
        /// the drive is missing; in that case it has already stopped playback (one-song list) or
        /// moved on to the next song. Missing data only marks the song invalid and still returns
        /// true.
        /// </summary>
        private bool LoadSong(Audio audio)
        {
            try
            {
                player.Open(new Uri(audio.Filename));
            }
            catch (DriveNotFoundException)
            {
                new ToastPopUp(Properties.Resources.AppName, string.Format(Properties.Resources.CorruptAudioNoPlay, Path.GetFileNameWithoutExtension(audio.Filename)), NotificationType.Error) { Background = Brushes.WhiteSmoke }.Show();
                if (PlayList.Count == 1)
                {
                    StopSong_Executed(null, null);
                }
                else
                {
                    PlayNextSong_Executed(null, null);
                }

                return false;
            }
            catch (InvalidDataException)
            {
                new ToastPopUp(Properties.Resources.AppName, string.Format(Properties.Resources.CorruptAudioMissingData, Path.GetFileNameWithoutExtension(audio.Filename)), NotificationType.Error) { Background = Brushes.WhiteSmoke }.Show();
                audio.IsValid = false;
            }
            

            // LastPlayed lets MainWindow_Loaded select this song again at next start-up.
            App.SPSettings.LastPlayed = audio.Filename;
            playedList.Add(audio.Filename);
            // In mode 2 (random without repeats) the song is marked so that PlayNextSong_Executed
            // will not draw it again until every song has played.
            if (PlayerStatus.Random == 2)
            {
                audio.HasPlayed = true;
            }

            return true;
        }

        /// <summary>
        /// Fills the current song's metadata from tags and falls back on the filename split at '-'.
        /// For "Artist - Song.mp3" the parts are "Artist " and " Song": the artists become "Artist
        /// " (untrimmed) and the track becomes "Song". With "A - B - C" there are three parts, so
        /// the track name falls back to "A".
        /// </summary>
        private void LoadTagData(TagLib.File file)
        {
            string[] fileInfo = Path.GetFileNameWithoutExtension(file.Name).Split(new char[] { '-' });

            if (file.Tag.AlbumArtists.Length > 0)
            {
                PlayerStatus.CurrentSong.AlbumArtist = file.Tag.AlbumArtists[0];
            }
            else
            {
                PlayerStatus.CurrentSong.AlbumArtist = fileInfo[0];
            }
            PlayerStatus.CurrentSong.AlbumName = file.Tag.Album;
            if (file.Tag.Performers.Length > 0)
            {
                PlayerStatus.CurrentSong.TrackArtist = file.Tag.Performers[0];
            }
            else
            {
                PlayerStatus.CurrentSong.TrackArtist = fileInfo[0];
            }
            if (!string.IsNullOrEmpty(file.Tag.Title))
            {
                PlayerStatus.CurrentSong.TrackName = file.Tag.Title;
            }
            else if (fileInfo.Length == 2)
            {
                PlayerStatus.CurrentSong.TrackName = fileInfo[1].Trim();
            }
            else
            {
                PlayerStatus.CurrentSong.TrackName = fileInfo[0].Trim();
            }
            PlayerStatus.CurrentSong.TrackNumber = file.Tag.Track;
        }

        /// <summary>
        /// Media-key dispatch. Play/Pause starts or resumes when nothing plays or when paused or
        /// stopped, and pauses when playing. The other keys map straight to next, previous and
        /// stop.
        /// </summary>
        private void OnHotkeyHandler(HotKey hotKey)
        {
            if (hotKey.Key == Key.MediaPlayPause && (player == null || PlayerStatus.IsPaused || PlayerStatus.IsStopped))
            {
                PlaySong_Executed(null, null);
            }
            else if (hotKey.Key == Key.MediaPlayPause && PlayerStatus.IsPlaying)
            {
                PauseSong_Executed(null, null);
            }
            else if (hotKey.Key == Key.MediaNextTrack)
            {
                PlayNextSong_Executed(null, null);
            }
            else if (hotKey.Key == Key.MediaPreviousTrack)
            {
                PlayPreviousSong_Executed(null, null);
            }
            else if (hotKey.Key == Key.MediaStop)
            {
                StopSong_Executed(null, null);
            }
        }

        /// <summary>
        /// Pauses without closing the media, so PlaySong_Executed can resume at the same position;
        /// the timer is turned off so song time stops advancing.
        /// </summary>
        private void PauseSong_Executed(object sender, EventArgs e)
        {
            player.Pause();
            TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Paused;
            timer.IsEnabled = false;
            PlayerStatus.IsPlaying = false;
            PlayerStatus.IsPaused = true;
            PlayerStatus.IsStopped = false;
        }

        /// <summary>
        /// Picks the next grid row by PlayerStatus.Random (0 in order, 1 random with repeats,
        /// anything else random without repeats) and then restarts playback on it.
        /// </summary>
        private void PlayNextSong_Executed(object sender, EventArgs e)
        {
            // A media key still reaches here when the list is empty; there is nothing to pick.
            if (PlayList.Count == 0)
            {
                return;
            }

            Thread.Sleep(100);
            // Selection goes through the grid, and PlaySong then plays whatever row is selected.
            DataGrid grid = this.FindChild<DataGrid>();

            // Play in order
            if (PlayerStatus.Random == 0)
            {
                // In order, wrapping to the first row after the last; a selection of -1 (nothing
                // selected) also moves to row 0.
                if (grid.SelectedIndex < PlayList.Count - 1)
                {
                    grid.SelectedItem = grid.Items[grid.SelectedIndex + 1];
                }
                else
                {
                    grid.SelectedItem = grid.Items[0];
                }
            }
            // Play random with duplicates
            else if (PlayerStatus.Random == 1)
            {
                using RNGCryptoServiceProvider provider = new();
                // Counts how many bytes are needed to cover PlayList.Count. For 300 songs: 300
                // becomes 1, then 0, so 2 bytes are drawn.
                int len = PlayList.Count;
                int bits = 0;
                while (len != 0)
                {
                    len >>= 8;
                    bits++;
                }

                byte[] buffer = new byte[bits];
                int result;
                byte[] integerBytes = new byte[4];
                do
                {
                    // The random bytes fill the low bytes of a 4-byte integer. With 2 bytes the
                    // value runs from 0 to 65535 and is drawn again until it is below Count, which
                    // keeps every index equally likely.
                    provider.GetBytes(buffer);
                    Buffer.BlockCopy(buffer, 0, integerBytes, 0, buffer.Length);
                    result = BitConverter.ToInt32(integerBytes, 0);
                } while (result >= PlayList.Count);

                grid.SelectedItem = PlayList[result];
            }
            // Play random without duplicates
            else
            {
                using RNGCryptoServiceProvider provider = new();

                // Once every song has played, all marks are cleared so a new round can begin. This
                // also keeps the loop below from running forever.
                if (PlayList.All(x => x.HasPlayed))
                {
                    foreach (Audio audio in PlayList)
                    {
                        audio.HasPlayed = false;
                    }
                }

                int len = PlayList.Count;
                int bits = 0;
                while (len != 0)
                {
                    len >>= 8;
                    bits++;
                }

                byte[] buffer = new byte[bits];
                int result;
                byte[] integerBytes = new byte[4];
                do
                {
                    provider.GetBytes(buffer);
                    Buffer.BlockCopy(buffer, 0, integerBytes, 0, buffer.Length);
                    result = BitConverter.ToInt32(integerBytes, 0);
                } while (result >= PlayList.Count || PlayList[result].HasPlayed);

                grid.SelectedItem = PlayList[result];
            }

            // PlaySong stops the current song first, so the newly selected row starts from the
            // beginning.
            PlaySong();
        }

        /// <summary>
        /// Goes back through playedList, not through grid order.
        /// </summary>
        private void PlayPreviousSong_Executed(object sender, EventArgs e)
        {
            // A paused song is stopped first; otherwise PlaySong_Executed would only resume it
            // instead of switching.
            if (PlayerStatus.IsPaused)
            {
                StopSong_Executed(null, null);
            }
            DataGrid grid = this.FindChild<DataGrid>();

            // Finds the row for the second-to-last history entry. With one entry or none the loop
            // does not run, and the current selection is simply played again.
            for (int i = 0; playedList.Count > 1 && i < grid.Items.Count; i++)
            {
                if ((grid.Items[i] as Audio).Filename == playedList[playedList.Count - 2])
                {
                    grid.SelectedItem = grid.Items[i];
                    if (playedList.Count > 2)
                    {
                        // Both the current and the previous entries are dropped, because LoadSong
                        // adds the previous one back when it plays. [a,b,c] becomes [a], then
                        // playing b gives [a,b]; with [a,b], only b is removed, and playing a
                        // gives [a,a].
                        playedList.RemoveRange((playedList.Count - 2), 2);
                    }
                    else
                    {
                        playedList.RemoveAt(playedList.Count - 1);
                    }
                    break;
                }
            }
            PlaySong_Executed(null, null);
        }

        /// <summary>
        /// Restarts playback on the selected row: stopping first makes PlaySong_Executed take the
        /// "play selected" branch rather than resume or recurse.
        /// </summary>
        private void PlaySong()
        {
            if (player != null && (PlayerStatus.IsPlaying || PlayerStatus.IsPaused))
            {
                StopSong_Executed(null, null);
            }

            PlaySong_Executed(null, null);
        }

        /// <summary>
        /// Chooses by state: if playing, it restarts through PlaySong; if paused, it resumes; with
        /// a selection, it plays that row; with no selection, it picks one through
        /// PlayNextSong_Executed.
        /// </summary>
        private void PlaySong_Executed(object sender, EventArgs e)
        {
            DataGrid grid = this.FindChild<DataGrid>();

            // PlaySong stops the player before calling back here, so this branch is not reached a
            // second time.
            if (player != null && PlayerStatus.IsPlaying)
            {
                PlaySong();
                return;
            }

            if (player != null && PlayerStatus.IsPaused)
            {
                TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Normal;
                timer.IsEnabled = true;
                player.Play();
                PlayerStatus.IsPlaying = true;
                PlayerStatus.IsPaused = false;
                PlayerStatus.IsStopped = false;
            }
            else if (grid.SelectedItem != null)
            {
                grid.ScrollIntoView(grid.SelectedItem);
                Audio audio = grid.SelectedItem as Audio;
                PlaySpecificSong(audio);
            }
            else if (grid.SelectedItem == null)
            {
                PlayNextSong_Executed(null, null);
            }
        }

        /// <summary>
        /// Loads and starts one song, then updates the shared state, window title, album art,
        /// scrobble and presence image.
        /// </summary>
        private void PlaySpecificSong(Audio audio)
        {
            if (!LoadSong(audio))
            {
                audio.IsValid = false;
                return;
            }

            timer.Start();
            player.Play();
            // CurrentSong must be set before SetAlbumArt below, which reads its tags for both
            // metadata and artwork.
            PlayerStatus.CurrentSong = audio;
            TaskbarItemInfo.ProgressValue = 0;
            TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Normal;
            timer.IsEnabled = true;
            PlayerStatus.IsPlaying = true;
            PlayerStatus.IsPaused = false;
            PlayerStatus.IsStopped = false;

            discordStartTime = DateTime.UtcNow;

            string filename = Path.GetFileNameWithoutExtension(audio.Filename);
            // Timer_Tick later splits this title at the line break to recover the filename for the
            // presence text.
            Title = filename + Environment.NewLine + " - " + Properties.Resources.AppName;
            SetAlbumArt();

            // Only songs longer than 30 seconds are passed to LastFM.Scrobble, and only when a
            // Last.fm user is set.
            if (!string.IsNullOrEmpty(App.SPSettings.LastFMUser) && audio.Duration.TotalSeconds > 30)
            {
                LastFM.Scrobble(PlayerStatus.CurrentSong);
            }
            
            // Fallback to default image
            if (!((PlayerStatus.Image as BitmapImage).StreamSource is MemoryStream imageStream))
            {
                discordPlayingImage = "serenity";
                return;
            }

            MemoryStream saveStream = new(imageStream.ToArray());
            // The SHA-1 of the image bytes, as 40 uppercase hex characters, names the upload, so
            // identical artwork always maps to the same name and address.
            string hashImage = string.Concat(new SHA1Managed().ComputeHash(saveStream.ToArray()).Select(b => b.ToString("X2")));
            string url = "https://album-art-bucket.example/" + hashImage + ".png";

            // The bytes, the hash-based file name and the bucket name are passed to AwsS3.upload,
            // and the matching address becomes the presence image.
            AwsS3.upload(saveStream, hashImage + ".png", "album-art-bucket");

            discordPlayingImage = url;
        }

        /// <summary>
        /// Replaces the playlist with the paths listed one per line in a chosen playlist file, the
        /// format that SavePlaylist_Executed writes.
        /// </summary>
        private void LoadPlaylist_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            OpenFileDialog dialog = new()
            {
                CheckFileExists = true,
                Filter = Properties.Resources.SupportedPlaylistFormats,
                InitialDirectory = App.SPSettings.LastPath,
                Multiselect = false
            };

            if (dialog.ShowDialog().Value)
            {
                // The search is cleared first so PlayList is no longer a filtered view when it is
                // replaced.
                if(!string.IsNullOrWhiteSpace(searchTextBox.Text))
                {
                    searchTextBox.Text = string.Empty;
                }

                PlayList.Clear();
                
                // Songs from the file arrive later through the dispatcher. The copy and the save
                // below see the list as it is now, and the loader saves again once every song has
                // been added.
                this.AddFilesToPlayList(File.ReadAllLines(dialog.FileName));

                PreSearchPlayList = PlayList.Copy();

                App.SPSettings.LastPath = Path.GetDirectoryName(dialog.FileName);
                App.WriteSettings(this);

                WriteDefaultPlaylist();
            }
        }

        /// <summary>
        /// Sets PlayerStatus.Image to the first embedded picture of the current song, or to the app
        /// icon when there is no song, no picture, or picture data that WPF cannot decode.
        /// </summary>
        private void SetAlbumArt()
        {
            TagLib.File file = null;
            if (PlayerStatus.CurrentSong != null)
            {
                // Tag metadata is reloaded here too, so every call that changes the art also
                // refreshes artist and title.
                file = TagLib.File.Create(PlayerStatus.CurrentSong.Filename);
                LoadTagData(file);
            }

            BitmapImage image = new();
            image.BeginInit();
            if (file != null && file.Tag.Pictures.Length > 0)
            {
                byte[] songImage = file.Tag.Pictures[0].Data.Data;
                image.StreamSource = new MemoryStream(songImage);
            }
            else
            {
                image.UriSource = new Uri(@"pack://application:,,,/Resources/Icon.ico");
            }

            try
            {
                // Decoding happens in EndInit, so bad picture bytes fail here; the image is then
                // rebuilt from the icon.
                image.EndInit();
            }
            catch (Exception exception) when (exception is FileFormatException || exception is NotSupportedException)
            {
                image = new BitmapImage();
                image.BeginInit();
                image.UriSource = new Uri(@"pack://application:,,,/Resources/Icon.ico");
                image.EndInit();
            }

            PlayerStatus.Image = image;
        }

        /// <summary>
        /// Stops and closes the media and returns every piece of shared state to "stopped": the
        /// time is zeroed, the current song cleared, the title reset, taskbar progress hidden and
        /// the presence cleared.
        /// </summary>
        private void StopSong_Executed(object sender, EventArgs e)
        {
            player.Stop();
            player.Close();
            timer.IsEnabled = false;
            PlayerStatus.CurrentSongTime = TimeSpan.Zero;
            PlayerStatus.IsPlaying = false;
            PlayerStatus.IsPaused = false;
            PlayerStatus.IsStopped = true;
            PlayerStatus.CurrentSong = null;
            Title = Properties.Resources.AppName;
            TaskbarItemInfo.ProgressState = TaskbarItemProgressState.None;
            timer.Stop();
            discord.ClearPresence();
        }

        /// <summary>
        /// Empties both lists, the saved file (WriteDefaultPlaylist deletes it when the list is
        /// empty) and the play history.
        /// </summary>
        private void SubtractAllAudio_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (player != null && (PlayerStatus.IsPlaying || PlayerStatus.IsPaused))
            {
                StopSong_Executed(null, null);
            }

            PlayList.Clear();
            PreSearchPlayList.Clear();
            WriteDefaultPlaylist();
            playedList.Clear();
            App.SPSettings.LastPlayed = string.Empty;
        }

        /// <summary>
        /// Removes the selected rows from the grid, the full list and the play history, and stops
        /// playback if the playing song is removed.
        /// </summary>
        private void SubtractAudio_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DataGrid grid = this.FindChild<DataGrid>();

            if (grid.SelectedItems == null)
            {
                return;
            }

            // Each pass removes the row at the grid's SelectedIndex when that pass starts; the
            // pass count equals the number of selected rows.
            for (int i = grid.SelectedItems.Count - 1; i >= 0; i--)
            {
                if (PlayerStatus.IsPlaying && PlayerStatus.CurrentSong != null && PlayerStatus.CurrentSong.Filename == (grid.Items[grid.SelectedIndex] as Audio).Filename)
                {
                    StopSong_Executed(null, null);
                }

                playedList.Remove((grid.Items[grid.SelectedIndex] as Audio).Filename);
                PreSearchPlayList.Remove(grid.Items[grid.SelectedIndex] as Audio);
                PlayList.RemoveAt(grid.SelectedIndex);
            }

            // The list is rebuilt and saved only when no search is active; during a search,
            // removals have already been applied to PreSearchPlayList above.
            if (string.IsNullOrWhiteSpace(searchTextBox.Text))
            {
                PreSearchPlayList = PlayList.Copy();
                WriteDefaultPlaylist();
                App.SPSettings.LastPlayed = string.Empty;
            }
        }

        /// <summary>
        /// Brings PreSearchPlayList in line with PlayList and writes it to playlistFile. The file
        /// holds an Int32 count, then for each song, sorted by filename, its duration in
        /// milliseconds as a double, its filename as a length-prefixed string and its HasPlayed
        /// flag. MainWindow_Loaded reads the same fields in the same order.
        /// </summary>
        private void WriteDefaultPlaylist()
        {
            if (string.IsNullOrWhiteSpace(searchTextBox.Text))
            {
                PreSearchPlayList = PlayList.Copy();
            }
            else
            {
                // Keep track of the searched songs and the playlist
                PreSearchPlayList = new ObservableCollection<Audio>(PreSearchPlayList.Union(PlayList));
            }

            if (PlayList.Count == PreSearchPlayList.Count)
            {
                PreSearchPlayList = PlayList.Copy();
            }
            else
            {
                // The lists differ in size, so PlayList is a subset; each valid visible song
                // replaces its match in the full list, found by Audio equality.
                IEnumerable<Audio> foundAudios = PlayList.Where(audio => audio.IsValid);
                
                foreach (Audio audio in foundAudios)
                {
                    int index = PreSearchPlayList.IndexOf(audio);
                    PreSearchPlayList[index] = audio;
                }
            }

            // An empty list deletes the file instead of writing a zero count, so the next start-up
            // loads nothing.
            if (PreSearchPlayList.Count == 0 && File.Exists(playlistFile))
            {
                File.Delete(playlistFile);
                return;
            }

            using FileStream fstream = File.Open(playlistFile, FileMode.Create, FileAccess.Write);
            using BinaryWriter writer = new(fstream);
            Audio[] arr = PreSearchPlayList.OrderBy(x => x.Filename).ToArray();
            writer.Write(arr.Length);

            for (int i = 0; i < arr.Length; i++)
            {
                writer.Write(arr[i].Duration.TotalMilliseconds);
                writer.Write(arr[i].Filename);
                writer.Write(arr[i].HasPlayed);
            }
        }
        #endregion

        #region Custom MainWindow functions
        /// <summary>
        /// The argument may be a folder placeholder, a single audio file or a playlist text file.
        /// The folder and file loaders are tried, and each ignores input it cannot handle; only an
        /// existing .sp file is read as a playlist.
        /// </summary>
        internal void AddAudio(string toInsert)
        {
            // Playback is stopped and the list cleared, so the new input replaces the playlist
            // rather than adding to it.
            if (player != null && (PlayerStatus.IsPlaying || PlayerStatus.IsPaused))
            {
                StopSong_Executed(null, null);
            }

            PlayList.Clear();
            
            // Both loaders return at once and add songs later through the dispatcher.
            this.AddDirectoryToPlayList(toInsert);
            this.AddFilesToPlayList(new string[] { toInsert });
            if (File.Exists(toInsert) && Path.GetExtension(toInsert).Equals(".sp", StringComparison.InvariantCultureIgnoreCase))
            {
                // A .sp file passes the file loader's extension check without being added, and
                // here each of its lines is loaded as an audio path.
                AddFilesToPlayList(File.ReadAllLines(toInsert));
            }

            PreSearchPlayList = string.IsNullOrWhiteSpace(searchTextBox.Text)
                ? PlayList.Copy()
                : new ObservableCollection<Audio>(PreSearchPlayList.Union(PlayList));

            // LastPath becomes the file's folder, or the folder with the placeholder and ".aac"
            // removed, so the next dialog opens there.
            App.SPSettings.LastPath = File.Exists(toInsert)
                ? Path.GetDirectoryName(toInsert)?.Replace(".aac", "")
                : toInsert.Replace(Properties.Resources.AddFolder, "").Replace(".aac", "");
            App.WriteSettings(this);

            WriteDefaultPlaylist();

            // Because songs are added asynchronously, the list is usually still empty here. In
            // that case AutoplaySong starts playback when the first song arrives.
            if (PlayList.Count > 0)
            {
                this.FindChild<DataGrid>().SelectedItem = PlayList[0];
                Activate();
                PlaySong_Executed(null, null);
            }
            else
            {
                PlayList.CollectionChanged += AutoplaySong;
            }
        }

        /// <summary>
        /// One-shot handler: it plays on the first change to PlayList and then unsubscribes, so
        /// later additions do not restart playback.
        /// </summary>
        private void AutoplaySong(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            PlaySong_Executed(null, null);
            PlayList.CollectionChanged -= AutoplaySong;
        }

        /// <summary>
        /// Restores window geometry, reads the saved binary playlist, selects the last played song
        /// and then handles any start-up argument.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e, string starterSong)
        {
            #region Events
            // Each setting falls back to the window's current value when it is missing from the
            // settings file.
            Height = App.SettingsFile.ReadSetting("Window", "Height", Height);
            Left = App.SettingsFile.ReadSetting("Window", "Left", Left);
            WindowState = App.SettingsFile.ReadSetting("Window", "Maximized", false) ? WindowState.Maximized : WindowState.Normal;
            Top = App.SettingsFile.ReadSetting("Window", "Top", Top);
            Width = App.SettingsFile.ReadSetting("Window", "Width", Width);
            #endregion

            // The hook needs a window handle, which exists only once the window has loaded.
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(WndProc);

            if (File.Exists(playlistFile))
            {
                using FileStream fs = File.OpenRead(playlistFile);
                using BinaryReader reader = new(fs);
                // The fields are read in the order WriteDefaultPlaylist writes them: count first,
                // then duration, filename and flag for each song.
                int arrLen = reader.ReadInt32();
                PlayerStatus.TotalDuration = TimeSpan.Zero;
                for (int i = 0; i < arrLen; i++)
                {
                    Audio audio = new()
                    {
                        Duration = TimeSpan.FromMilliseconds(reader.ReadDouble()),
                        Filename = reader.ReadString(),
                        HasPlayed = reader.ReadBoolean(),
                        IsValid = true
                    };
                    PlayerStatus.TotalDuration += audio.Duration;

                    // Entries whose files no longer exist are left out of the list.
                    if (File.Exists(audio.Filename))
                    {
                        this.PlayList.Add(audio);

                        // The grid is looked up only when the LastPlayed song is found. The
                        // selection is what a later play command starts from.
                        if (audio.Filename == App.SPSettings.LastPlayed)
                        {
                            DataGrid grid = this.FindChild<DataGrid>();
                            grid.SelectedItem = audio;
                            grid.ScrollIntoView(audio);
                        }
                    }
                }
                PreSearchPlayList = PlayList.Copy();
            }

            // Used to autostart playlist
            if (!string.IsNullOrEmpty(starterSong))
            {
                this.AddAudio(starterSong);
            }
        }
        #endregion

        #region ListView events
        /// <summary>
        /// Each dropped item goes through the folder loader, which returns at once for existing
        /// files; then the whole set goes through the file loader, which ignores folders and
        /// unsupported files. LastPath is taken from the first item only.
        /// </summary>
        private void PlayList_Drop(object sender, DragEventArgs e)
        {
            string[] items = e.Data.GetData(DataFormats.FileDrop) as string[];

            foreach (string item in items)
            {
                this.AddDirectoryToPlayList(item);
            }

            this.AddFilesToPlayList(items);

            // This follows the rule WriteDefaultPlaylist uses: a plain copy without a search, and
            // a union with the full list during one.
            if (string.IsNullOrWhiteSpace(searchTextBox.Text))
            {
                PreSearchPlayList = PlayList.Copy();
            }
            else
            {
                PreSearchPlayList = new ObservableCollection<Audio>(PreSearchPlayList.Union(PlayList));
            }

            if (File.Exists(items[0]))
            {
                App.SPSettings.LastPath = Path.GetDirectoryName(items[0]).Replace(".aac", "");
            }
            else
            {
                App.SPSettings.LastPath = items[0].Replace(Properties.Resources.AddFolder, "").Replace(".aac", "");
            }

            App.WriteSettings(this);

            WriteDefaultPlaylist();
        }

        /// <summary>
        /// The Delete key runs the same removal as the remove command.
        /// </summary>
        private void PlayList_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                SubtractAudio_Executed(null, null);
            }
        }

        /// <summary>
        /// A double-click always restarts on the clicked row, even if a song is already playing;
        /// the event is marked handled.
        /// </summary>
        private void PlayList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            PlaySong();
            e.Handled = true;
        }
        #endregion

        #region UI events
        /// <summary>
        /// Shows the executing assembly's version with credits in a message box.
        /// </summary>
        private void About_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            MessageBox.Show("Serenity v" + asm.GetName().Version + Environment.NewLine + "by Fenvenia" +
                Environment.NewLine + Environment.NewLine + "The Serenity audio player is a tribute to quietjournal, with love." +
                Environment.NewLine + Environment.NewLine + Environment.NewLine + "Icons by Google Inc., under the Creative Commons Attribution-ShareAlike 3.0 Unported License: http://creativecommons.org/licenses/by-sa/3.0",
                Properties.Resources.AppName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// The dialog accepts a path that does not exist, so confirming the placeholder file name
        /// picks a folder; picked files go through the file loader instead. Unlike AddAudio, this
        /// adds to the current playlist without clearing it.
        /// </summary>
        private void AddAudio_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            OpenFileDialog dialog = new()
            {
                CheckFileExists = false,
                FileName = Properties.Resources.AddFolder,
                Filter = Properties.Resources.SupportedAudioFormats,
                InitialDirectory = App.SPSettings.LastPath,
                Multiselect = true
            };

            if (dialog.ShowDialog().Value)
            {
                this.AddDirectoryToPlayList(dialog.FileName);
                this.AddFilesToPlayList(dialog.FileNames);

                if (File.Exists(dialog.FileName))
                {
                    App.SPSettings.LastPath = Path.GetDirectoryName(dialog.FileName).Replace(".aac", "");
                }
                else
                {
                    App.SPSettings.LastPath = dialog.FileName.Replace(Properties.Resources.AddFolder, "").Replace(".aac", "");
                }

                App.WriteSettings(this);
            }
        }

        private void CheckUpdates_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            // Starts Updater.exe with the assembly name, its version and the running executable's
            // path, each in quotes. The command is enabled only when CheckUpdates_CanExecute finds
            // Updater.exe.
            Process.Start("Updater.exe", string.Format("\"{0}\" \"{1}\" \"{2}\"", asm.GetName().Name, asm.GetName().Version, Process.GetCurrentProcess().MainModule.FileName));
        }

        /// <summary>
        /// Saves the full list, not the search-filtered view, as one path per line, which
        /// LoadPlaylist_Executed and AddAudio read back.
        /// </summary>
        private void SavePlaylist_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SaveFileDialog dialog = new()
            {
                AddExtension = true,
                CheckFileExists = false,
                CheckPathExists = true,
                CreatePrompt = false,
                DefaultExt = ".sp",
                Filter = Properties.Resources.SupportedPlaylistFormats,
                InitialDirectory = App.SPSettings.LastPath,
                OverwritePrompt = true,
            };

            if (dialog.ShowDialog().Value)
            {
                // Clear content
                File.WriteAllText(dialog.FileName, string.Empty, Encoding.UTF8);

                // The file is emptied above because each path is appended separately.
                foreach (Audio audio in PreSearchPlayList)
                {
                    File.AppendAllText(dialog.FileName, audio.Filename + Environment.NewLine);
                }
            }
        }

        /// <summary>
        /// Opens settings as a modal window centred on this one, with no taskbar button of its own.
        /// </summary>
        private void Settings_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            new SettingsWindow
            {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ShowInTaskbar = false
            }.ShowDialog();
        }
        #endregion

        #region Windows utilities
        /// <summary>
        /// Sequential layout matches the native POINT of two 32-bit integers that GetCursorPos
        /// fills in.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;

            /// <summary>
            /// Lets GetCursorPosition return the native point as a WPF Point.
            /// </summary>
            public static implicit operator Point(POINT point)
            {
                return new Point(point.X, point.Y);
            }
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetCursorPos(out POINT lpPoint);
        #endregion

        #region MainWindow overrides
        /// <summary>
        /// Sends non-client left presses to OnMouseLeftButtonDown so the drag can start from the
        /// title area. It returns zero and leaves handled false, so Windows still handles the
        /// message as usual.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_NCLBUTTONDOWN)
            {
                OnMouseLeftButtonDown(this, null);
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Minimize is allowed for every resize mode except NoResize.
        /// </summary>
        private void OnCanMinimizeWindow(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ResizeMode != ResizeMode.NoResize;
        }

        /// <summary>
        /// Maximize and restore require a resizable mode.
        /// </summary>
        private void OnCanResizeWindow(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ResizeMode == ResizeMode.CanResize || ResizeMode == ResizeMode.CanResizeWithGrip;
        }

        private void OnCloseWindow(object target, ExecutedRoutedEventArgs e) => SystemCommands.CloseWindow(this);
        private void OnMaximizeWindow(object target, ExecutedRoutedEventArgs e) => SystemCommands.MaximizeWindow(this);
        private void OnMinimizeWindow(object target, ExecutedRoutedEventArgs e) => SystemCommands.MinimizeWindow(this);
        private void OnRestoreWindow(object target, ExecutedRoutedEventArgs e) => SystemCommands.RestoreWindow(this);
        #endregion

        #region CustomMainWindow overrides
        /// <summary>
        /// Cursor position minus the window's top-left, taken at mouse down; OnMouseMove subtracts
        /// it so the window keeps the same grip point while dragged.
        /// </summary>
        private Vector offset;
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point cursor = GetCursorPosition();
            Point origin = new(Left, Top);
            offset = cursor - origin;

            // Presses within 5 units of any edge are not captured: offset.Y below 5 is the top
            // edge and Height - offset.Y below 5 is the bottom, and the same holds for the width.
            // The edges stay free for resizing.
            if (Height - offset.Y < 5 || Height - offset.Y > Height - 5 || Width - offset.X < 5 || Width - offset.X > Width - 5)
            {
                return;
            }

            Mouse.Capture(this, CaptureMode.Element);
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Mouse.Capture(null);
        }

        /// <summary>
        /// Moves the window while the mouse is captured and the button held, snapping to
        /// working-area edges within 25 units.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (Mouse.Captured == this && Mouse.LeftButton == MouseButtonState.Pressed)
            {
                Point screenPosition = this.PointToScreen(Mouse.GetPosition(this));

                double newLeft = screenPosition.X - offset.X;
                double newTop = screenPosition.Y - offset.Y;
                int snapRange = 25;

                // Snap the window to screen edge
                Screen currentScreen = Screen.PrimaryScreen;
                // The screen is the first one whose working area contains the new left edge
                // horizontally; otherwise it is the primary screen.
                foreach (Screen s in Screen.AllScreens)
                {
                    if (newLeft > s.WorkingArea.Left && newLeft < s.WorkingArea.Right)
                    {
                        currentScreen = s;
                        break;
                    }
                }

                // Left of screen
                if (Math.Abs(currentScreen.WorkingArea.Left - newLeft) < snapRange)
                {
                    newLeft = currentScreen.WorkingArea.Left;
                }
                // Right of screen
                else if (Math.Abs(newLeft + this.ActualWidth - currentScreen.WorkingArea.Left - currentScreen.WorkingArea.Width) < snapRange)
                {
                    newLeft = currentScreen.WorkingArea.Left + currentScreen.WorkingArea.Width - this.ActualWidth;
                }

                // Top of screen
                if (Math.Abs(currentScreen.WorkingArea.Top - newTop) < snapRange)
                {
                    newTop = currentScreen.WorkingArea.Top;
                }
                // Bottom of screen
                else if (Math.Abs(newTop + this.ActualHeight - currentScreen.WorkingArea.Top - currentScreen.WorkingArea.Height) < snapRange)
                {
                    newTop = currentScreen.WorkingArea.Top + currentScreen.WorkingArea.Height - this.ActualHeight;
                }

                Left = newLeft;
                Top = newTop;
            }
        }
        #endregion

        #region Custom Register Event Handlers
        /// <summary>
        /// Registers the four media keys system-wide, each routed to OnHotkeyHandler.
        /// </summary>
        private void RegisterHotKeys()
        {
            new HotKey(Key.MediaPreviousTrack, KeyModifier.None, OnHotkeyHandler, true);
            new HotKey(Key.MediaPlayPause, KeyModifier.None, OnHotkeyHandler, true);
            new HotKey(Key.MediaNextTrack, KeyModifier.None, OnHotkeyHandler, true);
            new HotKey(Key.MediaStop, KeyModifier.None, OnHotkeyHandler, true);
        }
        #endregion

        #region Extra.Controls events
        /// <summary>
        /// Seeks the player to the slider value in seconds and moves song time and the presence
        /// start time to match, so elapsed time stays correct after the jump.
        /// </summary>
        private void Slider_DragCompleted(object sender, RoutedEventArgs e)
        {
            double to = (sender as FormattedSlider).Value;
            player.Position = TimeSpan.FromSeconds(to);
            PlayerStatus.CurrentSongTime = TimeSpan.FromSeconds(to);
            discordStartTime = DateTime.UtcNow - TimeSpan.FromSeconds(to);
            dragStarted = false;
        }

        private void Slider_DragStarted(object sender, RoutedEventArgs e)
        {
            dragStarted = true;
        }

        /// <summary>
        /// A click without a drag is treated as a finished drag, so clicking the slider also seeks.
        /// </summary>
        private void Slider_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Slider_DragCompleted(sender, null);
        }

        /// <summary>
        /// Rebuilds PlayList from the full list and then removes rows whose filename, without
        /// extension, lacks the search text; the match ignores case because both sides are
        /// lowercased.
        /// </summary>
        private void TextBox_Search(object sender, RoutedEventArgs e)
        {
            string text = (sender as SearchTextBox).Text.ToLower();

            // If the full list is empty, the current PlayList is saved as the full list first, and
            // it is then filtered in place.
            if (PreSearchPlayList.Count == 0)
            {
                PreSearchPlayList = PlayList.Copy();
            }
            else
            {
                this.PlayList.Clear();
                foreach (Audio song in this.PreSearchPlayList)
                {
                    this.PlayList.Add(song);
                }
            }

            if (!string.IsNullOrWhiteSpace(text))
            {
                // Walking backwards keeps RemoveAt from shifting rows that are still to be
                // checked.
                for (int i = PlayList.Count - 1; i >= 0; i--)
                {
                    // Searching for not case sensitive string
                    if (!Path.GetFileNameWithoutExtension(PlayList[i].Filename).ToLower().Contains(text))
                    {
                        PlayList.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the cursor in screen coordinates through the native call, for the drag offset.
        /// </summary>
        private static Point GetCursorPosition()
        {
            GetCursorPos(out POINT p);
            return p;
        }
        #endregion

        #region CanExecute method
        private void CheckUpdates_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Update checking is available only when Updater.exe sits in the app's base folder.
            e.CanExecute = File.Exists(Path.Combine(AppContext.BaseDirectory, "Updater.exe"));
        }

        private void IsPlaying_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = PlayerStatus.IsPlaying;
        }

        private void IsPlayingOrPaused_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = player != null && (PlayerStatus.IsPlaying || PlayerStatus.IsPaused);
        }

        private void IsPlayListPopulated_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The assignment also stores the result in PlayerStatus.IsPlayListPopulated.
            e.CanExecute = PlayerStatus.IsPlayListPopulated = PlayList.Count > 0;
        }
        #endregion

        #region Custom
        /// <summary>
        /// Selects the last grid row and scrolls it into view, keeping the current column.
        /// </summary>
        private void DataGridScrollToBottom_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DataGrid grid = sender as DataGrid;

            if (grid != null)
            {
                grid.SelectedItem = grid.Items.GetItemAt(grid.Items.Count - 1);
                grid.ScrollIntoView(grid.SelectedItem, grid.CurrentColumn);
            }
        }

        /// <summary>
        /// Opens the album art from the clicked button in a separate window, sized from the art
        /// image and placed over this window.
        /// </summary>
        private void OpenImageWindow_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Image img = (e.OriginalSource as System.Windows.Controls.Button).Content as Image;
            // Return if Art was not found
            if (img.Source == null)
            {
                return;
            }
            ImageWindow imageWindow = new(img.Source);
            imageWindow.Closing += (theSender, args) =>
            {
                imageWindow.Owner = null;
            };

            if (WindowState == WindowState.Maximized)
            {
                // When maximized, the image window is 800 by 800 and placed from this window's
                // size alone; otherwise it is 400 by 390 and offset from this window's Top and
                // Left.
                imageWindow.Top = (this.ActualHeight / 2) - (img.Height * 4.2);
                imageWindow.Left = (this.ActualWidth / 2) - (img.Width * 4);
                imageWindow.Height = 800;
                imageWindow.Width = 800;
            }
            else
            {
                imageWindow.Top = this.Top + ((this.ActualHeight / 2) - (img.Height * 2));
                imageWindow.Left = this.Left + ((this.ActualWidth / 2) - (img.Width * 2));
                imageWindow.Height = 390;
                imageWindow.Width = 400;
            }

            imageWindow.Show();
        }

        /// <summary>
        /// Runs each second while playing. It advances the song time by one interval, pushes
        /// presence details and either updates taskbar progress or moves to the next song once the
        /// time reaches the duration.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            PlayerStatus.CurrentSongTime = PlayerStatus.CurrentSongTime.Add(timer.Interval);

            // The title is "filename" + newline + " - app name". The first line, trimmed, is the
            // filename; this removes a trailing carriage return when the newline is CR LF.
            string title = Title.Split(new char[] { '\n' })[0].Trim();
            int index = title.IndexOf(" - ");
            string artist, songTitle;
            // A " - " in the filename splits it into artist and title: "Artist - Song" gives
            // artist "Artist" and title "Song". Without one, the artist is empty and the whole
            // name is the title.
            if (index == -1)
            {
                artist = string.Empty;
                songTitle = title;
            }
            else
            {
                artist = title.Substring(0, index);
                songTitle = title.Substring(index + 3);
            }

            discord.SetPresence(new RichPresence()
            {
                Type = ActivityType.Listening,
                Assets = new Assets()
                {
                    LargeImageKey = discordPlayingImage,
                    LargeImageText = title
                },
                Details = songTitle,
                State = artist,
                Timestamps = new Timestamps()
                {
                    Start = discordStartTime,
                    End = discordStartTime + PlayerStatus.CurrentSong.Duration
                },
            });

            // Update Windows Taskbar progress and automatically skip to next song when it's done
            if (PlayerStatus.CurrentSongTime <= PlayerStatus.CurrentSong.Duration && !dragStarted)
            {
                // The fraction played, from 0 to 1; for 30 s of a 120 s song it is 0.25.
                TaskbarItemInfo.ProgressValue = (PlayerStatus.CurrentSongTime.TotalSeconds) / (PlayerStatus.CurrentSong.Duration.TotalSeconds);
            }
            else if (PlayerStatus.CurrentSongTime >= PlayerStatus.CurrentSong.Duration)
            {
                // Stopping first resets the time and state, so PlayNextSong_Executed starts the
                // next song from zero.
                StopSong_Executed(null, null);
                PlayNextSong_Executed(null, null);
            }
        }

        /// <summary>
        /// On close it stops playback, then saves settings and the playlist, and finally disposes
        /// the Discord client.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            if (player != null && (PlayerStatus.IsPlaying || PlayerStatus.IsPaused))
            {
                StopSong_Executed(null, null);
            }

            App.WriteSettings(this);
            WriteDefaultPlaylist();

            discord.Dispose();
        }
        #endregion
    }
}
