namespace torneTo.BAL
{
    /// <summary>
    /// State of a baseline, stored by name in the baseline file; the same names and values as
    /// the UI's BaselineStates.
    /// </summary>
    public enum BaselineStates
    {
        Draft = 0,
        Lock = 1,
        SignedOff = 2
    }
}
