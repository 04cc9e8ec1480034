/*
 * Fills a tree node with Windows services whose executable is a .NET assembly and marks the ones
 * that have a configuration file. Populate enumerates the installed services and skips the names
 * in IsWellknownService and services that do not run in their own process. For each remaining
 * service it reads ImagePath from the registry, expands environment variables and strips quotes
 * and arguments. It keeps the service only if the file exists and DotnetManaged reports a managed
 * image. Each kept service becomes a node tagged with an AppPoolItemEntry. The injected delegate
 * supplies its configuration path, and if that file exists the node turns bold, uses image 9 and
 * reads inst_id_pool. Recycle stops and restarts a service by name.
 */
using aries.Agent.Util;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Drawing;
using System.IO;
using System.Security.Policy;
using System.ServiceProcess;
using System.Text;
using System.Windows.Forms;

namespace IISConfigHelper
{
    internal class NTServiceMetabase
    {
        private readonly IisMetabase.GetAriesConfFilePathFunc _getAriesConfFilePathFunc;
        private readonly Font _normalFont;
        private readonly Font _boldFont;

        public NTServiceMetabase(Font normalFont, Font boldFont, IisMetabase.GetAriesConfFilePathFunc getAriesConfFilePathFunc)
        {
            this._normalFont = normalFont;
            this._boldFont = boldFont;
            this._getAriesConfFilePathFunc = getAriesConfFilePathFunc;
        }

        /// <summary>
        /// Stops the first service whose name matches case-insensitively, polls every 100 ms until
        /// it reports Stopped, then starts it. The budget is 30000 ms, about 300 polls. Errors are
        /// shown in a message box rather than thrown, and a name with no match does nothing.
        /// </summary>
        public static void Recycle(string ntServiceName)
        {
            foreach (var s in ServiceController.GetServices())
            {
                if (ntServiceName.Equals(s.ServiceName, StringComparison.OrdinalIgnoreCase))
                {
                    if (s.Status != ServiceControllerStatus.Stopped
                        && s.Status != ServiceControllerStatus.StopPending)
                    {
                        try { s.Stop(); }
                        catch { }
                    }
                    int timeout = 30000;
                    do
                    {
                        System.Threading.Thread.Sleep(100);

                        // timeout first drops below 28000 on the 22nd poll, about 2.2 seconds in.
                        // From then on Stop is issued again on every poll, with errors ignored.
                        if (timeout < 28000)
                        {
                            try { s.Stop(); }
                            catch { }
                        }

                        timeout -= 100;
                        if (timeout < 0)
                            break;

                        s.Refresh();
                    } while (s.Status != ServiceControllerStatus.Stopped);

                    // Start is attempted only if Stopped was seen before the budget ran out.
                    if (timeout > 0)
                    {
                        try
                        {
                            s.Start();
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show($"Service can't be started. {e.Message}");
                        }
                    }
                    else
                    {
                        MessageBox.Show("Service can't be stopped. (or, it's state is stop-pending)");
                    }
                    return;
                }
            }
        }
        /// <summary>
        /// Rebuilds the children from scratch on each call; a null node is ignored.
        /// </summary>
        internal void Populate(TreeNode ntServiceNode)
        {
            if (ntServiceNode == null)
                return;

            ntServiceNode.Nodes.Clear();

            foreach (var service in ServiceController.GetServices())
            {
                if (IsWellknownService(service.ServiceName))
                    continue;

                var appEntry = new AppPoolItemEntry
                {
                    Name = service.ServiceName,
                    AppType = AppType.NTSERVICE
                };

                // Only services that have their own process are listed; shared-process services
                // get no node.
                if (service.ServiceType == ServiceType.Win32OwnProcess)
                {
                    // https://github.com/PowerShell/PowerShell/issues/5708
                    // https://learn.microsoft.com/en-us/archive/blogs/askcore/how-to-know-if-net-assemblies-are-32-bit-or-64-bit
                    string registryPath = $"SYSTEM\\CurrentControlSet\\services\\{appEntry.Name}";
                    try
                    {
                        using (RegistryKey serviceKey = Registry.LocalMachine.OpenSubKey(registryPath, false))
                        {
                            // A missing key, a missing or non-string ImagePath, a missing file or
                            // an unmanaged image skips the service without adding a node.
                            if (serviceKey == null)
                                continue;

                            if (!(serviceKey.GetValue("ImagePath") is string imagePath))
                                continue;

                            if (string.IsNullOrEmpty(imagePath))
                                continue;

                            string filePath = GetExecutableImagePath(imagePath ?? "");
                            if (!File.Exists(filePath))
                                continue;

                            if (!IsDotnetDll(filePath))
                                continue;

                            appEntry.FilePath = filePath;
                        }
                    }
                    catch (Exception e)
                    {
                        // Registry and file errors are traced and that service is skipped, so one
                        // bad entry does not stop the listing.
                        Trace.WriteLine($"{registryPath}: {e}");
                        continue;
                    }

                    // Stays 1 unless a configuration file exists, in which case inst_id_pool
                    // replaces it.
                    appEntry.WebGardenCount = 1;
                    var node = new TreeNode
                    {
                        Text = appEntry.Name,
                        Tag = appEntry
                    };


                    string confPath = _getAriesConfFilePathFunc.Invoke(appEntry);
                    if (File.Exists(confPath))
                    {
                        node.NodeFont = _boldFont;
                        node.ImageIndex = 9;
                        node.SelectedImageIndex = 9;

                        appEntry.WebGardenCount = GetInstanceIdPool(confPath);
                    }
                    else
                    {
                        node.NodeFont = _normalFont;
                        node.ImageIndex = 2;
                        node.SelectedImageIndex = 2;
                    }

                    ntServiceNode.Nodes.Add(node);
                }
            }
        }

        /// <summary>
        /// Upper-cases the name so that matching ignores case; listed services are never shown.
        /// </summary>
        private bool IsWellknownService(string serviceName)
        {
            switch (serviceName.ToUpper())
            {
                case "ARIESSERVICE":
                case "AGENTFORTEST":
                case "COM.DOCKER.SERVICE":
                case "FONTCACHE3.0.0.0":
                case "ADWS":    // AD 를 다룬다면...
                case "MSDEPSVC": //Microsoft Dependency Management Service (MSDepSvc). Web Deployment 가 설치되었다는 징후.
                case "REMOTETEESTSERVICE40":
                    return true;
            }
            return false;
        }

        private bool IsDotnetDll(string filePath)
        {
            return DotnetManaged.IsManagedFromPE(filePath);
        }

        /// <summary>
        /// Loads the file into a new JavaProperties and reads inst_id_pool, giving 1 when it is
        /// absent, blank or non-numeric.
        /// </summary>
        private int GetInstanceIdPool(string confFilePath)
        {
            var prop = new JavaProperties();
            prop.load(confFilePath);
            return prop.GetAsInteger("inst_id_pool", 1);
        }


        /// <summary>
        /// Reduces a service ImagePath to its executable. A path ending in '.exe' is returned
        /// unchanged. Otherwise the text of the first quoted run is kept, and outside quotes a
        /// space ends the path. For example, a quoted C:\Tools\Svc.exe followed by /service gives
        /// C:\Tools\Svc.exe without quotes, and 'C:\Svc.exe -x' gives 'C:\Svc.exe'.
        /// </summary>
        private string ExtractFilePath(string path)
        {
            //C:\Program Files (x86)\TestProject\TestService.exe 
            //"C:\Program Files (x86)\TestProject\TestService.exe" /service


            if (path.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                return path;

            var fileName = new StringBuilder(path.Length);
            bool quoting = false;

            foreach (var ch in path)
            {
                if (ch == '"')
                {
                    // A closing quote ends the path, dropping any arguments after it.
                    if (quoting)
                        break;
                    quoting = true;
                    continue;
                }
                else if (ch == ' ')
                {
                    if (!quoting)
                        break;
                }

                fileName.Append(ch);
            }

            return fileName.ToString();
        }

        /// <summary>
        /// Environment variables are expanded first, so paths like %SystemRoot%\... resolve before
        /// quotes and arguments are stripped.
        /// </summary>
        private string GetExecutableImagePath(string imagePath)
        {
            return ExtractFilePath(Environment.ExpandEnvironmentVariables(imagePath));
        }
    }
}
