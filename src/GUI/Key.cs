namespace ACPlus.GUI
{
    /// <summary>
    /// The keys TextBox handles on WM_KEYDOWN, valued as the Windows virtual-key codes in WParam.
    /// </summary>
    public enum Key
    {
        Backspace = 8,
        Enter = 13,
        Left = 37,
        Right = 39,
        Delete = 46
    }
}
