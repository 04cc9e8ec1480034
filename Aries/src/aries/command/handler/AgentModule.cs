/*
 * Receives an agent upgrade package and installs it. upload writes the bytes under the application
 * path, unzips every entry there, then asks a separate service over a client socket to install the
 * extracted executable's version. Both the upload file name and each zip entry must resolve inside
 * the target directory. When an entry cannot be overwritten, the old file is renamed aside, first
 * by the service and then locally, and extraction is retried.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;

using aries.Base;
using aries.control;
using aries.core;
using aries.extension;
using aries.lang;
using aries.net;

namespace aries.command.handler
{
    public class AgentModule
    {
        /// <summary>
        /// The file name is joined to the application path. A name that resolves outside it, such
        /// as ../x or a rooted path that Path.Combine returns unchanged, raises
        /// InvalidDataException, which the outer catch logs before answering Fail.
        /// </summary>
        public void upload(MemoryStream resultStream, InputPacketData packet)
        {
            var reader = (TMAP) TYPE.next(packet.GetReadStream());
            try
            {
                string fileName  = reader.getString("fileName");
                byte[] filedata = reader.getLongBytes("data")._value;

                var tempFile = Path.Combine(ApplicationConfiguration.ApplicationPath, fileName);
                if (!IsInsideDirectory(ApplicationConfiguration.ApplicationPath, tempFile))
                    throw new InvalidDataException("Invalid upload file name: " + fileName);

                try
                {
                    File.WriteAllBytes(tempFile, filedata);
                }
                catch (IOException ex)
                {
                    // A sharing violation while writing counts as success and ends the call before
                    // unzip or install. Any other IOException is caught here and ignored, so unzip
                    // and install still run on the in-memory bytes.
                    var hr = System.Runtime.InteropServices.Marshal.GetHRForException(ex);
                    if( hr == unchecked( (int)0x80070020) ) {
                        // 0x80070020 : The process cannot access the file because it is being used by another process.
                        //   ignore writing error and report success.
                        ProtocolExtension.WriteOK(resultStream);
                        return;
                    }
                }
                Logger.info("CM170", "file upload for agent upgrade: " + tempFile, true);
                // unzip returns the last extracted .exe path or an empty string; with an empty
                // path DoInstall returns false and the call answers Fail.
                string installPath = unzip(filedata, ApplicationConfiguration.ApplicationPath);
                if (DoInstall(installPath))
                {
                    ProtocolExtension.WriteOK(resultStream);
                    return;
                }
            }
            catch (Exception ex)
            {
                Logger.error("CM140", ex.ToString(), true);
            }
            // Reached when install is refused or any step threw, so each call writes exactly one
            // OK or Fail.
            ProtocolExtension.WriteFail(resultStream);
        }


        /// <summary>
        /// Sends install:&lt;version&gt;, taken from the executable's FileVersion, and succeeds
        /// when the reply starts with true in any letter case. It returns false for a missing file,
        /// a null endpoint or a failed connect, and for any exception while talking to the service.
        /// </summary>
        private bool DoInstall(string exePath)
        {
            int receiveTimeout = 5000;
            int sendTimeout = 2000;

            try
            {
                Logger.info("CM140", "New Install: " + exePath);
                if (!File.Exists(exePath))
                    return false;

                var f = FileVersionInfo.GetVersionInfo(exePath);
                if (f == null)
                {
                    Logger.info("CM140", "No header of FileVersion");
                    return false;
                }

                var newversion = f.FileVersion.ToString();
                Logger.info("CM140", "New Version: " + newversion);

                bool unixSocket = false;
                using (Socket client = SocketExtension.CreateClientSocket(out unixSocket))
                {
                    // The Unix socket file path is passed only when CreateClientSocket reported a
                    // Unix-domain socket; the configured service port is passed in both cases.
                    EndPoint serviceEndPoint = SocketExtension.CreateServiceEndPoint(unixSocket ? ProfilerInterop.UnixDomainSocketFilePath : null,
                        ConfValue.s_aries_service_port);

                    if (serviceEndPoint == null)
                    {
                        Logger.info("CM140", String.Format("[DoInstall] serviceEndPoint == (null), UnixSocket == {0}, {1}",
                                                                    unixSocket, OSVERSIONINFOEXW.GetOSVersion()));
                        return false;
                    }

                    client.ReceiveTimeout = receiveTimeout;
                    client.SendTimeout = sendTimeout;

                    try
                    {
                        client.Connect(serviceEndPoint);
                    }
                    catch
                    {
                        Logger.info("CM140", String.Format("service-pipe == (null), ep = {0}, unixSocket = {1}, {2}",
                                                                    serviceEndPoint, unixSocket, OSVERSIONINFOEXW.GetOSVersion()));
                        return false;
                    }

                    client.WriteString("install:" + newversion);
                    var s = client.ReadString();
                    client.Close();

                    return s.StartsWith("true", StringComparison.OrdinalIgnoreCase);
                }
            }
            catch (Exception ex)
            {
                Logger.debug("CM140", "Install: " + ex.ToString(), true);
            }

            return false;
        }

        /// <summary>
        /// Extracts every entry into targetDirectory. When several .exe entries extract, the last
        /// in archive order is the path returned.
        /// </summary>
        private string unzip(byte[] fileContents, string targetDirectory)
        {
            var newExePath = String.Empty;
            using (var m = new MemoryStream(fileContents))
            {
                using (ZipArchive archive = new ZipArchive(m, ZipArchiveMode.Read))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        Logger.info("CM140", string.Format("ZipEntry: {0}",entry.FullName));
                        if (ExtractFile(entry, targetDirectory))
                        {
                            if (Path.GetExtension(entry.FullName).Equals(".EXE", StringComparison.OrdinalIgnoreCase))
                                newExePath = Path.Combine(targetDirectory, entry.FullName);
                        }
                    }
                }
            }
            return newExePath;
        }

        /// <summary>
        /// Writes one entry, overwriting any existing file, and refuses entries whose path leaves
        /// the directory. On UnauthorizedAccessException it tries the service's rename and then, if
        /// the old file still exists, a local rename, before extracting once more. A failed retry,
        /// or any other exception, returns false.
        /// </summary>
        private bool ExtractFile(ZipArchiveEntry zipEntry, string targetDirectory)
        {
            bool fileExtracted = false;
            // Taken once per entry, before any rename, so the backup name records when this
            // entry's extraction began.
            string currentDateTimeText =  GetDateTimeText();
            string exportFilePath = Path.Combine(targetDirectory, zipEntry.FullName);

            if (!IsInsideDirectory(targetDirectory, exportFilePath))
            {
                Logger.info("CM140", "ZipEntry outside of target directory: " + zipEntry.FullName);
                return false;
            }

            Logger.info("CM140", "zipFile: " + exportFilePath);
            try
            {
                // Creates the folders named in the entry path, since ExtractToFile does not create
                // them.
                Directory.CreateDirectory(Path.GetDirectoryName(exportFilePath));
                zipEntry.ExtractToFile(exportFilePath, overwrite: true);

                fileExtracted = true;
            }
            catch (UnauthorizedAccessException)
            {
                bool renamed = false;
                try
                {
                    renamed = this.RenameFile(exportFilePath);
                }
                catch (Exception ex)
                {
                    Logger.debug("CM140", "RenameFile: " + ex.ToString(), true);
                }
                if (!renamed)
                {
                    if (File.Exists(exportFilePath))
                    {
                        // when file replacing failed,
                        // make the old file name of currently running agent under specified directory.
                        string ext = Path.GetExtension(exportFilePath);
                        // Keeps the extension and inserts the timestamp: Agent.dll becomes
                        // Agent.<yyyyMMdd_hhmmss>.dll beside it. Any file already using that name
                        // is deleted first so File.Move does not fail.
                        var oldFilePath = Path.Combine(Path.GetDirectoryName(exportFilePath), Path.GetFileNameWithoutExtension(exportFilePath) + "." + currentDateTimeText + ext);

                        Logger.info("CM140", "Rename: " + exportFilePath + " to " + oldFilePath);
                        try
                        {
                            if (File.Exists(oldFilePath))
                                File.Delete(oldFilePath);

                            File.Move(exportFilePath, oldFilePath);
                        }
                        catch
                        {
                            Logger.info("CM140", "FileMove: " + exportFilePath + " -> " + oldFilePath);
                        }
                    }
                }
                // Retry after the rename attempts; its exceptions are swallowed and leave
                // fileExtracted false.
                try {
                    zipEntry.ExtractToFile(exportFilePath, overwrite: true);

                fileExtracted = true;
                }catch{}
            }
            catch (Exception ex)
            {
                Logger.debug("CM140", "ExtractFile: " + ex.ToString(), true);
            }
            return fileExtracted;
        }

        /// <summary>
        /// Sends rename:&lt;path&gt; to the same service as DoInstall and succeeds on a reply
        /// starting with true. Exceptions from sending or reading are not caught here; they reach
        /// the catch around the call in ExtractFile.
        /// </summary>
        private bool RenameFile(string filePath)
        {
            int receiveTimeout = 1000;
            int sendTimeout = 2000;
            
            bool unixSocket = false;
            using (Socket client = SocketExtension.CreateClientSocket(out unixSocket))
            {
                EndPoint serviceEndPoint = SocketExtension.CreateServiceEndPoint(unixSocket ? ProfilerInterop.UnixDomainSocketFilePath : null, 
                    ConfValue.s_aries_service_port);

                if (serviceEndPoint == null)
                {
                    Logger.info("CM140", String.Format("[RenameFile] serviceEndPoint == (null), UnixSocket == {0}, {1}", 
                                                                unixSocket, OSVERSIONINFOEXW.GetOSVersion()));
                    return false;
                }

                client.ReceiveTimeout = receiveTimeout;
                client.SendTimeout = sendTimeout;

                try
                {
                    client.Connect(serviceEndPoint);
                }
                catch
                {
                    Logger.info("CM140", String.Format("service-pipe == (null), ep = {0}, unixSocket = {1}, {2}",
                                                                serviceEndPoint, unixSocket, OSVERSIONINFOEXW.GetOSVersion()));
                    return false;
                }
                
                client.WriteString("rename:" + filePath);
                var s = client.ReadString();
                client.Close();
                
                return s.StartsWith("true", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Resolves both paths with GetFullPath, which collapses .. segments, then requires the
        /// path to start with the base plus a trailing separator. Example: base /opt/app and path
        /// /opt/app/../etc/x resolve to /opt/etc/x, which is outside. The separator also stops
        /// /opt/app2/x from matching. Case is ignored only on Windows, and an empty base means the
        /// current directory.
        /// </summary>
        private static bool IsInsideDirectory(string baseDirectory, string path)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            var comparison = ProfilerInterop.IsWindowsPlatform ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            return fullPath.StartsWith(root, comparison);
        }

        /// <summary>
        /// Uses local time, and hh is the 12-hour clock.
        /// </summary>
        static string GetDateTimeText()
        {
            return DateTime.Now.ToString("yyyyMMdd_hhmmss");
        }
    }
}
