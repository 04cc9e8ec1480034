using System;
using aries.Base;
using aries.core;

namespace aries.runtime.tracer.adapter
{
	/// <summary>
	/// Hooks a user adapter DLL (adapter_http_service) puts around each HTTP request; DefaultHttp
	/// does nothing.
	/// </summary>
	public interface IAdapterHttpService
	{
		bool reject(Object request, Object response, Object activeObject);
		bool rejectMessage(Object request, Object response, Object activeObject);
		void start(Object request, Object response, Object activeObject);
		void end(Object request, Object response, Object activeObject, Exception t);
		void interceptServicePerformance(Object xvpoint);
	}

	/// <summary>
	/// Hooks a user adapter DLL (adapter_service) puts around each non-HTTP service.
	/// </summary>
	public interface IAdapterService
	{
		bool rboolean(Object stat);
		int rint(Object stat);
		Object rObject(Object stat);
		void start(String classMethod, Parameter args, Object activeObject);
		void end(Object rtn, Object activeObject, Exception tw);
		void interceptServicePerformance(Object xvpoint);
	}

	public interface IAdapterServiceName
	{
		string getServiceName(String classMethod, Parameter args);
	}

	public interface IAdapterMethod
	{
		String catchError(Exception t);
	}

	public interface IAdapterExternalCall
	{
		String catchError(Object rtn, Object stat, Exception thr);
		RemoteCallTypeDef getType(String classMethod, Parameter param);
	}

	public interface IAdapterGuid
	{
	}

	public interface IAdapterUser
	{
	}
}
