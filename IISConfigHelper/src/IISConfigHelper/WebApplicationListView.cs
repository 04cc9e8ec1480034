/*
 * A DataGridView that lists web applications with a check box, start and end instance IDs, an
 * editable display name and a path, and raises ItemChecked when ticks change. ShowAppList fills
 * the rows from ItemEntry objects, and unless autoSelect is set it takes ticks and display names
 * from the conf's appList_webApp list. Each ticked row gets a block of webGardenCount consecutive
 * IDs. RecalcInstanceId reassigns those blocks after ticks change, and SelectedWebApps rebuilds
 * strings from the ticked rows. The row Tag and the End Id and Name cell Tags carry the data these
 * members read back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using aries.Agent.Util;
using Microsoft.Web.Administration;

namespace IISConfigHelper
{
    public class WebApplicationListView : DataGridView
    {
        /// <summary>
        /// Column indexes after the check box column is inserted at 0; the Path column at index 4
        /// has no field.
        /// </summary>
        private int _startIdIndex;
        private int _endIdIndex;
        private int _nameIndex;

        public WebApplicationListView()
        {
            this.AllowUserToAddRows = false;
            // ColumnCount 4 creates the text columns, which the check box insert below shifts to
            // indexes 1 through 4.
            this.ColumnCount = 4;
            this.ShowEditingIcon = false;
            this.RowHeadersVisible = false;

            this.CurrentCellDirtyStateChanged += new EventHandler(WebApplicationListView_CurrentCellDirtyStateChanged);
            this.CellValueChanged += new DataGridViewCellEventHandler(WebApplicationListView_CellValueChanged);
            this.CellContentClick += new DataGridViewCellEventHandler(WebApplicationListView_CellContentClick);

            DataGridViewCheckBoxColumn checkboxCol = new DataGridViewCheckBoxColumn();
            checkboxCol.Name = "";
            checkboxCol.Width = 25;
            this.Columns.Insert(0, checkboxCol);

            this.Columns[1].Name = "Start Id";
            this.Columns[1].Width = 50;
            this.Columns[1].ReadOnly = true;
            _startIdIndex = 1;
            this.Columns[2].Name = "End Id";
            this.Columns[2].Width = 50;
            this.Columns[2].ReadOnly = true;
            _endIdIndex = 2;
            this.Columns[3].Name = "Name";
            this.Columns[3].Width = 120;
            _nameIndex = 3;
            this.Columns[4].Name = "Path";
            this.Columns[4].Width = 300;
            this.Columns[4].ReadOnly = true;
        }

        /// <summary>
        /// A tick only marks the cell dirty. Committing at once raises CellValueChanged, so
        /// ItemChecked can fire both here and from that handler for one tick.
        /// </summary>
        void WebApplicationListView_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            if (this.CurrentCell is DataGridViewCheckBoxCell)
            {
                this.CommitEdit(DataGridViewDataErrorContexts.Commit);
                this.OnItemChecked();
            }
        }

        /// <summary>
        /// A committed check box value also tells of a tick.
        /// </summary>
        void WebApplicationListView_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Header events carry RowIndex -1 and are ignored; only the check box column counts.
            if (e.RowIndex >= 0 && e.ColumnIndex == 0)
            {
                this.OnItemChecked();
            }
        }

        /// <summary>
        /// Mono's grid keeps a clicked check box in edit mode without a dirty state change; ending
        /// the edit commits the tick at once.
        /// </summary>
        void WebApplicationListView_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0 && e.ColumnIndex == 0)
            {
                this.EndEdit();
            }
        }

        /// <summary>
        /// Returns one string per ticked row: the row Tag (root path, start ID, end ID), a comma,
        /// then the display name. The name is left empty when it is blank or still equals the
        /// default name kept in the Name cell's Tag, so only renamed entries carry one; a Tag
        /// "/shop,5,6" with an unchanged name gives "/shop,5,6,".
        /// </summary>
        public List<string> SelectedWebApps
        {
            get
            {
                List<string> stringList = new List<string>();
                    
                // Retrieve row properties
                foreach (DataGridViewRow row in this.Rows)
                {                    
                    // The cast to bool holds because ShowAppList stores a bool in the check box
                    // cell.
                    if ((bool)row.Cells[0].FormattedValue)
                    {
                        string name = row.Cells[this._nameIndex].Value as string;
                        string nameTag = row.Cells[this._nameIndex].Tag as string;
                        if (String.IsNullOrEmpty(name) || name == nameTag)
                        {
                            name = "";
                        }

                        stringList.Add(String.Format("{0},{1}", row.Tag, name));
                    }
                }
                return stringList;
            }
        }
        /// <summary>
        /// Ticks each row whose End Id cell Tag is true. ShowAppList only adds application rows and
        /// sets that Tag to true, so every row it adds gets ticked.
        /// </summary>
        internal void AutoSelect()
        {           
            // Retrieve row properties
            foreach (DataGridViewRow row in this.Rows)
            {
                if (row.Cells[this._endIdIndex].Tag != null)
                {
                    row.Cells[0].Value = (bool)row.Cells[this._endIdIndex].Tag;
                }
            }
        }

        public event EventHandler ItemChecked;
        protected virtual void OnItemChecked()
        {
            if (this.ItemChecked != null)
            {
                this.ItemChecked(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Rebuilds all rows from list in order and skips entries that are not applications. A
        /// ticked row shows baseId through baseId + webGardenCount - 1, and an unticked row shows
        /// empty IDs.
        /// </summary>
        internal void ShowAppList(int baseId, int webGardenCount, List<ItemEntry> list, bool autoSelect, JavaProperties conf)
        {
            this.Rows.Clear();
            foreach (ItemEntry entry in list)
            {
                List<string> columnList = new List<string>();
                if (entry.IsApplication)
                {
                    bool isEnabled = false;
                    if (autoSelect)
                    {
                        // With autoSelect every row starts ticked, since only applications reach
                        // this branch.
                        isEnabled = entry.IsApplication; // Application and not webgardens.
                    }
                    else
                    {
                        isEnabled = IsEnabled(conf, entry.AppRootPath);
                    }
                    columnList.Add(isEnabled.ToString());

                    string startBaseId = (isEnabled) ? baseId.ToString() : "";
                    columnList.Add(startBaseId);

                    string endBaseId = (isEnabled) ? (baseId + webGardenCount - 1).ToString() : "";
                    columnList.Add(endBaseId);

                    // A fourth comma field in the matching conf entry replaces the entry's Name as
                    // the display text.
                    string instanceName = GetInstanceName(conf, entry.AppRootPath);
                    if (String.IsNullOrEmpty(instanceName))
                    {
                        instanceName = entry.Name; // Default display
                    }
                    columnList.Add(instanceName);
                    columnList.Add(entry.Path);

                    // The base advances even for an unticked row, leaving its block unused. With
                    // base 10 and count 3, rows that are ticked, unticked and ticked get 10-12,
                    // none and 16-18.
                    baseId += webGardenCount;
                    int rowIndex = this.Rows.Add(columnList.ToArray());
                    // The check box holds a bool: Mono draws the text "True" unchecked, and
                    // SelectedWebApps casts its formatted value to bool.
                    this.Rows[rowIndex].Cells[0].Value = isEnabled;

                    // Set a Tag to be able to re-access the object later on.
                    this.Rows[rowIndex].Tag = String.Format("{0},{1},{2}", entry.AppRootPath, startBaseId, endBaseId); // <vdir name>,<start absolute id>,<end absolute id>
                    this.Rows[rowIndex].Cells[this._endIdIndex].Tag = entry.IsApplication; // True indicates that it is an application, false for WebGardens
                    this.Rows[rowIndex].Cells[this._nameIndex].Tag = entry.Name; // Default name
                }
            }
            this.Refresh();
        }

        /// <summary>
        /// True when an appList_webApp entry, or its part before the first comma, equals appPath
        /// exactly, with case counted. A missing list means the row starts unticked.
        /// </summary>
        private bool IsEnabled(JavaProperties conf, string appPath)
        {
            List<string> webAppList = conf.GetList("appList_webApp");
            if (webAppList == null)
                return false;
            return webAppList.Exists(delegate(string s)
            {
                int index = s.IndexOf(',');
                if (index == -1)
                {
                    return (s == appPath);
                }
                else
                {
                    return (s.Substring(0, index) == appPath);
                }
            });
        }

        /// <summary>
        /// Returns the fourth field of the first entry whose first field is appPath and that has at
        /// least four non-empty fields, otherwise an empty string. The split drops empty fields, so
        /// "/a,,,name" yields only two fields and is ignored.
        /// </summary>
        private string GetInstanceName(JavaProperties conf, string appPath)
        {
            List<string> webAppList = conf.GetList("appList_webApp");
            if (webAppList == null)
            {
                return "";
            }

            foreach (string str in webAppList)
            {
                string[] fields = str.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length >= 4)
                {
                    if (fields[0] != appPath)
                        continue;
                    return fields[3];
                }
            }
            return "";
        }

        /// <summary>
        /// Recomputes IDs and row Tags from the current ticks and pairs rows with appList by
        /// position, so appList must hold the same application entries in the same order as the
        /// rows. Only ticked rows advance startId, so blocks are packed: start 10, count 3, ticked,
        /// unticked, ticked give 10-12, none, 13-15. A startId of -1 never advances, so every
        /// ticked row then shows -1 through count - 2.
        /// </summary>
        internal void RecalcInstanceId(int startId, int webGardenCount, List<ItemEntry> appList)
        {
            int i = 0;
            foreach (DataGridViewRow row in this.Rows)
            {
                ItemEntry entry = appList[i++];
                object cellValue =  row.Cells[0].Value;
                // Parsing the string form reads both the bool from ShowAppList and a committed
                // check box value, and null counts as unticked.
                bool isEnabled = (cellValue == null) ? false : bool.Parse(cellValue.ToString());
                string startBaseId = (isEnabled) ? startId.ToString() : "";
                row.Cells[this._startIdIndex].Value = startBaseId;
                string endBaseId = (isEnabled) ? (startId + webGardenCount - 1).ToString() : "";
                row.Cells[this._endIdIndex].Value = endBaseId;
                
                // Set a Tag to be able to re-access the object later on.
                row.Tag = String.Format("{0},{1},{2}", entry.AppRootPath, startBaseId, endBaseId); // <vdir name>,<start absolute id>,<end absolute id>
                
                if (startId != -1)
                {
                    if (isEnabled)
                    {
                        startId += webGardenCount;
                    }
                }
            }
        }

        internal void ClearList()
        {
            this.Rows.Clear();
        }
    }
}
