/*
 * Declares bool-returning callbacks for hotkeys and chat messages, both without parameters.
 */
using Decal.Interop.Input;
using System.Windows.Forms;

namespace ACPlus
{
    public delegate bool HotkeyHandler();
    public delegate bool ChatMessageHandler();
}
