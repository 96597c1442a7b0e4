namespace TORVALIX.Windows
{
    /// <summary>
    /// Keys a key command handler acts on. KeyCommandManager yields only the keyboard values; the
    /// hardware-button names from Tool1 to Enter share their value with the keyboard shortcut of
    /// the same action, so a shortcut reaches the handler's action. The blue, red and yellow
    /// buttons, Done and SelectAll have no keyboard shortcut and values of their own, so a
    /// handler that lists them does not take a shortcut from another handler.
    /// </summary>
    public enum KeyCombination
    {
        Alt_0,
        Alt_1,
        Alt_2,
        Alt_Left,
        Alt_Right,
        Ctrl_B,
        Ctrl_C,
        Ctrl_E,
        Ctrl_F,
        Ctrl_I,
        Ctrl_L,
        Ctrl_P,
        Ctrl_T,

        /// <summary>Settings.</summary>
        Tool1 = Alt_0,
        /// <summary>Library.</summary>
        Tool2 = Alt_1,
        /// <summary>Store.</summary>
        Tool3 = Alt_2,
        /// <summary>Sign in or out.</summary>
        Tool4 = Ctrl_L,
        /// <summary>Buy a book (in a book's details) or favorites (in reading).</summary>
        GreenButton = Ctrl_B,
        Play = Ctrl_P,
        Search = Ctrl_F,
        ContentsView = Ctrl_T,
        CopyToClipboard = Ctrl_C,
        Previous = Alt_Left,
        Next = Alt_Right,
        /// <summary>Focus the search box.</summary>
        Escape = Ctrl_E,
        /// <summary>Selected book's information.</summary>
        Enter = Ctrl_I,

        BlueButton = Ctrl_T + 1,
        RedButton,
        YellowButton,
        Done,
        SelectAll
    }
}
