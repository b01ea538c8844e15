/*
 * Shows one image in a window sized to the image's own width and height, which closes when it
 * loses activation or on a left click. The image sits in a one-item observable collection that is
 * filled before InitializeComponent runs.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;

namespace Serenity.Views
{
    /// <summary>
    /// Interaction logic for ImageWindow.xaml
    /// </summary>
    public partial class ImageWindow : Window
    {
        #region Constructors
        public ImageWindow(ImageSource imageSource)
        {
            this.Image = new ObservableCollection<ImageSource>();
            this.Image.Add(imageSource);

            this.InitializeComponent();

            // ImageSource width and height are in device-independent units, so the window matches
            // the image's logical size.
            this.Width = imageSource.Width;
            this.Height = imageSource.Height;
        }
        #endregion

        #region Properties
        public ObservableCollection<ImageSource> Image { get; set; }
        #endregion

        #region Event Handlers
        private void ImageWindow_Deactivated(object sender, EventArgs e)
        {
            this.Close();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // The handler is detached before closing so the loss of activation during closing
                // does not call Close a second time.
                this.Deactivated -= this.ImageWindow_Deactivated;
                this.Close();
            }
        }
        #endregion
    }
}
