using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using aries.Agent.Util;
using aries.control;

namespace IISConfigHelper
{
    /// <summary>
    /// The tree lists IIS application pools, COM+ applications, NT services and running .NET
    /// processes. Selecting one shows its agent conf file: for a pool the grid assigns instance ids
    /// to its web applications (appList_webApp), for the others the Start Id is inst_id; the
    /// remaining settings are edited as text.
    /// </summary>
    public partial class MainForm : Form
    {
        // Image indexes of the tree. 2 marks anything not configured yet; each branch has its own
        // image, followed by the image of a configured entry (7, 9, 11 are used by the metabase
        // classes).
        private const int ImageIis = 0;
        private const int ImageIisConfigured = 1;
        private const int ImagePending = 5;
        private const int ImageComplus = 6;
        private const int ImageComplusConfigured = 7;
        private const int ImageNTService = 8;
        private const int ImageNTServiceConfigured = 9;
        private const int ImageRunningProcess = 10;
        private const int ImageRunningProcessConfigured = 11;
        private const int ImageCount = 12;

        // Every key the agent knows, from its key definitions.
        private static readonly string[] s_knownKeys = typeof(AgentConfigDef)
            .GetFields(BindingFlags.Public | BindingFlags.Static)
            .Where(f => f.IsLiteral && f.FieldType == typeof(string))
            .Select(f => (string)f.GetRawConstantValue())
            .ToArray();

        // The helper is installed in the agent's bin folder, beside the profiler; the confs are
        // under the install folder's config, where the service looks for them too.
        private static readonly string s_confFolderPath = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "config"));

        private readonly Font _normalFont;
        private readonly Font _boldFont;
        private readonly IisMetabase _iisMetabase;
        private readonly ComplusMetabase _complusMetabase;
        private readonly NTServiceMetabase _ntServiceMetabase;
        private readonly RunningProcess _runningProcess;

        private TreeNode _iisNode;
        private TreeNode _complusNode;
        private TreeNode _ntServiceNode;
        private TreeNode _runningProcessNode;

        // The entry shown on the right, its conf as last read, and the web applications that line
        // up with the grid's rows.
        private AppPoolItemEntry _selected;
        private JavaProperties _conf = new JavaProperties();
        private List<ItemEntry> _webApps = new List<ItemEntry>();
        private bool _showing;

        public MainForm()
        {
            InitializeComponent();

            // The images are blank placeholders.
            for (int i = 0; i < ImageCount; i++)
            {
                imageList.Images.Add(new Bitmap(16, 16));
            }

            if (CustomAppSettings.IsDebug)
            {
                Trace.Listeners.Add(new ConsoleTraceListener());
            }

            _normalFont = treeView.Font;
            _boldFont = new Font(treeView.Font, FontStyle.Bold);
            var getAriesConfFilePathFunc = new IisMetabase.GetAriesConfFilePathFunc(GetAriesConfFilePath);
            _iisMetabase = new IisMetabase(_normalFont, _boldFont, getAriesConfFilePathFunc);
            _complusMetabase = new ComplusMetabase(_normalFont, _boldFont, getAriesConfFilePathFunc);
            _ntServiceMetabase = new NTServiceMetabase(_normalFont, _boldFont, getAriesConfFilePathFunc);
            _runningProcess = new RunningProcess(_normalFont, _boldFont, getAriesConfFilePathFunc);
        }

        /// <summary>
        /// config/&lt;kind&gt;/&lt;name&gt;.conf, e.g. config/iis/DefaultAppPool.conf; the kind
        /// keeps a service and a process of one name apart.
        /// </summary>
        internal static string GetAriesConfFilePath(AppPoolItemEntry appPool)
        {
            string fileName = string.Join("_", appPool.Name.Split(Path.GetInvalidFileNameChars())) + ".conf";
            return Path.Combine(s_confFolderPath, appPool.AppType.ToString().ToLowerInvariant(), fileName);
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            PopulateTree();
        }

        private void buttonRefresh_Click(object sender, EventArgs e)
        {
            PopulateTree();
        }

        /// <summary>
        /// IIS is read at once and the process scan starts in the background. The COM+ catalog and
        /// the service list are read when their branch is first opened.
        /// </summary>
        private void PopulateTree()
        {
            treeView.BeginUpdate();
            treeView.Nodes.Clear();
            _iisNode = AddBranch("IIS", ImageIis);
            _complusNode = AddBranch("COM+", ImageComplus);
            _ntServiceNode = AddBranch("NT Service", ImageNTService);
            _runningProcessNode = AddBranch("Running .NET Process", ImageRunningProcess);

            _iisMetabase.Populate(_iisNode);
            _iisNode.ExpandAll();
            _complusNode.Nodes.Add(new TreeNode("...", ImagePending, ImagePending));
            _ntServiceNode.Nodes.Add(new TreeNode("...", ImagePending, ImagePending));
            treeView.EndUpdate();

            ShowEntry(null);
            _runningProcess.Populate(_runningProcessNode);
        }

        private TreeNode AddBranch(string text, int imageIndex)
        {
            var node = new TreeNode(text, imageIndex, imageIndex) { NodeFont = _normalFont };
            treeView.Nodes.Add(node);
            return node;
        }

        private void treeView_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            // Only a branch that still holds its "..." node is read; Populate replaces that node.
            if (e.Node.Nodes.Count != 1 || e.Node.Nodes[0].ImageIndex != ImagePending)
                return;

            Cursor = Cursors.WaitCursor;
            try
            {
                if (e.Node == _complusNode)
                    _complusMetabase.Populate(_complusNode);
                else if (e.Node == _ntServiceNode)
                    _ntServiceMetabase.Populate(_ntServiceNode);
            }
            catch (Exception ex)
            {
                // e.g. the service manager cannot be opened; the branch stays empty until Refresh.
                ShowError(ex);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        private void treeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // A site or a web application stands for the application pool above it.
            TreeNode node = e.Node;
            while (node != null && !(node.Tag is AppPoolItemEntry))
                node = node.Parent;
            try
            {
                ShowEntry(node?.Tag as AppPoolItemEntry);
            }
            catch (Exception ex)
            {
                // e.g. a conf file that cannot be read
                ShowError(ex);
            }
        }

        private void ShowError(Exception e)
        {
            Trace.WriteLine(e.ToString());
            MessageBox.Show(this, e.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Reads the entry's conf and shows it; null clears the right side.
        /// </summary>
        internal void ShowEntry(AppPoolItemEntry entry)
        {
            _selected = entry;
            _conf = new JavaProperties();
            _webApps = new List<ItemEntry>();
            webAppList.ClearList();
            buttonSave.Enabled = (entry != null);

            if (entry == null)
            {
                labelTarget.Text = "Select an application pool, a COM+ application, a service or a process.";
                labelIds.Text = "";
                textSettings.Lines = new string[0];
                return;
            }

            string confPath = GetAriesConfFilePath(entry);
            string[] lines = new string[0];
            if (File.Exists(confPath))
            {
                _conf.load(confPath);
                lines = File.ReadAllLines(confPath);
            }

            labelTarget.Text = string.Format("{0}: {1}{2}{3}conf: {4}{5}", entry.AppType, entry.Name,
                string.IsNullOrEmpty(entry.FilePath) ? "" : " (" + entry.FilePath + ")", Environment.NewLine,
                confPath, File.Exists(confPath) ? "" : " (new)");
            // The keys this form writes itself are not in the text.
            textSettings.Lines = lines.Where(line => !IsWrittenByForm(entry, KeyOf(line))).ToArray();

            _showing = true;
            try
            {
                int startId = GetStartId(entry, _conf);
                if (startId >= numericStartId.Minimum && startId <= numericStartId.Maximum)
                    numericStartId.Value = startId;

                if (entry.AppType == AppType.IIS)
                {
                    // The rows line up with this list, which RecalcInstanceId relies on.
                    _webApps = _iisMetabase.GetWebApps(entry).FindAll(w => w.IsApplication);
                    // A conf that lists no web application yet starts with all of them ticked.
                    bool autoSelect = (_conf.GetList(AgentConfigDef.appList_webApp) == null);
                    webAppList.ShowAppList((int)numericStartId.Value, entry.WebGardenCount, _webApps, autoSelect, _conf);
                    // ShowAppList keeps ids free for unticked rows, a tick (and so every save)
                    // does not: the ids of a saved conf are those of RecalcInstanceId.
                    if (!autoSelect)
                        webAppList.RecalcInstanceId((int)numericStartId.Value, entry.WebGardenCount, _webApps);
                }
            }
            finally
            {
                _showing = false;
            }
            ShowIds();
        }

        /// <summary>
        /// The lowest start id of appList_webApp for a pool, inst_id for the others; 0 if the conf
        /// has none.
        /// </summary>
        private static int GetStartId(AppPoolItemEntry entry, JavaProperties conf)
        {
            if (entry.AppType != AppType.IIS)
                return conf.GetAsInteger(AgentConfigDef.inst_id, 0);

            int startId = 0;
            foreach (string webApp in conf.GetList(AgentConfigDef.appList_webApp) ?? new List<string>())
            {
                string[] fields = webApp.Split(',');
                int id;
                if (fields.Length >= 3 && int.TryParse(fields[1], out id) && (startId == 0 || id < startId))
                    startId = id;
            }
            return startId;
        }

        private void ShowIds()
        {
            if (_selected == null)
                return;
            int startId = (int)numericStartId.Value;
            labelIds.Text = (_selected.AppType == AppType.IIS)
                ? string.Format("{0} id(s) for each web application", _selected.WebGardenCount)
                : string.Format("Ids {0} - {1}", startId, startId + _selected.WebGardenCount - 1);
        }

        private void numericStartId_ValueChanged(object sender, EventArgs e)
        {
            if (_showing || _selected == null)
                return;
            if (_selected.AppType == AppType.IIS)
                webAppList.RecalcInstanceId((int)numericStartId.Value, _selected.WebGardenCount, _webApps);
            ShowIds();
        }

        private void webAppList_ItemChecked(object sender, EventArgs e)
        {
            // The rows that ShowAppList fills are not ticks.
            if (_showing || _selected == null)
                return;
            webAppList.RecalcInstanceId((int)numericStartId.Value, _selected.WebGardenCount, _webApps);
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            AppPoolItemEntry entry = _selected;
            List<string> restartKeys;
            try
            {
                restartKeys = SaveConf();
            }
            catch (Exception ex)
            {
                ShowError(ex);
                return;
            }
            if (restartKeys.Count == 0)
            {
                MessageBox.Show(this, "Saved: " + GetAriesConfFilePath(entry), Text);
                return;
            }

            string message = string.Format("Saved. These settings take effect after {0} restarts:{1}{2}",
                entry.Name, Environment.NewLine, string.Join(", ", restartKeys));
            switch (entry.AppType)
            {
                case AppType.COMPLUS:
                    if (MessageBox.Show(this, message + Environment.NewLine + "Restart the COM+ application now?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                        ComplusMetabase.Recycle(entry.Name);
                    break;
                case AppType.NTSERVICE:
                    if (MessageBox.Show(this, message + Environment.NewLine + "Restart the service now?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                        NTServiceMetabase.Recycle(entry.Name);
                    break;
                case AppType.IIS:
                    MessageBox.Show(this, message + Environment.NewLine + "Recycle the application pool.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
                default:
                    MessageBox.Show(this, message + Environment.NewLine + "Restart the process.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
            }
        }

        /// <summary>
        /// Writes the conf of the selected entry: the settings text without the keys a saved file
        /// must not hold, then the ids: appList_webApp lines "path,start,end,name" of the ticked
        /// rows for a pool, inst_id and inst_id_pool for the others. Returns the keys that changed
        /// and take effect only after a restart.
        /// </summary>
        internal List<string> SaveConf()
        {
            AppPoolItemEntry entry = _selected;
            if (entry == null)
                return new List<string>();

            var lines = new List<string>();
            foreach (string line in textSettings.Lines)
            {
                string key = KeyOf(line);
                if (key != null && (AgentConfigSaveFile.Ignore(key) || IsWrittenByForm(entry, key)))
                    continue;
                lines.Add(line);
            }

            if (entry.AppType == AppType.IIS)
            {
                foreach (string webApp in webAppList.SelectedWebApps)
                    lines.Add(AgentConfigDef.appList_webApp + " = " + webApp);
            }
            else
            {
                lines.Add(AgentConfigDef.inst_id + " = " + (int)numericStartId.Value);
                lines.Add(AgentConfigDef.inst_id_pool + " = " + entry.WebGardenCount);
            }

            string confPath = GetAriesConfFilePath(entry);
            Directory.CreateDirectory(Path.GetDirectoryName(confPath));
            File.WriteAllLines(confPath, lines);

            var saved = new JavaProperties();
            saved.load(confPath);
            List<string> restartKeys = s_knownKeys.Where(key => AgentConfigRestartDef.hasName(key) && IsChanged(_conf, saved, key)).ToList();

            MarkConfigured(treeView.SelectedNode, entry);
            // What is shown is what the file now holds.
            ShowEntry(entry);
            return restartKeys;
        }

        private static bool IsChanged(JavaProperties before, JavaProperties after, string key)
        {
            if (ConfValue.IsMultiValue(key))
                return !(before.GetList(key) ?? new List<string>()).SequenceEqual(after.GetList(key) ?? new List<string>());
            return (before.Get(key) ?? "") != (after.Get(key) ?? "");
        }

        private static bool IsWrittenByForm(AppPoolItemEntry entry, string key)
        {
            if (entry.AppType == AppType.IIS)
                return key == AgentConfigDef.appList_webApp;
            return key == AgentConfigDef.inst_id || key == AgentConfigDef.inst_id_pool;
        }

        /// <summary>
        /// The key of one conf line as JavaProperties reads it; null for comments, blank lines and
        /// lines it cannot read.
        /// </summary>
        private static string KeyOf(string line)
        {
            var props = new JavaProperties();
            try
            {
                props.ProcessLine(line, null);
            }
            catch (ArgumentException)
            {
                return null;
            }
            catch (IndexOutOfRangeException)
            {
                return null;
            }

            string key = props.Keys.FirstOrDefault();
            if (key != null)
                return key;
            // A key that may repeat is kept in the lists, which are looked up by name.
            return s_knownKeys.FirstOrDefault(k => ConfValue.IsMultiValue(k) && props.GetList(k) != null);
        }

        private void MarkConfigured(TreeNode node, AppPoolItemEntry entry)
        {
            while (node != null && node.Tag != entry)
                node = node.Parent;
            if (node == null)
                return;

            int imageIndex;
            switch (entry.AppType)
            {
                case AppType.IIS: imageIndex = ImageIisConfigured; break;
                case AppType.COMPLUS: imageIndex = ImageComplusConfigured; break;
                case AppType.NTSERVICE: imageIndex = ImageNTServiceConfigured; break;
                default: imageIndex = ImageRunningProcessConfigured; break;
            }
            node.NodeFont = _boldFont;
            node.ImageIndex = imageIndex;
            node.SelectedImageIndex = imageIndex;
        }
    }
}
