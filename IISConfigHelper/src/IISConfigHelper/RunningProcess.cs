/*
 * Lists running .NET Framework processes under a tree node without blocking the UI. The
 * constructor starts a background thread that waits on a manual-reset event. Populate stores the
 * target node and sets the event. The thread then scans every process and skips well-known names,
 * session 0 and processes whose modules can't be read. It adds a node for each one that has
 * clr.dll or mscorlib.dll loaded. Every tree change goes to the UI thread through
 * Program.MainForm.Invoke. During the scan the node text shows progress, and afterwards the
 * original text is restored.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace IISConfigHelper
{
    internal class RunningProcess
    {
        private readonly IisMetabase.GetAriesConfFilePathFunc _getAriesConfFilePathFunc;
        private readonly Font _normalFont;
        private readonly Font _boldFont;
        private readonly Thread _worker;
        /// <summary>
        /// Set by Populate and reset by the worker when a scan ends, so a Populate call made while
        /// a scan is running does not start a second scan.
        /// </summary>
        private readonly EventWaitHandle _ewhStart;
        /// <summary>
        /// Written on the calling thread and read by the worker and by the UI callbacks.
        /// </summary>
        private TreeNode _rootNode;

        public RunningProcess(Font normalFont, Font boldFont, IisMetabase.GetAriesConfFilePathFunc getAriesConfFilePathFunc)
        {
            this._normalFont = normalFont;
            this._boldFont = boldFont;
            _getAriesConfFilePathFunc = getAriesConfFilePathFunc;
            _ewhStart = new EventWaitHandle(false, EventResetMode.ManualReset);
            // A background thread does not keep the process alive once the form closes.
            _worker = new Thread(threadFunc)
            {
                IsBackground = true
            };
            _worker.Start();
        }

        private void threadFunc()
        {
            while (true)
            {
                _ewhStart.WaitOne();
                string title = "";
                try
                {
                    // With no node set, continue still runs the finally block, which resets the
                    // event so the thread waits again.
                    if (_rootNode == null)
                        continue;

                    title = _rootNode.Text;
                    ChangeTitle("...");

                    // Clears the old children and grays the node on the UI thread before the scan
                    // starts.
                    Program.MainForm?.Invoke(new WaitCallback((object obj) =>
                    {
                        _rootNode.ForeColor = Color.Gray;
                        _rootNode.Nodes.Clear();
                    }), Program.MainForm);

                    var procs = Process.GetProcesses();
                    int procstotal = procs.Length;
                    int i = 1;
                    var prevTime = DateTime.Now;
                    foreach (var proc in procs)
                    {
                        var curTime = DateTime.Now;
                        // Progress is shown at most once every 2 seconds; for example, the 150th
                        // of 300 processes shows '50 %'.
                        if ((curTime - prevTime).TotalSeconds >= 2)
                        {
                            prevTime = curTime;
                            var per = (i * 100) / procstotal;
                            ChangeTitle($"{per} %");
                        }
                        i++;
                        if (IsWellKnownProcess(proc.ProcessName))
                            continue;

                        // Processes in session 0, which include services and system processes, are
                        // skipped.
                        if (proc.SessionId == 0) // https://stackoverflow.com/questions/36630159/c-sharp-skipping-system-processes-in-process-list-when-iterating
                            continue;

                        ProcessModuleCollection pms = null;
                        // HasExited and Modules can throw for processes that have exited or deny
                        // access; those are skipped.
                        try
                        {
                            if (proc.HasExited)
                                continue;
                            pms = proc.Modules;
                        }
                        catch
                        {
                            continue;
                        }

                        if (pms != null)
                        {
                            foreach (ProcessModule pm in pms)
                            {
                                var fileName = pm.FileName;
                                // Matches on the end of the module file name. The first match adds
                                // one node and stops the scan of that process's modules.
                                if (fileName.EndsWith("clr.dll", StringComparison.OrdinalIgnoreCase)
                                    || fileName.EndsWith("mscorlib.dll", StringComparison.OrdinalIgnoreCase))
                                {
                                    AddNode(_rootNode, proc);
                                    break;
                                }
                            }
                        }
                    }
                }
                catch { }
                finally
                {
                    // Restores the original text, and if children were added, turns the node black
                    // and expands it. Reset then makes the thread wait for the next Populate.
                    ChangeTitle(title, true);
                    _ewhStart.Reset();
                }
            }
        }

        /// <summary>
        /// Any exception from Invoke is swallowed, so a progress update cannot end the scan.
        /// </summary>
        private void ChangeTitle(string title, bool isCompleted = false)
        {
            try
            {
                Program.MainForm?.Invoke(new WaitCallback((object obj) =>
                {
                    if (_rootNode == null)
                        return;
                    _rootNode.Text = title;
                    if (isCompleted
                        && _rootNode.Nodes.Count != 0)
                    {
                        _rootNode.ForeColor = Color.Black;
                        _rootNode.ExpandAll();
                    }
                }), Program.MainForm);
            }
            catch { }
        }

        public void Populate(TreeNode runningProcessNode)
        {
            _rootNode = runningProcessNode;
            _ewhStart.Set();
        }

        private bool IsWellKnownProcess(string processName)
        {
            switch (processName.ToUpper())
            {
                case "MMC":                             //mmc   
                case "SERVICEHUB.TESTWINDOWSTOREHOST":  //ServiceHub.TestWindowStoreHost
                case "COM.DOCKER.SERVICE":              //COM.Docker.Service
                case "BACKGROUNDTASKHOST":              //BackgroundTaskHost
                case "MICROSOFT.SERVICEHUB.CONTROLLER": // Microsoft.ServiceHub.Controller
                case "DOCKER DESKTOP":  //Docker Desktop
                case "MSVSMON":             // msvsmon
                case "INETMGR":            // inetmgr
                case "SMSVCHOST":           // smsvchost
                case "SNAGIT32":           // SnagIt32
                case "SNAGITEDITOR":        // SnagItEditor
                case "VBCSCOMPILER":        //VBCSCompiler
                case "SERVICEHUB.DATAWAREHOUSEHOST"://ServiceHub.DataWarehouseHost: ServiceHub.DataWarehouseHost
                case "IISCONFIGHELPER": // IISConfigHelper
                case "SERVERMANAGER":
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the node on the worker thread and adds it only through Invoke. Image 11 marks a
        /// process with an existing configuration file; image 2 marks the rest.
        /// </summary>
        private void AddNode(TreeNode runningProcessNode, Process proc)
        {
            var appEntry = new AppPoolItemEntry
            {
                Name = proc.ProcessName,
                AppType = AppType.EXE,
                FilePath = proc.MainModule.FileName
            };

            appEntry.WebGardenCount = 1;
            var node = new TreeNode
            {
                Text = appEntry.Name,
                Tag = appEntry
            };

            if (File.Exists(_getAriesConfFilePathFunc.Invoke(appEntry)))
            {
                node.NodeFont = _boldFont;
                node.ImageIndex = 11;
                node.SelectedImageIndex = 11;
            }
            else
            {
                node.NodeFont = _normalFont;
                node.ImageIndex = 2;
                node.SelectedImageIndex = 2;
            }

            Program.MainForm?.Invoke(new WaitCallback((object obj) =>
            {
                runningProcessNode.Nodes.Add(node);
            }), Program.MainForm);
        }
    }
}
