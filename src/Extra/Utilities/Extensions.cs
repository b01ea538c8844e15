using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;

namespace Extra.Utilities
{
    public static class Extensions
    {
        /// <summary>The first visual descendant of type <typeparamref name="T"/>, or null.</summary>
        public static T FindChild<T>(this DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T found = child as T ?? child.FindChild<T>();
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>A new collection of the same items.</summary>
        public static ObservableCollection<T> Copy<T>(this ObservableCollection<T> collection)
        {
            return new ObservableCollection<T>(collection);
        }
    }
}
