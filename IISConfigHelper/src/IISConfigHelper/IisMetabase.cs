using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Web.Administration;

namespace IISConfigHelper
{
    /// <summary>
    /// Builds the IIS branch of the tree from IIS's administration API: one node per application
    /// pool, under it the sites with the applications the pool runs. Each pool has its own conf
    /// file; its web applications are the rows of the grid.
    /// </summary>
    internal class IisMetabase
    {
        /// <summary>
        /// Gives the agent conf file of an application pool, COM+ application, service or process.
        /// </summary>
        public delegate string GetAriesConfFilePathFunc(AppPoolItemEntry appPool);

        private readonly GetAriesConfFilePathFunc _getAriesConfFilePathFunc;
        private readonly Font _normalFont;
        private readonly Font _boldFont;
        // Web applications per application pool name, in the order IIS lists them.
        private readonly Dictionary<string, List<ItemEntry>> _webApps = new Dictionary<string, List<ItemEntry>>(StringComparer.OrdinalIgnoreCase);
        private readonly List<ItemEntry> _allWebApps = new List<ItemEntry>();

        public IisMetabase(Font normalFont, Font boldFont, GetAriesConfFilePathFunc getAriesConfFilePathFunc)
        {
            _normalFont = normalFont;
            _boldFont = boldFont;
            _getAriesConfFilePathFunc = getAriesConfFilePathFunc;
        }

        /// <summary>
        /// Rebuilds the child nodes of iisNode. A pool whose conf file exists is bold with image 1,
        /// otherwise image 2; sites have image 3 and applications image 4.
        /// </summary>
        internal void Populate(TreeNode iisNode)
        {
            if (iisNode == null)
                return;

            iisNode.Nodes.Clear();
            _webApps.Clear();
            _allWebApps.Clear();

            using (var serverManager = new ServerManager())
            {
                // Pools keep IIS's order; a pool that an application names but IIS does not list
                // comes last, with one worker process.
                var pools = new List<AppPoolItemEntry>();
                foreach (ApplicationPool pool in serverManager.ApplicationPools)
                {
                    pools.Add(new AppPoolItemEntry
                    {
                        Name = pool.Name,
                        AppType = AppType.IIS,
                        // maxProcesses 0 lets IIS start one process per NUMA node; it still
                        // needs an id.
                        WebGardenCount = Math.Max(1, (int)pool.ProcessModel.MaxProcesses)
                    });
                }

                var sitesOfPool = new Dictionary<string, List<KeyValuePair<string, ItemEntry>>>(StringComparer.OrdinalIgnoreCase);
                foreach (Site site in serverManager.Sites)
                {
                    // Metabase-style root of the site, e.g. site 3 gives /LM/W3SVC/3/ROOT.
                    string siteRoot = $"/LM/W3SVC/{site.Id}/ROOT";
                    foreach (Microsoft.Web.Administration.Application app in site.Applications)
                    {
                        string poolName = app.ApplicationPoolName ?? "";
                        bool isRoot = (app.Path == "/");
                        var entry = new ItemEntry
                        {
                            // The default instance name: the site for its root application,
                            // otherwise the application path without the leading slash.
                            Name = isRoot ? site.Name : app.Path.TrimStart('/'),
                            Path = site.Name + app.Path,
                            AppRootPath = isRoot ? siteRoot : siteRoot + app.Path,
                            IsApplication = true
                        };

                        if (!_webApps.ContainsKey(poolName))
                        {
                            _webApps.Add(poolName, new List<ItemEntry>());
                            sitesOfPool.Add(poolName, new List<KeyValuePair<string, ItemEntry>>());
                        }
                        _webApps[poolName].Add(entry);
                        _allWebApps.Add(entry);
                        sitesOfPool[poolName].Add(new KeyValuePair<string, ItemEntry>(site.Name, entry));

                        if (!pools.Exists(p => string.Equals(p.Name, poolName, StringComparison.OrdinalIgnoreCase)))
                        {
                            pools.Add(new AppPoolItemEntry { Name = poolName, AppType = AppType.IIS, WebGardenCount = 1 });
                        }
                    }
                }

                foreach (var appPool in pools)
                {
                    var poolNode = new TreeNode
                    {
                        Text = appPool.Name,
                        Tag = appPool
                    };

                    if (File.Exists(_getAriesConfFilePathFunc(appPool)))
                    {
                        poolNode.NodeFont = _boldFont;
                        poolNode.ImageIndex = 1;
                        poolNode.SelectedImageIndex = 1;
                    }
                    else
                    {
                        poolNode.NodeFont = _normalFont;
                        poolNode.ImageIndex = 2;
                        poolNode.SelectedImageIndex = 2;
                    }

                    if (sitesOfPool.TryGetValue(appPool.Name, out var apps))
                    {
                        foreach (var site in apps.GroupBy(a => a.Key))
                        {
                            var siteNode = new TreeNode(site.Key, 3, 3);
                            foreach (var app in site)
                            {
                                siteNode.Nodes.Add(new TreeNode(app.Value.Path.Substring(site.Key.Length), 4, 4) { Tag = app.Value });
                            }
                            poolNode.Nodes.Add(siteNode);
                        }
                    }

                    iisNode.Nodes.Add(poolNode);
                }
            }

            Trace.WriteLine("# of IIS application pools == " + iisNode.Nodes.Count);
        }

        /// <summary>
        /// The grid's rows for an application pool: its web applications, or with ListAllWebApp
        /// every web application of IIS.
        /// </summary>
        internal List<ItemEntry> GetWebApps(AppPoolItemEntry appPool)
        {
            if (CustomAppSettings.ListAllWebApp)
            {
                return new List<ItemEntry>(_allWebApps);
            }

            List<ItemEntry> webApps;
            if (_webApps.TryGetValue(appPool.Name, out webApps))
            {
                return new List<ItemEntry>(webApps);
            }
            return new List<ItemEntry>();
        }
    }
}
