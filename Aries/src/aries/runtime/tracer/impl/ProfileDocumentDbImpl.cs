using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using aries.control;
using aries.core;
using aries.lang.profile;
using aries.runtime.tracer.adapter;
using aries.util;

namespace aries.runtime.tracer.impl
{
	/// <summary>
	/// Document-database calls traced the way ProfileSQLImpl traces SQL: each call is a PiSql whose
	/// text is the operation and the collection ("READ shop.orders"), with the filter or document
	/// as its parameter; a cursor's reads are counted as a fetch.
	/// </summary>
	public static class ProfileDocumentDbImpl
	{
		public static object MongoDBQueryStart(object collection, string operation, object detail)
		{
			try
			{
				if (!ConfValue.s_enable_sql_trace) return null;
				ActiveObject o = InterceptionIndirect.GetActiveObjectInstance();
				if (o == null || o.ignore_db_trace || collection == null) return null;

				string text = operation + " " + GetCollectionName(collection);
				o.status = ActiveObjectStatus.PROFILER_DB_QUERY;
				PiSql pi = new PiSql(o)
				{
					SCpu = ProfileSQLImpl.getDBThreadCpuTime(o.start_cpu),
					executeMethod = 5,
				};
				pi.key = AriesCRC32.hash(text);
				AgentText.addSql(pi.key, text);
				if (detail != null)
				{
					pi.boundParameters.Add(new BoundParameter("1", detail.ToString(), BoundParameterTypeDef.STRING, -1, -1, false));
				}

				o.sql = text;
				o.sqlCall = pi;
				o.sql_hash = pi.key;
				o.sql_start_time = pi.STime;
				o.boundParameters = pi.boundParameters;
				o.pushProfile(pi);
				o.runningProfileNumberOrN1 = pi.pidx;
				return pi;
			}
			catch (Exception)
			{
			}
			return null;
		}

		/// <summary>
		/// A read's cursor (the return value) starts a fetch count that rsDocumentRead advances.
		/// </summary>
		public static void MongoDBQueryEnd(object context, QueryType queryType, object exception, object returnValue)
		{
			PiSql pi = context as PiSql;
			if (pi == null) return;
			try
			{
				ActiveObject o = pi.activeObject;
				Exception ex = exception as Exception;
				o.status = ActiveObjectStatus.CG_SERVICE;
				if ((queryType & QueryType.QueryMask) == QueryType.ExecuteReader && ex == null && returnValue != null)
				{
					o.status = ActiveObjectStatus.PROFILER_DATA_READING;
					o.Expando[returnValue] = new Dictionary<ExpandoEnumKey, long>
					{
						{ ExpandoEnumKey.SQL_RS_OPENTIME, o.CurrentPointTime },
						{ ExpandoEnumKey.SQL_RS_FETCH_COUNT, 0L },
						{ ExpandoEnumKey.SQL_RS_EOF, 0L },
					};
				}

				pi.Time = o.CurrentPointTime - pi.STime;
				pi.Cpu = ProfileSQLImpl.getDBThreadCpuTime(o.start_cpu, pi.SCpu);
				if (ex != null)
				{
					string err = null;
					try
					{
						err = ProfileAdapter.Method.catchError(ex);
					}
					catch
					{
					}
					ActiveObjectErrorRaiser.profileExceptionEvent(o, ErrorTypeDef.SQL_EXCEPTION, err ?? ex.ToString(), ConfValue.s_enable_sql_exception_event);
				}

				Interlocked.Increment(ref o.sql_count);
				Interlocked.Add(ref o.sql_time, pi.Time);
				o.sql_hash = 0;
				o.sqlCall = null;
				o.popProfile(pi, false);
				o.runningProfileNumberOrN1 = -1;
			}
			catch
			{
			}
		}

		/// <summary>
		/// One cursor step: true counts a batch read, false (or a disposed cursor) ends the fetch.
		/// </summary>
		public static void rsDocumentRead(ActiveObject o, object cursor, Exception ex, bool hasNext)
		{
			ProfileSQLImpl.rsNextRead(o, cursor, ex, hasNext);
		}

		/// <summary>
		/// The filter of a find operation (its Filter property), as text; null when it has none.
		/// </summary>
		public static object GetMongoDBFilter(object operation)
		{
			if (operation == null) return null;
			try
			{
				PropertyInfo filter = operation.GetType().GetProperty("Filter");
				return filter?.GetValue(operation, null)?.ToString();
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// "database.collection" from the collection's CollectionNamespace, else its type name.
		/// </summary>
		private static string GetCollectionName(object collection)
		{
			object ns = collection.GetType().GetProperty("CollectionNamespace")?.GetValue(collection, null);
			return ns?.GetType().GetProperty("FullName")?.GetValue(ns, null) as string ?? collection.GetType().Name;
		}
	}
}
