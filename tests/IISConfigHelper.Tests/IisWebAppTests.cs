using System.Windows.Forms;
using aries.Agent.Util;
using Xunit;

namespace IISConfigHelper.Tests
{
    /// <summary>
    /// The stand-in IIS layout becomes the tree; a pool's web applications get ids from its
    /// web-garden count; saving writes appList_webApp through the conf.
    /// </summary>
    public class IisWebAppTests : IDisposable
    {
        /// <summary>
        /// This temp file holds the IIS layout, and IIS_LAYOUT_FILE points the program at it.
        /// </summary>
        private readonly string _layout = Path.GetTempFileName();
        private readonly string _shopConf = MainForm.GetAriesConfFilePath(new AppPoolItemEntry { Name = "ShopPool", AppType = AppType.IIS });
        private readonly string _defaultConf = MainForm.GetAriesConfFilePath(new AppPoolItemEntry { Name = "DefaultAppPool", AppType = AppType.IIS });

        public IisWebAppTests()
        {
            // Four-field lines are site id|site name|path|pool. Two-field lines are
            // pool|web-garden count, which sets how many ids each application takes: ShopPool gets
            // 2 (10-11), DefaultAppPool gets 3 (20-22).
            File.WriteAllLines(_layout, new[]
            {
                "1|Default Web Site|/|DefaultAppPool",
                "1|Default Web Site|/blog|DefaultAppPool",
                "1|Default Web Site|/shop|ShopPool",
                "1|Default Web Site|/shop/api|ShopPool",
                "2|Intranet|/admin|ShopPool",
                "DefaultAppPool|3",
                "ShopPool|2",
            });
            // This is set before RunningHelper starts the program, so the tree is built from this
            // layout.
            Environment.SetEnvironmentVariable("IIS_LAYOUT_FILE", _layout);
            Directory.CreateDirectory(Path.GetDirectoryName(_shopConf));
            // DefaultAppPool starts with no conf, so it shows as not bold and new.
            File.Delete(_defaultConf);
        }

        public void Dispose()
        {
            // Cleared so a later test does not read a layout that has been deleted.
            Environment.SetEnvironmentVariable("IIS_LAYOUT_FILE", null);
            File.Delete(_layout);
            File.Delete(_shopConf);
            File.Delete(_defaultConf);
        }

        /// <summary>
        /// The first four cells are tick, start id, end id and name. A null cell joins as empty,
        /// hence rows like "False|||shop/api".
        /// </summary>
        private static string[] Rows(DataGridView grid) =>
            grid.Rows.Cast<DataGridViewRow>().Select(r => string.Join("|", r.Cells.Cast<DataGridViewCell>().Take(4).Select(c => c.Value))).ToArray();

        [Fact]
        public void ConfiguredPool_TickRecomputesIds_SaveWritesAppListAndWarnsOfRestart()
        {
            // /shop/api is not listed: its ids are not kept free, as a tick would not keep them.
            File.WriteAllLines(_shopConf, new[]
            {
                "# shop",
                "appList_webApp = /LM/W3SVC/1/ROOT/shop,10,11,Front",
                "appList_webApp = /LM/W3SVC/2/ROOT/admin,12,13,",
                "valrebex_front_js = <script src=a.js></script>",
                "complus_trace = false",
            });

            List<string> restartKeys;
            using (var helper = new RunningHelper())
            {
                MainForm form = helper.Form;
                restartKeys = helper.Run(() =>
                {
                    TreeNode iis = form.treeView.Nodes[0];
                    TreeNode shop = iis.Nodes[1];
                    Assert.Equal(new[] { "DefaultAppPool", "ShopPool" }, iis.Nodes.Cast<TreeNode>().Select(n => n.Text));
                    Assert.Equal(new[] { "Default Web Site: /shop /shop/api", "Intranet: /admin" },
                        shop.Nodes.Cast<TreeNode>().Select(s => s.Text + ": " + string.Join(" ", s.Nodes.Cast<TreeNode>().Select(a => a.Text))));
                    // A pool with a conf is bold.
                    Assert.True(shop.NodeFont.Bold);
                    Assert.False(iis.Nodes[0].NodeFont.Bold);

                    // An application stands for its pool.
                    form.treeView.SelectedNode = shop.Nodes[1].Nodes[0];
                    // The start id comes from the ids already in the conf, here 10.
                    Assert.Equal(10, form.numericStartId.Value);
                    // Rows follow the tree order, not the conf order. An empty fourth field shows
                    // the path after ROOT/, and an unlisted application is unticked with no ids.
                    // The appList_webApp lines move into the grid and out of the text.
                    Assert.Equal(new[] { "True|10|11|Front", "False|||shop/api", "True|12|13|admin" }, Rows(form.webAppList));
                    Assert.DoesNotContain(form.textSettings.Lines, l => l.StartsWith("appList_webApp"));

                    // A tick renumbers every ticked row from the start id in row order, two ids
                    // each: 10-11, 12-13, 14-15. So admin moves from 12 to 14.
                    form.webAppList.Rows[1].Cells[0].Value = true;
                    Assert.Equal(new[] { "True|10|11|Front", "True|12|13|shop/api", "True|14|15|admin" }, Rows(form.webAppList));

                    form.textSettings.Text = form.textSettings.Text.Replace("complus_trace = false", "complus_trace = true");
                    // SaveConf returns the changed keys that need a restart.
                    return form.SaveConf();
                });
            }

            // Only complus_trace is reported; the dropped valrebex_front_js line is not.
            Assert.Equal(new[] { "complus_trace" }, restartKeys);
            // The key a saved conf must not hold is gone; the rest stays as written.
            Assert.Equal(new[]
            {
                "# shop",
                "complus_trace = true",
                "appList_webApp = /LM/W3SVC/1/ROOT/shop,10,11,Front",
                "appList_webApp = /LM/W3SVC/1/ROOT/shop/api,12,13,",
                "appList_webApp = /LM/W3SVC/2/ROOT/admin,14,15,",
            }, File.ReadAllLines(_shopConf));
        }

        [Fact]
        public void NewPool_AllTickedFromStartId_SaveCreatesConf()
        {
            using (var helper = new RunningHelper())
            {
                MainForm form = helper.Form;
                helper.Run(() =>
                {
                    TreeNode pool = form.treeView.Nodes[0].Nodes[0];
                    Assert.False(pool.NodeFont.Bold);
                    form.treeView.SelectedNode = pool;
                    // With no conf, every application is ticked and takes three ids from the start
                    // id: 20-22, then 23-25. The root path shows the site name.
                    form.numericStartId.Value = 20;
                    Assert.Equal(new[] { "True|20|22|Default Web Site", "True|23|25|blog" }, Rows(form.webAppList));
                    // Unticking renumbers the rest, so blog moves down to 20-22.
                    form.webAppList.Rows[0].Cells[0].Value = false;
                    Assert.Equal(new[] { "False|||Default Web Site", "True|20|22|blog" }, Rows(form.webAppList));
                    // A new conf reports no restart keys, and the saved pool turns bold.
                    Assert.Empty(form.SaveConf());
                    Assert.True(pool.NodeFont.Bold);
                    return 0;
                });
            }

            var conf = new JavaProperties();
            conf.load(_defaultConf);
            Assert.Equal(new[] { "/LM/W3SVC/1/ROOT/blog,20,22," }, conf.GetList("appList_webApp"));
        }
    }
}
