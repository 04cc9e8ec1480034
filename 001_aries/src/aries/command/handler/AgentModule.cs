/*
 * Handles an agent upgrade request. A packet carries a file name and zip bytes. The raw upload is
 * written into the application directory, and the zip is extracted there from the in-memory bytes.
 * The service is then asked over a local socket to install the version of the extracted
 * executable. Both writes and every zip entry are checked against the application directory. When
 * an entry is locked, the service is asked to rename the existing file, with a local timestamped
 * rename as fallback, before extraction is retried.
 */
using System;
using System.IO;
using System.Security;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;
using aries.net;
using aries.control;
using aries.Base;
using aries.extension;
using aries.lang;

namespace aries.command.handler
{
    /// <summary>
    /// Agent Commands Handler
    /// </summary>
    public class AgentModule
    {
        /// <summary>
        /// Decodes the packet body as a TMAP and writes OK or Fail to resultStream. Decoding
        /// happens outside the try, so a malformed packet throws to the caller instead of producing
        /// Fail. The result is OK only when the install reply is positive, or when writing the raw
        /// file hits the one HRESULT tested below.
        /// </summary>
        [SecuritySafeCritical]
        public void upload(MemoryStream resultStream, InputPacketData packet)
        {
            MemoryStreamReader _sreader = packet.GetReadStream();
            TMAP body = (TMAP)TYPE.next(_sreader);

            try
            {
                string fileName = body.getString("fileName");
                byte[] fileContents = (body.getLongBytes("data"))._value;
                string path = System.IO.Path.Combine(ApplicationConfiguration.ApplicationPath, fileName);

                // Rejects names that resolve outside the application directory, such as "../x",
                // before anything is written.
                if (!IsInsideDirectory(ApplicationConfiguration.ApplicationPath, fileName))
                {
                    Logger.info("CM140", "Invalid upload file name: " + fileName, false);
                    resultStream.WriteFail();
                    return;
                }

                try
                {
                    File.WriteAllBytes(path, fileContents);
                }
                catch (IOException ioExc)
                {
                    // hr == 0x80070020
                    uint hr = (uint)System.Runtime.InteropServices.Marshal.GetHRForException(ioExc);
                    // Only this HRESULT ends the request early with OK. Any other IOException
                    // falls through to extraction, which works from the in-memory bytes and not
                    // from the written file.
                    if (hr == 0x80070020)
                    {
                        resultStream.WriteOK();
                        return;
                    }
                }

                Logger.info("CM170", "file upload for agent upgrade: " + path, true);

                // unzip returns an empty string when the archive has no .exe entry that extracted.
                // DoInstall then fails its File.Exists check and the request ends in Fail.
                string exePath = this.unzip(fileContents, ApplicationConfiguration.ApplicationPath);

                if (DoInstall(exePath))
                {
                    resultStream.WriteOK();
                    return;
                }
            }
            catch (Exception e)
            {
                Logger.error("CM140", e.ToString(), true);
            }

            resultStream.WriteFail();
        }

        /// <summary>
        /// Reads the FileVersion of the extracted executable and sends "install:&lt;version&gt;" to
        /// the service over the same socket kind that RenameFile uses. Returns true only if the
        /// reply starts with "true", compared case-insensitively. A missing file, a missing
        /// endpoint, a failed connect or any exception gives false.
        /// </summary>
        private bool DoInstall(string exePath)
        {
            int TMP_RECEIVE_TIMEOUT = 5000;
            int TMP_SEND_TIMEOUT = 2000;
            try
            {
                string newExePath = exePath;
                Logger.info("CM140", "New Install: " + newExePath, false);

                if (!File.Exists(newExePath))
                    return false;

                FileVersionInfo verInfo = FileVersionInfo.GetVersionInfo(newExePath);
                if (verInfo == null)
                {
                    Logger.info("CM140", "No header of FileVersion", false);
                    return false;
                }

                string newVersion = verInfo.FileVersion.ToString();
                Logger.info("CM140", "New Version: " + newVersion, false);

                bool UnixSocket = false;
                using (Socket clientSocket = SocketExtension.CreateClientSocket(out UnixSocket))
                {
                    // A Unix domain socket path is used only when CreateClientSocket reports a
                    // Unix socket. Otherwise null is passed alongside the configured service port.
                    EndPoint ep = SocketExtension.CreateServiceEndPoint(UnixSocket ? ProfilerInterop.UnixDomainSocketFilePath : null, ConfValue.s_aries_service_port);
                    if (ep == null)
                    {
                        Logger.info("CM140", string.Format("[DoInstall] serviceEndPoint == (null), UnixSocket == {0}, {1}"
                           , UnixSocket, OSVERSIONINFOEXW.GetOSVersion()), false);
                        return false;
                    }

                    // Timeouts are in milliseconds: 5000 for receive and 2000 for send. A service
                    // that does not answer in time raises an exception, which the outer catch
                    // turns into false.
                    clientSocket.ReceiveTimeout = TMP_RECEIVE_TIMEOUT;
                    clientSocket.SendTimeout = TMP_SEND_TIMEOUT;
                    try
                    {
                        clientSocket.Connect(ep);
                    }
                    catch
                    {
                        Logger.info("CM140", string.Format("service-pipe == (null), ep = {0}, unixSocket = {1}, {2}"
                            , ep, UnixSocket, OSVERSIONINFOEXW.GetOSVersion()), false);
                        return false;
                    }

                    clientSocket.WriteString("install:" + newVersion);

                    string result = clientSocket.ReadString();
                    clientSocket.Close();

                    bool res = result.StartsWith("true", StringComparison.OrdinalIgnoreCase);

                    return res;
                }
            }
            catch (Exception ex)
            {
                Logger.debug("CM140", "Install: " + ex.ToString(), true);
            }

            return false;
        }

        /// <summary>
        /// Extracts every entry into targetDirectory. It returns the combined path of the last
        /// successfully extracted entry whose extension is .exe, in any case. For example, entries
        /// "a.dll" and "bin/agent.EXE" give targetDirectory/bin/agent.EXE.
        /// </summary>
        private string unzip(byte[] fileContents, string targetDirectory)
        {
            string NewExePath = string.Empty;

            using (Ionic.Zip.ZipFile zip1 = Ionic.Zip.ZipFile.Read(fileContents))
            {
                foreach (Ionic.Zip.ZipEntry zipEntry in zip1)
                {
                    Logger.info("CM140", string.Format("ZipEntry: {0}", zipEntry.FileName), false);

                    if (ExtractFile(zipEntry, targetDirectory))
                    {
                        if (Path.GetExtension(zipEntry.FileName).Equals(".EXE", StringComparison.OrdinalIgnoreCase))
                        {
                            NewExePath = Path.Combine(targetDirectory, zipEntry.FileName);
                        }
                    }
                }
            }
            return NewExePath;
        }

        /// <summary>
        /// Extracts one entry with overwrite. Returns false for entries outside targetDirectory,
        /// for failures other than access denial, and for a retry that still fails.
        /// </summary>
        private bool ExtractFile(Ionic.Zip.ZipEntry zipEntry, string targetDirectory)
        {
            bool res = false;
            string dateText = GetDateTimeText();
            string targetFile = Path.Combine(targetDirectory, zipEntry.FileName);

            if (!IsInsideDirectory(targetDirectory, zipEntry.FileName))
            {
                Logger.info("CM140", "Skip ZipEntry outside target directory: " + zipEntry.FileName, false);
                return false;
            }

            try
            {
                // Extraction uses the entry's own relative name, so targetFile is the path it
                // overwrites. That is the file renamed below when access is denied.
                zipEntry.Extract(targetDirectory, true);
                res = true;
            }
            catch (UnauthorizedAccessException)
            {
                // cannot update it...
                // try to rename it
                if (TryRenameFile(targetFile) == false)
                {
                    if (File.Exists(targetFile))
                    {
                        string targetExt = Path.GetExtension(targetFile);
                        string moveFileName = Path.Combine(Path.GetDirectoryName(targetFile),
                            Path.GetFileNameWithoutExtension(targetFile) + "." + dateText + targetExt);

                        Logger.info("CM140", "Rename: " + targetFile + " to " + moveFileName, false);

                        try
                        {
                            // Deletes any earlier backup with the same timestamped name, since
                            // File.Move does not overwrite an existing destination.
                            if (File.Exists(moveFileName))
                                File.Delete(moveFileName);

                            File.Move(targetFile, moveFileName);
                        }
                        catch
                        {
                            Logger.info("CM140", "FileMove: " + targetFile + " -> " + moveFileName, false);
                        }
                    }
                }

                // Retries once whether or not a rename happened. A second failure is swallowed and
                // leaves res false.
                try
                {
                    zipEntry.Extract(targetDirectory, true);
                    res = true;
                }
                catch
                {
                }
            }
            catch (Exception ex)
            {
                Logger.debug("CM140", "ExtractFile: " + ex.ToString(), true);
            }

            return res;
        }

        /// <summary>
        /// call aries.service for rename a file
        /// </summary>
        bool RenameFile(string filePath)
        {
            bool res = false;
            int TMP_RECEIVE_TIMEOUT = 1000;
            int TMP_SEND_TIMEOUT = 2000;

            bool UnixSocket = false;
            using (Socket clientSocket = SocketExtension.CreateClientSocket(out UnixSocket))
            {
                EndPoint ep = SocketExtension.CreateServiceEndPoint(UnixSocket ? ProfilerInterop.UnixDomainSocketFilePath : null, ConfValue.s_aries_service_port);
                if (ep == null)
                {
                    Logger.info("CM140", string.Format("[RenameFile] serviceEndPoint == (null), UnixSocket == {0}, {1}"
                       , UnixSocket, OSVERSIONINFOEXW.GetOSVersion()), false);
                    return false;
                }

                clientSocket.ReceiveTimeout = TMP_RECEIVE_TIMEOUT;
                clientSocket.SendTimeout = TMP_SEND_TIMEOUT;
                try
                {
                    clientSocket.Connect(ep);
                }
                catch
                {
                    Logger.info("CM140", string.Format("service-pipe == (null), ep = {0}, unixSocket = {1}, {2}"
                        , ep, UnixSocket, OSVERSIONINFOEXW.GetOSVersion()), false);
                    return false;
                }

                clientSocket.WriteString("rename:" + filePath);

                string result = clientSocket.ReadString();
                clientSocket.Close();

                res = result.StartsWith("true", StringComparison.OrdinalIgnoreCase);
                return res;
            }
        }

        /// <summary>
        /// Turns any exception from RenameFile into false, so ExtractFile can fall back to the
        /// local rename.
        /// </summary>
        private bool TryRenameFile(string filePath)
        {
            try
            {
                return RenameFile(filePath);
            }
            catch (Exception ex)
            {
                Logger.debug("CM140", "RenameFile: " + ex.ToString(), true);
                return false;
            }
        }

        /// <summary>
        /// Resolves both paths to full form and checks that the result begins with the base path
        /// plus a trailing separator, ignoring case. The separator stops a sibling such as /app2
        /// from matching /app. An empty or null base means the current directory.
        /// </summary>
        private static bool IsInsideDirectory(string baseDirectory, string relativePath)
        {
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseFull += Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(Path.Combine(baseFull, relativePath));
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Local time stamp used only as the suffix of backup file names. Renames within the same
        /// second produce the same name.
        /// </summary>
        static string GetDateTimeText()
        {
            return DateTime.Now.ToString("yyyyMMdd_hhmmss");
        }
    }
}
