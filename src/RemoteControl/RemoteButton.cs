namespace DanceWizard.RemoteControl
{
    // The buttons of a remote: the index of each button into a command processor's CommandBindings.
    // A1-A8 are the "On" buttons of the unit codes in the selected range and B1-B8 their "Off" buttons.
    public enum RemoteButton
    {
        A1 = 0,
        A2 = 1,
        A3 = 2,
        A4 = 3,
        A5 = 4,
        A6 = 5,
        A7 = 6,
        A8 = 7,
        B1 = 8,
        B2 = 9,
        B3 = 10,
        B4 = 11,
        B5 = 12,
        B6 = 13,
        B7 = 14,
        B8 = 15,
        Up = 16,
        Down = 17,
        Unknown = 18,

        // First "On" and first "Off" button, offset by the unit number (DanceMaster remote codes)
        On0 = A1,
        Off0 = B1,
    }
}
