namespace OnboardMemoryManager.Helpers
{
    /// <summary>
    /// Modifier bits of a HID keyboard report, as the device stores them in a macro's modifier
    /// byte.
    /// </summary>
    public enum HIDModifierKey
    {
        CTRL_LEFT = 0x01,
        SHIFT_LEFT = 0x02,
        ALT_LEFT = 0x04,
        WIN_LEFT = 0x08,
        CTRL_RIGHT = 0x10,
        SHIFT_RIGHT = 0x20,
        ALT_RIGHT = 0x40,
        WIN_RIGHT = 0x80,
    }
}
