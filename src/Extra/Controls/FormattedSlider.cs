using System;
using System.Windows.Controls;

namespace Extra.Controls
{
    /// <summary>
    /// A slider over a position in seconds whose tip shows that position as minutes and seconds.
    /// </summary>
    public class FormattedSlider : Slider
    {
        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            ToolTip = TimeSpan.FromSeconds(newValue).ToString(@"m\:ss");
        }
    }
}
