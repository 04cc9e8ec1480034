using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using aries.@extension;
using aries.runtime.tracer;
using aries.util;

namespace aries
{
	/// <summary>
	/// Process-wide state the hooks share: who this process is, how the current transaction is
	/// found, the hashes of the fixed method texts, and counters and locks used by the hooks.
	/// </summary>
	public static class InterceptionIndirect
	{
		public delegate ActiveObject GetActiveObjectDelegate();

		/// <summary>
		/// Finds the transaction of the calling flow. Starts with the async-local and thread lookup;
		/// the ASP.NET Core proxy replaces it with its own once it is installed.
		/// </summary>
		public static GetActiveObjectDelegate GetActiveObjectInstance = AsyncLocalFacade.GetAsyncCurrentActiveObject;

		public static readonly AsyncLocal<AsyncNonHttpContextAccessor> s_asyncNonHttpContextAccessor = new AsyncLocal<AsyncNonHttpContextAccessor>();
		public static AsyncLocalProxy s_asyncNonHttpContextAccessorAsObject;

		public static readonly int ProcessId;
		public static readonly string ProcessName;
		public static readonly DateTime ProcessStartTime;

		public static readonly string ContainerId;
		public static readonly string K8sPodUid;
		public static readonly string K8sContainerName;

		/// <summary>
		/// True in the deployment process of a cloud site (ARIES_AZURE=1 and a "~" site name), which
		/// is never monitored.
		/// </summary>
		public static readonly bool IsAzureExtension;

		/// <summary>
		/// Public keys of the framework's own assemblies, keyed by the byte sum of the key; methods of
		/// assemblies signed with them are not rewritten again.
		/// </summary>
		public static readonly Dictionary<int, byte[]> NoIntercept = new Dictionary<int, byte[]>();

		public static int _dbActiveConnectionCounter;
		public static int _dbFreeConnectionCounter;
		public static bool _oracleManagedInitialized;

		public static readonly object _lock_getSystemNetSocketsSocketsocketStateCallback8neg1neg1neg1 = new object();
		public static readonly object _lock_setSystemNetSocketsSocketsocketStateCallback8neg1neg1neg1 = new object();

		// Hashes of the method texts the services and external calls are reported under; the texts
		// are sent with AgentText.addMethod under the same hash.
		public static readonly int wcfServiceHandlerCodeHash = AriesCRC32.hash("System.ServiceModel.Dispatcher.SyncMethodInvoker.Invoke(System.Object,System.Object[],System.Object)System.Object");
		public static readonly int blazorServiceHandlerCodeHash = AriesCRC32.hash("Microsoft.AspNetCore.Components.EventCallbackWorkItem.InvokeAsync<T>(System.MulticastDelegate, T)System.Threading.Tasks.Task");
		public static readonly int complusServiceHandlerCodeHash = AriesCRC32.hash("System.EnterpriseServices.RemoteServicedComponentProxy.Invoke(System.Runtime.Remoting.Messaging.IMessage)System.Runtime.Remoting.Messaging.IMessage");
		public static readonly int netRemoteServiceHandlerCodeHash = AriesCRC32.hash("System.Runtime.Remoting.Channels.BinaryServerFormatterSink.ProcessMessage(System.Runtime.Remoting.Channels.IServerChannelSinkStack,System.Runtime.Remoting.Messaging.IMessage,System.Runtime.Remoting.Channels.ITransportHeaders,System.IO.Stream,System.Runtime.Remoting.Messaging.IMessage,System.Runtime.Remoting.Channels.ITransportHeaders,System.IO.Stream)System.Runtime.Remoting.Channels.ServerProcessing");
		public static readonly int httpWebRequestHandlerCodeHash = AriesCRC32.hash("System.Net.HttpWebRequest.GetResponse()System.Net.WebResponse");
		public static readonly int systemNetMailSmtpClientSendCodeHash = AriesCRC32.hash("System.Net.Mail.SmtpClient.Send(System.Net.Mail.MailMessage)System.Void");
		public static readonly int dnsInternalGetHostByAddressCodeHash = AriesCRC32.hash("System.Net.Dns.InternalGetHostByAddress(System.Net.IPAddress,System.Bool)System.Net.IPHostEntry");
		public static readonly int sapInvokeHandlerCodeHash = AriesCRC32.hash("SAP.Middleware.Connector.RfcFunction.Invoke(SAP.Middleware.Connector.RfcDestination)System.Void");
		public static readonly int privateCoreLibTaskDelayCodeHash = AriesCRC32.hash("System.Threading.Tasks.Task.Delay(System.Int32,System.Threading.CancellationToken)System.Threading.Tasks.Task");
		public static readonly int privateCoreLibTaskRunCodeHash = AriesCRC32.hash("System.Threading.Tasks.Task.Run()System.Void");

		static InterceptionIndirect()
		{
			using (Process p = Process.GetCurrentProcess())
			{
				ProcessId = p.Id;
				ProcessName = p.ProcessName;
				try
				{
					ProcessStartTime = p.StartTime;
				}
				catch (Exception)
				{
					ProcessStartTime = DateTime.Now;
				}
			}

			string siteName = Environment.GetEnvironmentVariable("WEBSITE_IIS_SITE_NAME");
			IsAzureExtension = Environment.GetEnvironmentVariable("ARIES_AZURE") == "1"
				&& siteName != null && siteName.IndexOf('~') != -1;

			// A container's id and a pod's uid appear in the process's cgroup paths.
			try
			{
				if (File.Exists("/proc/self/cgroup"))
				{
					string cgroup = File.ReadAllText("/proc/self/cgroup");
					Match id = Regex.Match(cgroup, "[0-9a-f]{64}");
					if (id.Success) ContainerId = id.Value;
					Match pod = Regex.Match(cgroup, "pod([0-9a-f]{8}[-_][0-9a-f]{4}[-_][0-9a-f]{4}[-_][0-9a-f]{4}[-_][0-9a-f]{12})");
					if (pod.Success)
					{
						K8sPodUid = pod.Groups[1].Value.Replace('_', '-');
						K8sContainerName = Environment.GetEnvironmentVariable("HOSTNAME");
					}
				}
			}
			catch (Exception)
			{
			}

			foreach (Type t in new[] { typeof(object), typeof(Uri) })
			{
				byte[] key = t.Assembly.GetName().GetPublicKey();
				if (key == null || key.Length == 0) continue;
				int sum = 0;
				foreach (byte b in key) sum += b;
				NoIntercept[sum] = key;
			}
		}
	}
}
