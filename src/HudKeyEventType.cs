/*
 * Names key event kinds using the Win32 keyboard message codes.
 */
namespace ACPlus
{
    public enum HudKeyEventType
    {
        KeyDown = 0x0100,
        KeyUp = 0x0101,
        Char = 0x0102
    }
}
