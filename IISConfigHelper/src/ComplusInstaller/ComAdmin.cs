/*
 * Declares a managed view of the COM+ administration catalog: three option enums and the
 * ICOMAdminCatalog interface, which the runtime binds to a native COM object through the interface
 * identifier in its Guid attribute. Strings cross the boundary as BSTRs, lists cross as SAFEARRAYs
 * of VARIANTs held in System.Array, and collection results come back as late-bound IDispatch
 * objects. Calls made through this interface reach native methods by their slot order as declared
 * here, and the DispId values serve callers that use late binding.
 */
using System;
using System.Runtime.InteropServices;

namespace ComplusInstaller
{
	public enum COMAdminActivationOptions
	{
		COMAdminActivationInproc = 0x0,
		COMAdminActivationLocal = 0x1,
	}

	/// <summary>
	/// InstallApplication takes its options as a plain int, so a value from this enum must be cast
	/// to int before it is passed as lOptions.
	/// </summary>
	public enum COMAdminApplicationInstallOptions
	{
		COMAdminInstallNoUsers = 0x0,
		COMAdminInstallUsers = 0x1,
		COMAdminInstallForceOverwriteOfFiles = 0x2,
	}

	/// <summary>
	/// Zero means the component is not in use, and each of the other five values names the place
	/// where a use was found.
	/// </summary>
	public enum COMAdminInUse
	{
		COMAdminNotInUse = 0x0,
		COMAdminInUseByCatalog = 0x1,
		COMAdminInUseByRegistryUnknown = 0x2,
		COMAdminInUseByRegistryProxyStub = 0x3,
		COMAdminInUseByRegistryTypeLib = 0x4,
		COMAdminInUseByRegistryClsid = 0x5,
	}

	/// <summary>
	/// Because of ComImport with this Guid, casting a COM object to this interface succeeds only if
	/// the object answers QueryInterface for that identifier.
	/// </summary>
	[TypeLibType((short)4160)]
	[Guid("DD662187-DFC2-11d1-A2CF-00805FC79235")]
	[ComImport]
	public interface ICOMAdminCatalog
	{
		/// <summary>
		/// The result is marshaled as IDispatch and typed as object, so its members are reached
		/// through reflection or dynamic rather than through a typed interface.
		/// </summary>
		[return: MarshalAs(UnmanagedType.IDispatch)]
		[DispId(1)]
		object GetCollection([In] [MarshalAs(UnmanagedType.BStr)] string bstrCollName);

		[DispId(2)]
		[return: MarshalAs(UnmanagedType.IDispatch)]
		object Connect([In] [MarshalAs(UnmanagedType.BStr)] string bstrCatalogServerName);

		[DispId(3)]
		int MajorVersion
		{
			[DispId(3)]
			get;
		}

		[DispId(4)]
		int MinorVersion
		{
			[DispId(4)]
			get;
		}

		/// <summary>
		/// The query goes in by reference as a SAFEARRAY of VARIANTs, so every element of the Array
		/// must be a value the marshaler can turn into a VARIANT, such as a string or a boxed
		/// number.
		/// </summary>
		[return: MarshalAs(UnmanagedType.IDispatch)]
		
		[DispId(5)]
		object GetCollectionByQuery([In] [MarshalAs(UnmanagedType.BStr)] string bstrCollName, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] [In] ref Array ppsaVarQuery);

		[DispId(6)]
		void ImportComponent([In] [MarshalAs(UnmanagedType.BStr)] string bstrApplIDOrName, [In] [MarshalAs(UnmanagedType.BStr)] string bstrCLSIDOrProgID);

		[DispId(7)]
		void InstallComponent([In] [MarshalAs(UnmanagedType.BStr)] string bstrApplIDOrName, [MarshalAs(UnmanagedType.BStr)] [In] string bstrDLL, [MarshalAs(UnmanagedType.BStr)] [In] string bstrTLB, [MarshalAs(UnmanagedType.BStr)] [In] string bstrPSDLL);

		[DispId(8)]
		void ShutdownApplication([In] [MarshalAs(UnmanagedType.BStr)] string bstrApplIDOrName);

		[DispId(9)]
		void ExportApplication([MarshalAs(UnmanagedType.BStr)] [In] string bstrApplIDOrName, [MarshalAs(UnmanagedType.BStr)] [In] string bstrApplicationFile, [In] int lOptions);

		/// <summary>
		/// Only the file path lacks the Optional attribute; lOptions is sent as a 32-bit int and
		/// the other strings as BSTRs.
		/// </summary>
		[DispId(10)]
		void InstallApplication([In] [MarshalAs(UnmanagedType.BStr)] string bstrApplicationFile, [In] [MarshalAs(UnmanagedType.BStr)] [Optional] string bstrDestinationDirectory, [In] [Optional] int lOptions, [MarshalAs(UnmanagedType.BStr)] [Optional] [In] string bstrUserId, [MarshalAs(UnmanagedType.BStr)] [Optional] [In] string bstrPassword, [Optional] [MarshalAs(UnmanagedType.BStr)] [In] string bstrRSN);

		[DispId(11)]
		void StopRouter();

		[DispId(12)]
		void RefreshRouter();

		[DispId(13)]
		void StartRouter();

		/// <summary>
		/// Reserved1 and Reserved2 must stay in place, because removing or moving them would shift
		/// every later method into the wrong native slot and calls would reach the wrong native
		/// method.
		/// </summary>
		[DispId(14)]
		void Reserved1();

		[DispId(15)]
		void Reserved2();

		[DispId(16)]
		void InstallMultipleComponents([In] [MarshalAs(UnmanagedType.BStr)] string bstrApplIDOrName, [In] [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] ref Array ppsaVarFileNames, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] [In] ref Array ppsaVarCLSIDs);

		/// <summary>
		/// The file names go in by reference, while the four out arrays are created on the native
		/// side and handed back as new SAFEARRAYs.
		/// </summary>
		[DispId(17)]
		void GetMultipleComponentsInfo([In] [MarshalAs(UnmanagedType.BStr)] string bstrApplIDOrName, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] [In] ref Array ppsaVarFileNames, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] out Array ppsaVarCLSIDs, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] out Array ppsaVarClassNames, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] out Array ppsaVarFileFlags, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] out Array ppsaVarComponentFlags);

		[DispId(18)]
		void RefreshComponents();

		[DispId(19)]
		void BackupREGDB([MarshalAs(UnmanagedType.BStr)] [In] string bstrBackupFilePath);

		[DispId(20)]
		void RestoreREGDB([MarshalAs(UnmanagedType.BStr)] [In] string bstrBackupFilePath);

		/// <summary>
		/// Every result comes back through out parameters: two BSTR strings, two booleans and a
		/// SAFEARRAY of file names.
		/// </summary>
		[DispId(21)]
		void QueryApplicationFile([MarshalAs(UnmanagedType.BStr)] [In] string bstrApplicationFile, [MarshalAs(UnmanagedType.BStr)] out string pbstrApplicationName, [MarshalAs(UnmanagedType.BStr)] out string pbstrApplicationDescription, out bool pbHasUsers, out bool pbIsProxy, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] out Array ppsaVarFileNames);

		[DispId(22)]
		void StartApplication([MarshalAs(UnmanagedType.BStr)] [In] string bstrApplIDOrName);

		[DispId(23)]
		int ServiceCheck([In] int lService);

		[DispId(24)]
		void InstallMultipleEventClasses([In] [MarshalAs(UnmanagedType.BStr)] string bstrApplIDOrName, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] [In] ref Array ppsaVarFileNames, [In] [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] ref Array ppsaVarCLSIDs);

		[DispId(25)]
		void InstallEventClass([MarshalAs(UnmanagedType.BStr)] [In] string bstrApplIDOrName, [MarshalAs(UnmanagedType.BStr)] [In] string bstrDLL, [MarshalAs(UnmanagedType.BStr)] [In] string bstrTLB, [MarshalAs(UnmanagedType.BStr)] [In] string bstrPSDLL);

		[DispId(26)]
		void GetEventClassesForIID([In] [MarshalAs(UnmanagedType.BStr)] string bstrIID, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] out Array ppsaVarCLSIDs, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] out Array ppsaVarProgIDs, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] out Array ppsaVarDescriptions);

	}
}
