// Stand-in for the Mantin.Controls.Wpf.Notification package, which no registry here serves: a
// small window in the corner of the work area that shows a message and closes itself.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Mantin.Controls.Wpf.Notification
{
    public enum NotificationType
    {
        Error
    }

    public class ToastPopUp : Window
    {
        public ToastPopUp(string title, string text, NotificationType type)
        {
            Title = $"{title} {type}";
            Content = new TextBlock { Text = text, Margin = new Thickness(12), TextWrapping = TextWrapping.Wrap };
            Width = 300;
            SizeToContent = SizeToContent.Height;
            WindowStyle = WindowStyle.ToolWindow;
            ShowInTaskbar = false;
            Topmost = true;
            Loaded += (sender, e) =>
            {
                Left = SystemParameters.WorkArea.Right - ActualWidth;
                Top = SystemParameters.WorkArea.Bottom - ActualHeight;
            };

            DispatcherTimer timer = new() { Interval = TimeSpan.FromSeconds(5) };
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                Close();
            };
            timer.Start();
        }
    }
}
