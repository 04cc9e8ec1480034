using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AriesService.Entity
{
    /// <summary>
    /// A snapshot of the IIS layout. Equals compares content, so two snapshots of an unchanged
    /// layout are equal.
    /// </summary>
    public class SiteInfo
    {
        private readonly List<WebSiteInfo> _sites = new List<WebSiteInfo>();

        public void Add(WebSiteInfo site)
        {
            _sites.Add(site);
        }

        /// <summary>
        /// The site whose root holds appPath, e.g. /LM/W3SVC/1/ROOT/app gives site 1 (not 10);
        /// null when no site does.
        /// </summary>
        public WebSiteInfo GetParentSite(string appPath)
        {
            return _sites.FirstOrDefault(site => site.Contains(appPath));
        }

        public override bool Equals(object obj)
        {
            var other = obj as SiteInfo;
            return other != null && _sites.SequenceEqual(other._sites);
        }

        public override int GetHashCode()
        {
            return _sites.Count;
        }

        public override string ToString()
        {
            var text = new StringBuilder();
            foreach (var site in _sites)
            {
                text.Append(site);
            }

            return text.ToString();
        }
    }
}
