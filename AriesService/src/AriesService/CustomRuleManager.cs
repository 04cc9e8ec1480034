/*
 * Keeps rule configuration files in step with the IIS site layout. Initialize records the current
 * sites and applications; after that, each Run that is enabled and sees a changed layout scans
 * every .conf file under the folder. For files whose custom_id_ruleset is firstAppOnly, any
 * appList_webApp entry whose path falls under a known site is rewritten to that site's last
 * application path, and the file is saved only if its text changed. Each step, along with the
 * before and after contents, is written to the CustomRule log.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using aries.Agent.Util;

using Microsoft.Web.Administration;
using AriesService.Entity;

namespace AriesService
{
    public class CustomRuleManager
    {
        /// <summary>
        /// OldPath is the bare path taken from the entry; NewPath is the whole rewritten entry
        /// text, ids included.
        /// </summary>
        public struct PairAppPath
        {
            public string OldPath;
            public string NewPath;
        }

        /// <summary>
        /// Once SiteChanged finds a difference this holds the new layout, and UpdateId looks up
        /// parent sites in it.
        /// </summary>
        private SiteInfo _oldConfig = null;         // Old conf
        private string _confFolderPath;
        private bool _enable = false;

        /// <summary>
        /// Holds only the files rewritten by the most recent Run that got past the change check.
        /// </summary>
        private List<string> _lastModifiedConfFiles = new List<string>();
        public List<string> LastModifiedConfFiles
        {
            get { return _lastModifiedConfFiles; }
        }

        public bool Enable
        {
            set { _enable = value; }
        }

        public CustomRuleManager(string confFolderPath)
        {
            _confFolderPath = confFolderPath;
            Logger.LogIf(LogType.CustomRule, "[custom rule] " + _confFolderPath);
        }

        public void Run()
        {
            // Because of the short-circuit, SiteChanged is not called while disabled, so the
            // stored layout is not refreshed; once re-enabled, any change made since the last
            // snapshot triggers a run.
            if (!_enable || !SiteChanged())
            {
                return;
            }

            Logger.LogIf(LogType.CustomRule, "[start - custom rule]");

            _lastModifiedConfFiles.Clear();
            ApplyAllConfFiles();

            Logger.LogIf(LogType.CustomRule, "[end - custom rule]");
        }

        private void ApplyAllConfFiles()
        {
            try
            {
                // An error listing the folder ends the scan; an error in one file, such as a bad
                // number, is logged and later files are still processed.
                var confPaths = Directory.GetFiles(_confFolderPath, "*.conf", SearchOption.AllDirectories);

                foreach (var confPath in confPaths)
                {
                    try
                    {
                        var props = GetCustomRuleConf(confPath);
                        if (props != null)
                        {
                            Logger.LogIf(LogType.CustomRule, "[conf] " + confPath);
                            UpdateId(props, confPath);
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.LogIf(LogType.CustomRule, "[custom rule error] " + confPath + " : " + e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogIf(LogType.CustomRule, "[custom rule error] " + e.Message);
            }
        }

        private void UpdateId(JavaProperties props, string filePath)
        {
            // Each value has the form "path,startId[,endId]"; values that are missing or do not
            // parse are skipped.
            var values = props.GetList("appList_webApp");

            var modified = new List<PairAppPath>();

            if (values != null)
            {
                foreach (var value in values)
                {
                    var info = ParseAppListWebApp(value);
                    if (info != null)
                    {
                        // If Initialize was never called and no change has been seen, there is no
                        // layout, so nothing is matched.
                        var item = _oldConfig?.GetParentSite(info.Path);

                        if (item != null)
                        {
                            var pair = new PairAppPath();
                            pair.OldPath = info.Path;
                            // OldPath is saved before the path is replaced, so the rewrite can
                            // still find the original line.
                            info.Path = item.GetLastAppPath();
                            pair.NewPath = info.ToString();
                            modified.Add(pair);
                        }
                    }
                }
            }

            var debugText = new StringBuilder();
            debugText.AppendLine(GetStatus(values, modified, _oldConfig));
            if (modified.Count > 0)
            {
                var orgContents = File.ReadAllText(filePath);

                var text = GetChangesToConfFiles(FileContentsToLines(orgContents), modified);

                // Since every line is space-trimmed and rejoined with Environment.NewLine, a
                // change in spacing or line endings alone also counts as a modification and causes
                // the file to be written.
                var modifiedFile = (orgContents != text);
                if (modifiedFile)
                {
                    _lastModifiedConfFiles.Add(filePath);
                    File.WriteAllText(filePath, text);
                }

                // "Original/NEW" marks a file whose matches left its text unchanged, so no "[New
                // CONF]" section follows.
                debugText.AppendLine($"[Original{(modifiedFile ? "" : "/NEW")} CONF]");
                debugText.AppendLine(orgContents);
                debugText.AppendLine();

                if (modifiedFile)
                {
                    debugText.AppendLine("[New CONF]");
                    debugText.AppendLine(text);
                }
            }
            Logger.LogIf(LogType.CustomRule, debugText.ToString());
        }

        private string GetStatus(List<string> values, List<PairAppPath> modified, SiteInfo config)
        {
            var text = new StringBuilder();

            text.AppendLine($"[Target AppList]");
            if (values != null)
            {
                foreach (var value in values)
                {
                    text.AppendLine(value);
                }
            }

            text.AppendLine();
            text.AppendLine($"[Modified]");
            foreach (var pair in modified)
            {
                text.AppendLine($"{pair.OldPath} => {pair.NewPath}");
            }

            text.AppendLine();
            text.AppendLine($"[IIS Configuration]");
            text.AppendLine(config?.ToString());

            return text.ToString();
        }

        private string[] FileContentsToLines(string orgContents)
        {
            var lines = new List<string>();
            
            using (var reader = new StringReader(orgContents))
            {
                while (true)
                {
                    var line = reader.ReadLine();
                    if (line == null) break;

                    lines.Add(line);
                }
            }

            return lines.ToArray();
        }

        internal static string GetChangesToConfFiles(string[] lines, List<PairAppPath> modified)
        {
            var text = new StringBuilder();
            foreach (var line0 in lines)
            {
                // Every line is trimmed of spaces, not only the matched ones; tabs are kept.
                var line = line0.Trim(' ');
                if (line.IndexOf("appList_webApp") == 0)
                {
                    text.AppendLine(GetModifiedValue(line, modified));
                }
                else
                {
                    text.AppendLine(line);
                }
            }

            return text.ToString();
        }

        internal static string GetModifiedValue(string line, List<PairAppPath> modified)
        {
            // Example: "appList_webApp = /app,1,3" gives "appList_webApp " and " /app,1,3"; a line
            // with a second "=" yields three tokens and is kept unchanged.
            var tokens = line.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);

            if (tokens.Length != 2)
            {
                return line;
            }

            var info = ParseAppListWebApp(tokens[1].Trim(' '));

            foreach (var item in modified)
            {
                // The first pair that matches wins; if parsing returned null, no OldPath matches
                // and the line is kept unchanged.
                if (item.OldPath == info?.Path)
                {
                    // The rewritten line always uses the "key = value" spacing, whatever the
                    // original had.
                    return "appList_webApp = " + item.NewPath;
                }
            }

            return line;
        }

        internal static AppListItem ParseAppListWebApp(string appInfo)
        {
            if (string.IsNullOrEmpty(appInfo))
            {
                return null;
            }

            appInfo = appInfo.Trim(' ');
            // Empty entries are removed, so "/app,,5" gives two tokens and reads as start id 5.
            var tokens = appInfo.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            // A path without any id is not treated as an entry.
            if (tokens.Length <= 1) { return null; }

            var info = new AppListItem();
            info.Path = tokens[0].Trim(' ');
            // A non-numeric id throws here; ApplyAllConfFiles catches it for that file and moves
            // on to the next.
            info.StartId = int.Parse(tokens[1]);

            // Example: "/app,5,9" gives ids 5 to 9; "/app,5" gives 5 to 5; four or more tokens
            // also fall back to EndId = StartId.
            if (tokens.Length == 3)
            {
                info.EndId = int.Parse(tokens[2]);
            }
            else
            {
                info.EndId = info.StartId;
            }

            return info;
        }

        // return null if ruleset is not firstAppOnly
        private JavaProperties GetCustomRuleConf(string filePath)
        {
            var props = new JavaProperties();

            props.load(filePath);

            // A missing key is treated as an empty string, so such files are skipped just like
            // files with any other rule set.
            var ruleSet = props.GetAsString("custom_id_ruleset", null) ?? "";
            if (ruleSet != "firstAppOnly")
            {
                return null;
            }

            return props;
        }

        private bool SiteChanged()
        {
            var newConfig = GetListAppList();

            // The stored snapshot is replaced only when the layout differs, so repeated Runs with
            // no IIS change do no file work.
            var changed = (!newConfig.Equals(_oldConfig));

            if (changed)
            {
                _oldConfig = newConfig;
            }

            return changed;
        }

        /// <summary>
        /// Should be called before the first Run so that the startup layout alone does not trigger
        /// a rewrite.
        /// </summary>
        internal void Initialize()
        {
            _oldConfig = GetListAppList();
        }

        private SiteInfo GetListAppList()
        {
            var siteInfo = new SiteInfo();

            using (var serverManager = new ServerManager())
            {
                SiteCollection sites = null;

                try
                {
                    sites = serverManager.Sites;
                }
                catch (Exception)
                {
                    // some cases: user is not logged on, could't access registry, 
                    // fail, thought thru Task Scheduler...
                    // anyway, assume there's no site in this sitation.
                    return siteInfo;
                }

                // IIS uninstalled; we can do nothing for this situation
                if (sites == null)
                {
                    return siteInfo;
                }

                foreach (Site site in sites)
                {
                    var webSite = new WebSiteInfo();
                    webSite.Name = site.Name;

                    var path = $"/LM/W3SVC/{site.Id}/ROOT";     // e.g. /LM/W3SVC/1/ROOT
                    webSite.Id = path;

                    foreach (Application app in site.Applications)
                    {
                        // The root application "/" is skipped, so a site with no child
                        // applications adds an entry with no apps.
                        if (app.Path != "/")
                        {
                            var webApp = new WebAppInfo();
                            webApp.Name = app.Path.TrimStart('/');
                            webApp.AppPoolId = app.ApplicationPoolName;
                            // Example: site id 1 with application "/shop/api" gives Name
                            // "shop/api" and AppPath "/LM/W3SVC/1/ROOT/shop/api".
                            webApp.AppPath = $"{path}/{webApp.Name}";
                            webSite.Add(webApp);
                        }
                    }

                    siteInfo.Add(webSite);
                }
            }

            return siteInfo;
        }
    };
}
