// Stand-in for IIS's administration API (Microsoft.Web.Administration), which is not served as a
// package and needs IIS. It reads the sites, applications and application pools from a layout file
// named by the IIS_LAYOUT_FILE environment variable, one entry a line ('#' starts a comment):
//   siteId|siteName|/appPath|appPool     an application of a site ("/" is the site's root)
//   appPool|maxProcesses                 an application pool and its web-garden size
// With no file, there are no sites.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Web.Administration
{
	public sealed class ServerManager : IDisposable
	{
		public ServerManager()
		{
			Sites = new SiteCollection();
			ApplicationPools = new ApplicationPoolCollection();
			string file = Environment.GetEnvironmentVariable("IIS_LAYOUT_FILE");
			if (string.IsNullOrEmpty(file) || !File.Exists(file))
				return;
			foreach (string raw in File.ReadAllLines(file))
			{
				string line = raw.Trim();
				if (line.Length == 0 || line.StartsWith("#"))
					continue;
				string[] f = line.Split('|').Select(x => x.Trim()).ToArray();
				if (f.Length == 4)
				{
					long id = long.Parse(f[0]);
					Site site = Sites.FirstOrDefault(s => s.Id == id);
					if (site == null)
					{
						site = new Site(id, f[1]);
						Sites.Add(site);
					}
					site.Applications.Add(new Application(f[2], f[3]));
				}
				else if (f.Length == 2)
				{
					ApplicationPools.Add(new ApplicationPool(f[0], long.Parse(f[1])));
				}
			}
		}

		public SiteCollection Sites { get; }

		public ApplicationPoolCollection ApplicationPools { get; }

		/// <summary>
		/// Dispose does nothing in this stub; the real ServerManager releases the configuration it
		/// holds.
		/// </summary>
		public void Dispose()
		{
		}
	}

	public sealed class SiteCollection : IEnumerable<Site>
	{
		private readonly List<Site> _sites = new List<Site>();

		internal void Add(Site site) => _sites.Add(site);

		public IEnumerator<Site> GetEnumerator() => _sites.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public sealed class Site
	{
		internal Site(long id, string name)
		{
			Id = id;
			Name = name;
		}

		public long Id { get; }

		public string Name { get; }

		public ApplicationCollection Applications { get; } = new ApplicationCollection();
	}

	public sealed class ApplicationCollection : IEnumerable<Application>
	{
		private readonly List<Application> _applications = new List<Application>();

		internal void Add(Application application) => _applications.Add(application);

		public IEnumerator<Application> GetEnumerator() => _applications.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public sealed class Application
	{
		internal Application(string path, string applicationPoolName)
		{
			Path = path;
			ApplicationPoolName = applicationPoolName;
		}

		public string Path { get; }

		public string ApplicationPoolName { get; }
	}

	public sealed class ApplicationPoolCollection : IEnumerable<ApplicationPool>
	{
		private readonly List<ApplicationPool> _pools = new List<ApplicationPool>();

		internal void Add(ApplicationPool pool) => _pools.Add(pool);

		public ApplicationPool this[string name] => _pools.FirstOrDefault(p => p.Name == name);

		public IEnumerator<ApplicationPool> GetEnumerator() => _pools.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public sealed class ApplicationPool
	{
		internal ApplicationPool(string name, long maxProcesses)
		{
			Name = name;
			ProcessModel = new ApplicationPoolProcessModel { MaxProcesses = maxProcesses };
		}

		public string Name { get; }

		public ApplicationPoolProcessModel ProcessModel { get; }
	}

	public sealed class ApplicationPoolProcessModel
	{
		public long MaxProcesses { get; internal set; }
	}
}
