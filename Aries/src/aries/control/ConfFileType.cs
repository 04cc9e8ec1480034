namespace aries.control
{
    /// <summary>
    /// Implicit values 0 to 4, with None as the default.
    /// </summary>
    public enum ConfFileType
    {
        None,
        // Ser
        Server,
        // Loc
        Local,
        // Ins
        Instance,
        //Local+Ins
        Merged
    }
}
