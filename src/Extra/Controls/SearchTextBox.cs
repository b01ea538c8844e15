using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Extra.Controls
{
    /// <summary>
    /// A text box that raises <see cref="Search"/> as the user types or when the user presses
    /// Enter, as its <see cref="SearchMode"/> says.
    /// </summary>
    public class SearchTextBox : TextBox
    {
        public static readonly DependencyProperty SearchModeProperty = DependencyProperty.Register(
            nameof(SearchMode), typeof(SearchMode), typeof(SearchTextBox), new PropertyMetadata(SearchMode.Instant));

        public static readonly RoutedEvent SearchEvent = EventManager.RegisterRoutedEvent(
            nameof(Search), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SearchTextBox));

        public SearchMode SearchMode
        {
            get => (SearchMode)GetValue(SearchModeProperty);
            set => SetValue(SearchModeProperty, value);
        }

        public event RoutedEventHandler Search
        {
            add => AddHandler(SearchEvent, value);
            remove => RemoveHandler(SearchEvent, value);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (SearchMode == SearchMode.Instant)
            {
                RaiseEvent(new RoutedEventArgs(SearchEvent));
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Enter && SearchMode == SearchMode.Delayed)
            {
                RaiseEvent(new RoutedEventArgs(SearchEvent));
            }
        }
    }
}
