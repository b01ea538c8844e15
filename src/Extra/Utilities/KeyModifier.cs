using System;

namespace Extra.Utilities
{
    /// <summary>Flags used by hotkeys.</summary>
    [Flags]
    public enum KeyModifier
    {
        /// <summary>No flags specified.</summary>
        None = 0x0000,
        /// <summary>Alt key.</summary>
        Alt = 0x0001,
        /// <summary>Ctrl key.</summary>
        Ctrl = 0x0002,
        /// <summary>No repeat.</summary>
        NoRepeat = 0x4000,
        /// <summary>Shift key.</summary>
        Shift = 0x0004,
        /// <summary>Windows key.</summary>
        Win = 0x0008
    }
}
