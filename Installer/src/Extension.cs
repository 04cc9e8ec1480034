/*
 * Extracts a zip archive into a directory, and writes a new zip from a list of paths. Without
 * overwrite, extraction goes straight to the library call, which stops on the first existing file.
 * With overwrite, each entry's full path is resolved and checked to stay under the destination,
 * missing parent folders are created and logged, and an existing file is replaced unless
 * CanOverwrite finds its name in NoOverwriteFiles.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

internal static class Extension
{
    public static void ExtractToDirectory(string archiveFileName, string destinationDirectoryName, bool overwrite)
    {
        if (!overwrite)
        {
            ZipFile.ExtractToDirectory(archiveFileName, destinationDirectoryName);
            return;
        }
        
        using ZipArchive archive = ZipFile.OpenRead(archiveFileName);
        var destinationFullPath = Path.GetFullPath(destinationDirectoryName);
        // The trailing separator keeps the prefix test below from accepting a sibling folder, such
        // as C:\out2 when the destination is C:\out.
        if (!destinationFullPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            destinationFullPath += Path.DirectorySeparatorChar;
        foreach (ZipArchiveEntry file in archive.Entries)
        {
            var completeFileName= Path.GetFullPath(Path.Combine(destinationDirectoryName, file.FullName));
            if (!completeFileName.StartsWith(destinationFullPath, StringComparison.OrdinalIgnoreCase))
                throw new IOException($"Entry is outside the destination directory: {file.FullName}");
            
            var directoryName = Path.GetDirectoryName(completeFileName) ?? "";
            if (!Directory.Exists(directoryName) && !string.IsNullOrEmpty(directoryName))
            {
                agent.installer.Program.WriteFileLog($"ZipDirEntry: {directoryName}");

                Directory.CreateDirectory(directoryName);
            }

            // An entry with an empty Name is a folder entry whose full name ends in a slash, so
            // only its directory is created above.
            if (!string.IsNullOrEmpty(file.Name))
            {
                agent.installer.Program.WriteFileLog($"ZipEntry: {file.Name} to {completeFileName}");

                // 덮어쓰기 여부 확인 
                if (File.Exists(completeFileName) && !CanOverwrite(file.Name))
                {
                    agent.installer.Program.WriteFileLog($"Skip-ZipEntry: {file.Name}");
                    continue;
                }
                
                file.ExtractToFile(completeFileName, true);
                
            }
        }
    }
    
    
    public static void ZipFiles(string archiveFileName, string[] files)
    {
        using ZipArchive archive = ZipFile.Open(archiveFileName, ZipArchiveMode.Create);
        foreach (var file in files)
        {
            if (!File.Exists(file))
            {
                Console.WriteLine(file + ": Not found");
                continue;
            }
            
            // The entry name is the path string exactly as passed, so a relative path keeps its
            // folders inside the archive.
            archive.CreateEntryFromFile(file, file);
        }
    }
    
    public static bool CanOverwrite(string fileName)
    {
        return !NoOverwriteFiles.InstallFiles_NoOverwrite.Any(item =>
            string.Equals(item, fileName, StringComparison.OrdinalIgnoreCase));
    }

}
