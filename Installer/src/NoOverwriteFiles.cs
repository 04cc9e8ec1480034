/// <summary>
/// Entry file names, matched case-insensitively by CanOverwrite, that extraction leaves in place
/// once they exist.
/// </summary>
public static class NoOverwriteFiles
{
    public static string[] InstallFiles_NoOverwrite = 
    {
        "servicecorehttpadapter.cs", 
        "servicehttpadapter.cs", 
        "serviceadapter.cs", 
        "renameadapter.cs"
    };
}
