/*
 * Holds the process-wide adapter objects that other code reads through static properties. It swaps
 * the HTTP and non-HTTP service adapters for types from extension assemblies named in
 * configuration. Refresh reloads only when a session is open and the configured revision has
 * changed. LoadAdapter first resets both services to their defaults and clears the cache of loaded
 * paths, then resolves each configured name. A .dll name is loaded from the application path. Any
 * other name maps to a cached .dll under extension/temp; if that file is missing, a scheduled job
 * is queued instead.
 */
namespace aries.runtime.tracer.adapter
{
	using System;
	using System.IO;
	using System.Reflection;
	using System.Security;
	using System.Threading;
	using System.Collections.Generic;

	using aries;
	using aries.Base;
	using aries.control;
	using aries.net;
	using aries.@extension;

	public class ProfileAdapter
	{
		/// <summary>
		/// Starts at -1, so the first Refresh loads unless the configured revision also equals -1.
		/// </summary>
		private static int _adpater_revision = -1;
		/// <summary>
		/// Replaced with Interlocked.Exchange, so readers get whichever instance is current.
		/// </summary>
		private static IAdapterHttpService _httpService = new DefaultHttp();
		private static IAdapterService _nonHttpService = new DefaultService();
		private static readonly IAdapterServiceName _serviceName = new DefaultServiceName();
		private static readonly IAdapterMethod _method = new DefaultMethod();
		private static readonly IAdapterExternalCall _txcall = new DefaultExternalCall();
		private static readonly IAdapterGuid _guid = new DefaultGuid();
		private static readonly IAdapterUser _user = new DefaultUser();
		/// <summary>
		/// Maps each adapter key to the assembly path last installed for it. Every access locks the
		/// dictionary itself.
		/// </summary>
		private static readonly Dictionary<string, string> _extensionCache = new Dictionary<string, string>(); 
		
		/// <summary>
		/// Makes CompileExtensionProc runs take turns.
		/// </summary>
		private static readonly object _compileLock = new object();

		
		/// <summary>
		/// The job queued when a cached adapter .dll is missing. ThreadFunc is set to
		/// CompileExtensionProc, which expects this object as its argument.
		/// </summary>
		public class AdapterParam : aries.Base.IScheduleEventHandler
		{
			public string AdapterKey {get; set;}
			public string InterfaceName {get; set;}
			public string DllPath {get; set;}
			public string ExtensionSourcePath { get; set;}
			public ParameterizedThreadStart ThreadFunc { get; set; }
		}

		public static void Refresh()
		{
			if( NetManager.IsSessionOpened == false )
				return;
			
			if( _adpater_revision == ConfValue.s_adapter_revision )
				return;

			LoadAdapter();
		}

		public static void LoadAdapter()
		{
			try
			{
				lock(_extensionCache)
				{
					_extensionCache.Clear();
				}

				// The defaults are restored first, so an empty or failing setting leaves the
				// default in place.
				Interlocked.Exchange(ref _httpService, new DefaultHttp());
				Interlocked.Exchange(ref _nonHttpService, new DefaultService());
				Logger.info("COM004", "[LoadAdapter] Started");
				LoadCompiledInstance("adapter_http_service", ConfValue.s_adapter_http_service, typeof(IAdapterHttpService).FullName);
				LoadCompiledInstance("adapter_service", ConfValue.s_adapter_service, typeof(IAdapterService).FullName);
				Logger.info("COM004", "[LoadAdapter] Ended");
			}
			finally
			{
				// Set in finally, so a failed load is not retried until the revision changes
				// again.
				_adpater_revision = ConfValue.s_adapter_revision;
			}
		}

		public static IAdapterHttpService HttpService	{ get { return _httpService; }	}
		public static IAdapterService NonHttpService	{ get { return _nonHttpService; }	}

		public static IAdapterServiceName ServiceName	{ get { return _serviceName; }	}
		public static IAdapterMethod Method				{ get { return _method; }	}
		public static IAdapterExternalCall ExternalCall	{ get { return _txcall; }	}
		public static IAdapterGuid Guid					{ get { return _guid; }	}
		public static IAdapterUser User					{ get { return _user; }	}
		public static Dictionary<string, string> ExtensionCache { get { return _extensionCache; }	}

		public static bool IsDefined(string type, string dllPath)
		{
			lock( _extensionCache )
			{
				// True only when the key is already installed from this exact path; a different
				// path means a reload.
				if (_extensionCache.ContainsKey(type))
				{
					string loadedPath = _extensionCache[type];
					return loadedPath == dllPath;
				}
			}
			return false;
		}

		public static bool setAdapter(string type, string dllPath, object objInstance)
		{
			bool success = false;
			// An unknown key, or an instance of the wrong interface, leaves the services unchanged
			// and logs nothing.
			switch(type)
			{
				case "adapter_http_service"	:
						if (objInstance is IAdapterHttpService )
						{
							lock( _extensionCache )
							{
								_extensionCache[type] = dllPath;
							}

							Interlocked.Exchange(ref _httpService, (IAdapterHttpService) objInstance);
							success = true;
						}
						break;
				case "adapter_service" :
						if (objInstance is IAdapterService )
						{
							lock( _extensionCache )
							{
								_extensionCache[type] = dllPath;
							}

							Interlocked.Exchange(ref _nonHttpService, (IAdapterService) objInstance);
							success = true;
						}
						break;
			}

			if( success )
			{
				Logger.info("COM004", string.Format("[LoadAdapter {0}] Loaded {1}", type, dllPath));
			}

			return true;
		}

		private static void CompileExtensionProc(object parameter)
		{
			lock(_compileLock)
			{
				try
				{
					var param = parameter as AdapterParam;
					if (param == null)
						return;

					Logger.info("COM004", string.Format("[Proc-Adapter] {0}", param.ExtensionSourcePath));
					
					// Without the source file the job does nothing.
					if( !File.Exists(param.ExtensionSourcePath) )
						return;

					// If the cached .dll exists by the time the job runs, it is loaded. Otherwise
					// nothing is compiled here; only a message is logged.
					if( File.Exists(param.DllPath) )
					{
						Logger.info("COM004", string.Format("[Load-Adapter] {0}", param.DllPath));
						LoadExtensionType(param.AdapterKey, param.DllPath, param.InterfaceName);
						return;
					}

					Logger.info("COM004", "[Compile-ServiceAdapter] NOT Supported on .NET Core");
				}
				catch(Exception ee) 
				{ 
					Logger.debug("COM004", "[CompileLoad] " + ee.ToString());
				}
			}
		}

		private static bool FindNet40Mark(string srcContents)
		{
			return srcContents.IndexOf("// TargetFramework: 4.0") != -1;
		}

		internal static string GetOrLoadReferencePath(string moduleName, out int versionId)
		{
			// Looks first among the assemblies already in the domain. If none matches, it tries to
			// load the module by name and looks again. versionId stays 0 when nothing is found.
			string dllPath = GetReferencePath(moduleName, out versionId);
			if (string.IsNullOrEmpty(dllPath))
			{
				TryToLoadAssembly(moduleName);
			}
			return GetReferencePath(moduleName, out versionId);
		}

		private static void TryToLoadAssembly(string moduleName)
		{
			var asmName = new AssemblyName() { Name = moduleName };
			
			try
			{
				Assembly.Load(asmName);
			}
			catch { }
		}

		private static string GetReferencePath(string moduleName, out int versionId)
		{
			versionId = 0;
			var asms = AppDomain.CurrentDomain.GetAssemblies();

			foreach (var asm in asms)
			{
				var asmName = asm.GetName();
				if( asmName != null && asmName.Name != null && asmName.Name.Equals(moduleName, StringComparison.OrdinalIgnoreCase) )
				{
					versionId = (asmName.Version.Major << 24) | (asmName.Version.Minor << 16) | (asmName.Version.Revision << 8) | asmName.Version.Build; 
					return asm.Location;
				}
			}

			return null;
		}
		internal static string PreprocessScript(string sourceCode)
		{
			// Only the exact text "using valrebex." is changed; other mentions of that namespace
			// are left as they are.
			return sourceCode.Replace("using valrebex.", "using aries.");
		}

		private static void LoadCompiledInstance(string adapterKey, string adapterFileName, string interfaceName)
		{
			try
			{
				if( string.IsNullOrEmpty(adapterFileName) )
					return;

				string dllPath = adapterFileName; 
				string extensionSourcePath = "none";
				if( !Path.GetExtension(adapterFileName).EndsWith(".dll", StringComparison.OrdinalIgnoreCase) )
				{
					// A non-.dll value names a source file. Its cached .dll name includes the
					// source hash, so edited source maps to a new file.
					dllPath = ResolveExtensionCachePath(adapterFileName, out extensionSourcePath);

					if( string.IsNullOrEmpty(dllPath) || string.IsNullOrEmpty(extensionSourcePath) )
						return;

					// The cached build is missing, so a job is queued and this returns. The
					// adapter stays at its default for now.
					if( !File.Exists(dllPath) )
					{
						Logger.info("COM004", string.Format("[CompileAdapter {0}] {1} ({2})", adapterKey, dllPath, extensionSourcePath));

						var param = new AdapterParam() {
							AdapterKey = adapterKey,
							DllPath = dllPath,
							InterfaceName = interfaceName,
							ThreadFunc = CompileExtensionProc,
							ExtensionSourcePath = extensionSourcePath,
						};
						aries.Base.ScheduleEventHandler.Instance.addEvent(param);
						return;
					}
				}
				else
				{
					// A relative .dll name is resolved against the application path; Path.Combine
					// keeps an absolute name unchanged.
					dllPath = Path.Combine(ApplicationConfiguration.ApplicationPath, dllPath);
				}

				LoadExtensionType(adapterKey, dllPath, interfaceName);
			}
			catch { }
		}

		private static void LoadExtensionType(string adapterKey, string orgAsmPath, string interfaceName)
		{
			try
			{
				Logger.info("COM004", string.Format("[LoadExtensionType {0}] {1}", adapterKey, orgAsmPath));
				if( !File.Exists(orgAsmPath) )
				{
					Logger.info("COM004", string.Format("[File Not Found] {0}", orgAsmPath));
					return;
				}

				// Skips the reload when this key was already installed from the same file.
				if( IsDefined(adapterKey, orgAsmPath) )
				{
					Logger.info("COM004", string.Format("[AlreadyLoadedExtensionType {0}] {1}", adapterKey, orgAsmPath));
					return;
				}

				Assembly asm = null;
				try
				{
					asm = Assembly.LoadFile(orgAsmPath);
				}
				catch (Exception ee)
				{
					Logger.debug("COM004", string.Format("[LoadFileFailed] {0} {1}", orgAsmPath, ee.Message));
					return;
				}
				if (asm == null)
				{
					Logger.info("COM004", string.Format("[LoadFileFailed] {0}", orgAsmPath));
					return;
				}

				// Only assemblies marked with AllowPartiallyTrustedCallers are accepted.
				if( !HasAssemblyAttribute(asm) )
				{
					Logger.info("COM004", "[InvalidAssembly] No APTCA");
					return;
				}

				// If the found type has no public parameterless constructor, GetConstructor gives
				// null and the Invoke below throws, which is logged as AN008.
				Type instanceType = GetInterfaceImplType(asm, interfaceName);
				if (instanceType == null)
				{
					Logger.info("COM004", string.Format("[InvalidExtensionType] NOT FOUND - {0}", interfaceName));
					return;
				}

				object instance = null;
				try
				{
					instance = instanceType.GetConstructor(Type.EmptyTypes).Invoke(null);
					Logger.info("COM004", string.Format("[Loaded] {0}", instanceType.FullName));
				}
				catch (Exception e1)
				{
					Logger.error("AN008", e1.ToString());
					return;
				}

				setAdapter(adapterKey, orgAsmPath, instance);
			}
			catch (Exception e)
			{
				Logger.error("AN009", e.ToString());
			}
		}

		public static Type GetInterfaceImplType(Assembly asm, string interfaceName)
		{
			Type instanceType = null;

			// If GetTypes throws, the outer catch in LoadExtensionType logs it as AN009.
			var types = asm.GetTypes();

			foreach (var t in types)
			{
				bool found = false;
				var faces = t.GetInterfaces();
				foreach (var f in faces)
				{
					// Matched by full name, not type identity, so the interface still matches when
					// its type comes from another loaded copy. The first match in assembly order
					// wins.
					if (f.FullName == interfaceName)
					{
						instanceType = t;
						found = true;
						break;
					}
				}

				if (found)
				{
					break;
				}
			}
			return instanceType;
		}

		private static bool HasAssemblyAttribute(Assembly asm)
		{
			var attrbiutes = asm.GetCustomAttributes(false);
			foreach (var attr in attrbiutes)
			{
				if (attr is AllowPartiallyTrustedCallersAttribute)
				{
					return true;
				}
			}
			return false;
		}

		private static string ResolveExtensionCachePath(string value, out string extensionSourcePath)
		{
			extensionSourcePath = null;

			try
			{
				// The text before the first colon is the file name, so "MyHttp.cs:opt" gives
				// "MyHttp.cs".
				string fileName = value.Split(':')[0];
				if( string.IsNullOrEmpty(fileName) )
					return string.Empty;

				string extensionPath = Path.Combine(ApplicationConfiguration.ApplicationPath, "extension");
				string targetPath = Path.Combine(extensionPath, fileName);
				if( !File.Exists(targetPath) )
				{
					Logger.info("COM004", "FileNotFound: " + targetPath);
					return string.Empty;
				}

				var text = File.ReadAllText(targetPath);

				extensionSourcePath = targetPath;

				// The cache name combines the instance id, the runtime major version, the class
				// name, this assembly's version and creation time, and hashes of the source and
				// the net instance id. Changing any of them gives a new .dll name.
				int contentHash = util.AriesCRC32.hash(text);
				string className = Path.GetFileNameWithoutExtension(targetPath);
				string productVersion = null; 
				string gacRefWriteTime = null;

				var jncoreAsm = typeof(Interception).Assembly;
				productVersion = jncoreAsm.GetName().Version.ToString();
				gacRefWriteTime = File.GetCreationTime(jncoreAsm.Location).ToString("yyyyMMdd_hhmmss");

				string tempPath = Path.Combine(extensionPath, "temp");
				// Creates extension/temp if it is missing and does nothing if it exists.
				Directory.CreateDirectory(tempPath);

				int netinstHc = util.AriesCRC32.hash(AppConfig.NetInstanceId);

				return Path.Combine(tempPath, string.Format("__jext_{0}_{1}_{2}_{3}_{4})_{5}_{6}.dll", AppConfig.InstanceId, Environment.Version.Major, className, productVersion, gacRefWriteTime, contentHash, netinstHc));
			}
			catch {}
			// Any failure gives an empty path, which makes LoadCompiledInstance return without
			// loading.
			return string.Empty;
		}
	}
}
