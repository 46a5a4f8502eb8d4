/*
 * Names mouse event kinds: button and move values equal Win32 codes, while Leave, Enter and Drag
 * are small values.
 */
namespace ACPlus
{
    public enum HudMouseEventType
    {
        Leave = 0,
        Enter = 1,
        Drag = 2,
        Move = 0x0200,
        LeftButtonDown = 0x0201,
        LeftButtonUp = 0x0202,
        RightButtonDown = 0x0204,
        RightButtonUp = 0x0205,
        MiddleButtonDown = 0x0207,
        MiddleButtonUp = 0x0208
    }
}
