/*
 * Registers a key combination with Windows for the calling thread and sends each WM_HOTKEY
 * message, caught by the dispatcher's thread filter, to the action of the matching instance. All
 * instances share one static table keyed by hot key id.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Interop;

namespace Extra.Utilities
{
    /// <summary>
    /// A system-wide hot key: its action runs while another program has the focus.
    /// </summary>
    public class HotKey
    {
        private const int WM_HOTKEY = 0x0312;

        // Registered hot keys by id. Holding them here keeps them alive for callers that keep
        // no reference.
        private static readonly Dictionary<int, HotKey> registered = new();

        private readonly Action<HotKey> action;

        public HotKey(Key key, KeyModifier keyModifiers, Action<HotKey> action, bool register)
        {
            Key = key;
            this.action = action;

            if (register)
            {
                int virtualKey = KeyInterop.VirtualKeyFromKey(key);
                // The id puts the modifiers above the virtual key: key 0x41 with modifiers 2 gives
                // 0x20041.
                int id = virtualKey + ((int)keyModifiers * 0x10000);
                // This is checked before adding, so the filter is attached only for the first
                // registration.
                if (registered.Count == 0)
                {
                    ComponentDispatcher.ThreadFilterMessage += OnThreadFilterMessage;
                }

                // An equal id replaces the earlier instance, whose action then no longer runs.
                registered[id] = this;
                RegisterHotKey(IntPtr.Zero, id, (uint)keyModifiers, (uint)virtualKey);
            }
        }

        public Key Key { get; }

        private static void OnThreadFilterMessage(ref MSG msg, ref bool handled)
        {
            // For WM_HOTKEY, wParam holds the id given to RegisterHotKey.
            if (!handled && msg.message == WM_HOTKEY && registered.TryGetValue((int)msg.wParam, out HotKey hotKey))
            {
                hotKey.action?.Invoke(hotKey);
                handled = true;
            }
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);
    }
}
