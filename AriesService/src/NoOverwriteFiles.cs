/// <summary>
/// Four lower-case source file names, held in a static array that any caller can change.
/// </summary>
public static class NoOverwriteFiles
{
    public static string[] InstallFiles_NoOverwrite = {

        "servicecorehttpadapter.cs",
        "servicehttpadapter.cs",
        "serviceadapter.cs",
        "renameadapter.cs"
    };
}
