/// <summary>
/// Holds a mutable static array of four lower-case adapter source file names used during
/// installation.
/// </summary>
public static class NoOverwriteFiles
{
    public static string[] InstallFiles_NoOverwrite = new string[] {"servicecorehttpadapter.cs", "servicehttpadapter.cs", "serviceadapter.cs", "renameadapter.cs"};
}
