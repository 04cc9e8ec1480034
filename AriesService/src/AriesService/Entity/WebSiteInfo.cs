using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AriesService.Entity
{
    /// <summary>
    /// An IIS site: Id is its metabase root path, e.g. /LM/W3SVC/1/ROOT, and its child
    /// applications are kept in the order the layout lists them.
    /// </summary>
    public class WebSiteInfo
    {
        private readonly List<WebAppInfo> _apps = new List<WebAppInfo>();

        public string Name { get; set; } = "";

        public string Id { get; set; } = "";

        public void Add(WebAppInfo app)
        {
            _apps.Add(app);
        }

        /// <summary>
        /// The path of the application listed last; a site without child applications answers
        /// its own root path.
        /// </summary>
        public string GetLastAppPath()
        {
            return _apps.Count > 0 ? _apps[_apps.Count - 1].AppPath : Id;
        }

        /// <summary>
        /// True when appPath is this site's root or lies under it; metabase paths ignore case.
        /// </summary>
        internal bool Contains(string appPath)
        {
            if (string.IsNullOrEmpty(appPath) || string.IsNullOrEmpty(Id))
            {
                return false;
            }

            return appPath.Equals(Id, StringComparison.OrdinalIgnoreCase)
                || appPath.StartsWith(Id + "/", StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            var other = obj as WebSiteInfo;
            return other != null && Name == other.Name && Id == other.Id && _apps.SequenceEqual(other._apps);
        }

        public override int GetHashCode()
        {
            return (Id ?? "").GetHashCode();
        }

        public override string ToString()
        {
            var text = new StringBuilder();
            text.AppendLine(string.Format("{0}: {1}", Name, Id));
            foreach (var app in _apps)
            {
                text.AppendLine("    " + app);
            }

            return text.ToString();
        }
    }
}
