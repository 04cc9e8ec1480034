/*
 * Wraps intercepted data-access, logging, remote-call and HTTP methods in static before/after hook
 * pairs, so that their timing, results and errors reach the profiling layer. A _Preprocess method
 * runs first and returns a context object, mostly built by ProfileSQLImpl, ProfileDocumentDbImpl
 * or ProfileMessageImpl from the calling thread's ActiveObject. The paired _Postprocess gets that
 * object back and closes the measurement with the exception and return value. Hooks that only
 * observe completion, such as reader Read and Dispose, return null from Preprocess. Asynchronous
 * MongoDB hooks defer their end record to a Task continuation. Pool hooks keep connection counts
 * through DBCManager callbacks and shared Interlocked counters.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using System.Web.Caching;
using System.Xml.Serialization;
using System.Security;
using System.Collections;
using System.Diagnostics;


using aries.Base;
using aries.control;
using aries.core;
using aries.lang.profile;
using aries.runtime;
using aries.runtime.tracer;
using aries.runtime.tracer.impl;
using aries.extension;
using System.Runtime.CompilerServices;

namespace aries
{
    using System.Threading.Tasks;

    public partial class Interception
    {
        /// <summary>
        /// InterSystems Cache ExecuteScalar処理（開始時)
        /// </summary>
        /// <param name="thisObject">コマンドインスタンス</param>
        /// <param name="_0">処理有無を制御するフラグ</param>
        /// <returns>応答時間警告判定用コンテキスト</returns>
        public static object InterSystemsCacheExecuteScalar2000_Preprocess(object thisObject, ref bool _0)
        {
            // Fetches the profiling state of the calling thread, so the query start is recorded
            // against the thread that issued the command.
            ActiveObject currentThread = InterceptionIndirect.GetActiveObjectInstance();
            // The InterSystemsCache hooks pass DataProviderType.Unknown, while the Oracle hooks
            // further down pass DataProviderType.Oracle. The returned context is what the paired
            // _Postprocess receives as objContext. The flag _0 is never assigned.
            return ProfileSQLImpl.queryStart(currentThread, DataProviderType.Unknown, thisObject);
        }


        /// <summary>
        /// InterSystems Cache ExecuteScalar処理（終了時)
        /// </summary>
        /// <param name="thisObject">コマンドインスタンス</param>
        /// <param name="objContext">応答時間警告判定用コンテキスト</param>
        /// <param name="exception">発生例外情報</param>
        /// <param name="returnValue">戻り値</param>
        public static void InterSystemsCacheExecuteScalar2000_Postprocess(object thisObject, object objContext, object exception, object returnValue)
        {
            // returnValue is not forwarded, so queryEnd gets null as the result here, unlike the
            // reader hooks. The exception is narrowed with as, so any object that is not an
            // Exception reaches queryEnd as null.
            ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception, QueryType.ExecuteScalar, null);
        }
        /// <summary>
        /// InterSystems Cache ExecuteReader処理（開始時)
        /// </summary>
        /// <param name="thisObject">コマンドインスタンス</param>
        /// <param name="bEndProcess">処理有無を制御するフラグ</param>
        /// <returns>応答時間警告判定用コンテキスト</returns>
        public static object InterSystemsCacheExecuteReaderDefault4000_Preprocess(object thisObject, ref bool bEndProcess)
        {
            // The no-argument ExecuteReader overload starts its measurement exactly as the
            // ExecuteScalar hook does; only the end call differs.
            ActiveObject currentThread = InterceptionIndirect.GetActiveObjectInstance();
            return ProfileSQLImpl.queryStart(currentThread, DataProviderType.Unknown, thisObject);
        }

        /// <summary>
        /// InterSystems Cache ExecuteReader処理（終了時)
        /// </summary>
        /// <param name="thisObject">コマンドインスタンス</param>
        /// <param name="objContext">応答時間警告判定用コンテキスト</param>
        /// <param name="exception">発生例外情報</param>
        /// <param name="returnValue"> 戻り値ため、開放せず保持する。</param>
        public static void InterSystemsCacheExecuteReaderDefault4000_Postprocess(object thisObject, object objContext, object exception, object returnValue)
        {
            // The data reader returned by ExecuteReader is handed to queryEnd together with
            // QueryType.ExecuteReader. This hook only passes it on and never disposes it, so the
            // caller still owns the reader.
            ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception, QueryType.ExecuteReader, returnValue);
        }
        /// <summary>
        /// InterSystems Cache ExecuteReader処理（開始時)
        /// </summary>
        /// <param name="thisObject">コマンドインスタンス</param>
        /// <param name="bEndProcess">処理有無を制御するフラグ</param>
        /// <param name="arg3">CommandBehavior</param>
        /// <returns>応答時間警告判定用コンテキスト</returns>
        public static object InterSystemsCacheExecuteReader4000_Preprocess(object thisObject, ref bool bEndProcess, CommandBehavior arg3)
        {
            // arg3, the CommandBehavior, is unused: the start record is the same whichever
            // behavior the caller requested.
            ActiveObject currentThread = InterceptionIndirect.GetActiveObjectInstance();
            return ProfileSQLImpl.queryStart(currentThread, DataProviderType.Unknown, thisObject);
        }


        /// <summary>
        /// InterSystems Cache ExecuteReader処理（終了時)
        /// </summary>
        /// <param name="thisObject">コマンドインスタンス</param>
        /// <param name="objContext">応答時間警告判定用コンテキスト</param>
        /// <param name="exception">発生例外情報</param>
        /// <param name="returnValue"> 戻り値ため、開放せず保持する。</param>
        public static void InterSystemsCacheExecuteReader4000_Postprocess(object thisObject, object objContext, object exception, object returnValue)
        {
            // Same end step as the default overload: the returned reader goes to queryEnd with
            // QueryType.ExecuteReader.
            ProfileSQLImpl.queryEnd(objContext, thisObject, exception as Exception, QueryType.ExecuteReader, returnValue);
        }

        /// <summary>
        /// InterSystems Cache DataReaderのRead処理（終了時）
        /// </summary>
        /// <param name="thisObject">DataReaderインスタンス</param>
        /// <param name="context">実行パフォーマンス警告判定用コンテキスト</param>
        /// <param name="exception">発生例外情報</param>
        /// <param name="returnValue">true:読込みあり、false:読込みなし</param>
        public static void InterSystemsCacheDataReaderRead4000_Postprocess(object thisObject, object context, object exception, bool returnValue)
        {
            // Read has no start measurement, because its Preprocess returns null, so context is
            // null here and goes unused; only the bool result of Read matters.
            ActiveObject currentThread = InterceptionIndirect.GetActiveObjectInstance();
            // The exception argument is not forwarded: rsNextRead receives null in its place and
            // the bool result, which is true when a row was read.
            ProfileSQLImpl.rsNextRead(currentThread, thisObject, null, returnValue);
        }
        /// <summary>
        /// InterSystems Cache DataReaderのRead処理（開始時）
        /// </summary>
        /// <param name="thisObject">DataReaderインスタンス</param>
        /// <param name="bEndProcess">処理有無を制御するフラグ</param>
        /// <returns>実行時パフォーマンス警告判定コンテキスト情報</returns>
        public static object InterSystemsCacheDataReaderRead4000_Preprocess(object thisObject, ref bool bEndProcess)
        {
            // Returns null because Read is only observed on completion. Like every hook in this
            // class, it leaves the ref flag bEndProcess unassigned.
            return null;
        }

        /// <summary>
        /// InterSystems Cache DataReaderのDispose処理（開始時）
        /// </summary>
        /// <param name="thisObject">DataReaderインスタンス</param>
        /// <returns>実行時パフォーマンス警告判定コンテキスト情報</returns> 
        public static object InterSystemsCacheDataReaderDispose4000_Preprocess(object thisObject, ref bool bEndProcess, bool arg1)
        {
            // Dispose is also only observed after it returns; bEndProcess and arg1 are unused.
            return null;
        }

        /// <summary>
        /// InterSystems Cache DataReaderのDispose処理（終了時）
        /// </summary>
        /// <param name="thisObject">DataReaderインスタンス</param>
        /// <param name="context">実行時パフォーマンス警告判定コンテキスト情報</param>
        /// <param name="exception">発生例外情報</param>
        public static void InterSystemsCacheDataReaderDispose4000_Postprocess(object thisObject, object context, object exception)
        {
            // The exception is not checked, so rsCloseEnd runs with the thread and reader instance
            // whether or not Dispose threw.
            ActiveObject currentThread = InterceptionIndirect.GetActiveObjectInstance();
            ProfileSQLImpl.rsCloseEnd(currentThread, thisObject);
        }


        #region log4net用
        /// <summary>
        /// Shared start hook behind every log4net level wrapper below: title names the level, arg1
        /// is the logged message object, and the result is a timed message that later comes back to
        /// log4net_Postprocess as msg.
        /// </summary>
        public static object log4net_Preprocess(string title, object arg1)
        {
            // arg1 as string yields null for any message object that is not a string.
            // truncateWithEllipsis is an extension method, so it is still invoked on that null.
            // The length limit comes from ConfValue.s_profile_method_parameter_value_length.
            string param = (arg1 as string).truncateWithEllipsis(ConfValue.s_profile_method_parameter_value_length);
            // Builds the label as title, a spaced hyphen and the shortened text, e.g.
            // "log4net.warn - " followed by the message. startTimeMessage records it for the
            // current thread and returns the message object used as context.
            return ProfileMessageImpl.startTimeMessage(InterceptionIndirect.GetActiveObjectInstance(), title + " - " + param);
        }
        /// <summary>
        /// Same as log4net_Preprocess, except that the message of the exception passed to the
        /// logging call is appended in parentheses.
        /// </summary>
        public static object log4netWithException_Preprocess(string title, object arg1, Exception arg2)
        {
            string param = (arg1 as string).truncateWithEllipsis(ConfValue.s_profile_method_parameter_value_length);
            // arg2?.Message is null when no exception was passed, and string concatenation treats
            // null as empty, so the label then ends in "()". An exception whose Message is
            // "timeout" gives a label ending "(timeout)".
            return ProfileMessageImpl.startTimeMessage(InterceptionIndirect.GetActiveObjectInstance(), title + " - " + param + "(" + arg2?.Message + ")");
        }
        /// <summary>
        /// Common end hook for every log4net level: msg is the context from the Preprocess side, ex
        /// is the exception raised by the logging call itself.
        /// </summary>
        public static void log4net_Postprocess(object msg, object ex)
        {
            // as PiMessage yields null for any context of another type. Log timing uses
            // ConfValue.s_logtrace_threshold as its threshold instead of a query threshold.
            ProfileMessageImpl.endTimeMessage(msg as PiMessage, ex as Exception, ConfValue.s_logtrace_threshold);
        }
        /// <summary>
        /// Each level wrapper only fixes the title string and forwards; thisObject and bEndProcess
        /// are unused. Adding a level means one Preprocess with a new title and a Postprocess that
        /// calls log4net_Postprocess.
        /// </summary>
        public static object log4netInfo2000_Preprocess(object thisObject, ref bool bEndProcess, object arg1)
        {
            return log4net_Preprocess("log4net.info", arg1);
        }
        public static void log4netInfo2000_Postprocess(object thisObject, object context, object exception)
        {
            log4net_Postprocess(context, exception);
        }
        /// <summary>
        /// The WithException variants route through log4netWithException_Preprocess, so the logged
        /// exception's message becomes part of the label.
        /// </summary>
        public static object log4netInfoWithException2000_Preprocess(object thisObject, ref bool bEndProcess, object arg1, Exception arg2)
        {
            return log4netWithException_Preprocess("log4net.info", arg1, arg2);
        }
        public static void log4netInfoWithException2000_Postprocess(object thisObject, object context, object exception)
        {
            log4net_Postprocess(context, exception);
        }
        /// <summary>
        /// The error wrappers differ from the info ones only in the title, so their labels begin
        /// "log4net.error - ".
        /// </summary>
        public static object log4netError2000_Preprocess(object thisObject, ref bool bEndProcess, object arg1)
        {
            return log4net_Preprocess("log4net.error", arg1);
        }
        public static void log4netError2000_Postprocess(object thisObject, object context, object exception)
        {
            log4net_Postprocess(context, exception);
        }
        public static object log4netErrorWithException2000_Preprocess(object thisObject, ref bool bEndProcess, object arg1, Exception arg2)
        {
            return log4netWithException_Preprocess("log4net.error", arg1, arg2);
        }
        public static void log4netErrorWithException2000_Postprocess(object thisObject, object context, object exception)
        {
            log4net_Postprocess(context, exception);
        }
        public static object log4netDebug2000_Preprocess(object thisObject, ref bool bEndProcess, object arg1)
        {
            return log4net_Preprocess("log4net.debug", arg1);
        }
        public static void log4netDebug2000_Postprocess(object thisObject, object context, object exception)
        {
            log4net_Postprocess(context, exception);
        }
        public static object log4netDebugWithException2000_Preprocess(object thisObject, ref bool bEndProcess, object arg1, Exception arg2)
        {
            return log4netWithException_Preprocess("log4net.debug", arg1, arg2);
        }
        public static void log4netDebugWithException2000_Postprocess(object thisObject, object context, object exception)
        {
            log4net_Postprocess(context, exception);
        }
        public static object log4netWarn2000_Preprocess(object thisObject, ref bool bEndProcess, object arg1)
        {
            return log4net_Preprocess("log4net.warn", arg1);
        }
        public static void log4netWarn2000_Postprocess(object thisObject, object context, object exception)
        {
            log4net_Postprocess(context, exception);
        }
        public static object log4netWarnWithException2000_Preprocess(object thisObject, ref bool bEndProcess, object arg1, Exception arg2)
        {
            return log4netWithException_Preprocess("log4net.warn", arg1, arg2);
        }
        public static void log4netWarnWithException2000_Postprocess(object thisObject, object context, object exception)
        {
            log4net_Postprocess(context, exception);
        }
        /// <summary>
        /// The fatal pair follows the same pattern; each title is lower-case and starts with
        /// "log4net.", which is the prefix of every label these hooks produce.
        /// </summary>
        public static object log4netFatal2000_Preprocess(object thisObject, ref bool bEndProcess, object arg1)
        {
            return log4net_Preprocess("log4net.fatal", arg1);
        }
        public static void log4netFatal2000_Postprocess(object thisObject, object context, object exception)
        {
            log4net_Postprocess(context, exception);
        }
        public static object log4netFatalWithException2000_Preprocess(object thisObject, ref bool bEndProcess, object arg1, Exception arg2)
        {
            return log4netWithException_Preprocess("log4net.fatal", arg1, arg2);
        }
        public static void log4netFatalWithException2000_Postprocess(object thisObject, object context, object exception)
        {
            log4net_Postprocess(context, exception);
        }
        #endregion

        #region MongoDB2.7~2.8ドライバ同期系処理捕捉用処理
        /// <summary>
        /// MongoDBクエリ（InsertOne)処理（開始時)
        /// </summary>
        /// <param name="thisObject">MongoDBドライバコール対象クラスインスタンス情報(MongoCollectionImplのクエリ系メソッド）</param>
        /// <param name="bEndProcess">処理有無を制御するフラグ</param>
        /// <param name="arg1">InsertTypeCall　第一引数）</param>
        /// <param name="arg2">InsertOne　第二引数）</param>
        /// <param name="arg3">InsertOne　第三引数）</param>
        /// <returns>応答時間警告判定用コンテキスト</returns>
        public static object MongoCollectionBaseInsertOne2000_Preprocess<TDocument>(object thisObject, ref bool bEndProcess, TDocument arg1, object arg2, object arg3)
        {
            // For InsertOne the inserted document itself (arg1) is the detail passed to
            // MongoDBQueryStart under the INSERT label; arg2 and arg3 are unused.
            return ProfileDocumentDbImpl.MongoDBQueryStart(thisObject, "INSERT", arg1);
        }

      
        /// <summary>
        /// MongoDBクエリ（InsertOne)処理（終了時)
        /// </summary>
        /// <param name="thisObject">MongoDBドライバコール対象クラスインスタンス情報(MongoCollectionImplのクエリ系メソッド）</param>
        /// <param name="context">応答時間警告判定用コンテキスト</param>
        /// <param name="exception">発生例外情報</param>
        public static void  MongoCollectionBaseInsertOne2000_Postprocess(object thisObject, object context, object exception)
        {
            // Every synchronous write hook in this region ends with QueryType.ExecuteScalar and a
            // null result. Only the read hook passes QueryType.ExecuteReader and its return value.
            ProfileDocumentDbImpl.MongoDBQueryEnd(context, QueryType.ExecuteScalar, exception, null);
        }


        /// <summary>
        /// MongoDBクエリ（InsertMany)処理（開始時)
        /// </summary>
        /// <param name="thisObject">MongoDBドライバコール対象クラスインスタンス情報(MongoCollectionImplのクエリ系メソッド）</param>
        /// <param name="bEndProcess">処理有無を制御するフラグ</param>
        /// <param name="arg1">InsertManyクラスインスタンス(フィルター情報）</param>
        /// <param name="arg2">InsertManyクラスインスタンス(フィルター情報）</param>
        /// <param name="arg3">InsertManyクラスインスタンス(フィルター情報）</param>
        /// <returns>応答時間警告判定用コンテキスト</returns>
        public static object MongoCollectionBaseInsertMany2000_Preprocess<TDocument>(object thisObject, ref bool bEndProcess, IEnumerable<TDocument> arg1,  object arg2, object arg3)
        {
            // InsertMany passes null as detail rather than its document list, so nothing about the
            // documents is captured; InsertOne above passes its single document.
            return ProfileDocumentDbImpl.MongoDBQueryStart(thisObject, "INSERTMANY", null);
        }

        /// <summary>
        /// MongoDBクエリ（InsertMany)処理（終了時)
        /// </summary>
        /// <param name="thisObject">MongoDBドライバコール対象クラスインスタンス情報(MongoCollectionImplのクエリ系メソッド）</param>
        /// <param name="context">応答時間警告判定用コンテキスト</param>
        /// <param name="exception">発生例外情報</param>
        public static void MongoCollectionBaseInsertMany2000_Postprocess(object thisObject, object context, object exception)
        {
            // The exception object is passed on as is, without the as Exception narrowing the SQL
            // hooks apply.
            ProfileDocumentDbImpl.MongoDBQueryEnd(context, QueryType.ExecuteScalar, exception, null);
        }

        /// <summary>
        /// MongoDBクエリ（DeleteOne)処理（開始時)
        /// </summary>
        /// <param name="thisObject">MongoDBドライバコール対象クラスインスタンス情報(MongoCollectionImplのクエリ系メソッド）</param>
        /// <param name="bEndProcess">処理有無を制御するフラグ</param>
        /// <param name="arg1">DeleteTypeCall　第一引数）</param>
        /// <param name="arg2">DeleteOne　第二引数）</param>
        /// <param name="arg3">DeleteOne　第三引数）</param>
        /// <returns>応答時間警告判定用コンテキスト</returns>
        public static object MongoCollectionBaseDeleteOne2000_Preprocess(object thisObject, ref bool bEndProcess, object arg1, object arg2, object arg3)
        {
            // Delete, update and their many-variants pass null detail: their filter and update
            // arguments (arg1 to arg4) are not inspected.
            return ProfileDocumentDbImpl.MongoDBQueryStart(thisObject, "DELETE", null);
        }


        /// <summary>
        /// MongoDBクエリ（DeleteOne)処理（終了時)
        /// </summary>
        /// <param name="thisObject">MongoDBドライバコール対象クラスインスタンス情報(MongoCollectionImplのクエリ系メソッド）</param>
        /// <param name="context">応答時間警告判定用コンテキスト</param>
        /// <param name="exception">発生例外情報</param>
        /// <param name="returnValue"> 戻り値ため、開放せず保持する。</param>
        public static void MongoCollectionBaseDeleteOne2000_Postprocess(object thisObject, object context, object exception, object returnValue)
        {
            // The driver's result object in returnValue is dropped, and MongoDBQueryEnd receives
            // null.
            ProfileDocumentDbImpl.MongoDBQueryEnd(context, QueryType.ExecuteScalar, exception, null);
        }

        /// <summary>
        /// MongoDBクエリ（DeleteMany)処理（開始時)
        /// </summary>
        /// <param name="thisObject">MongoDBドライバコール対象クラスインスタンス情報(MongoCollectionImplのクエリ系メソッド）</param>
        /// <param name="bEndProcess">処理有無を制御するフラグ</param>
        /// <param name="arg1">DeleteManyTypeCall　第一引数）</param>
        /// <param name="arg2">DeleteMany　第二引数）</param>
        /// <param name="arg3">DeleteMany　第三引数）</param>
        /// <returns>応答時間警告判定用コンテキスト</returns>
        public static object MongoCollectionBaseDeleteMany2000_Preprocess(object thisObject, ref bool bEndProcess, object arg1, object arg2, object arg3)
        {
            // Only the label tells DeleteMany from DeleteOne in the recorded start.
            return ProfileDocumentDbImpl.MongoDBQueryStart(thisObject, "DELETEMANY", null);
        }

        /// <summary>
        /// MongoDBクエリ（DeleteMany)処理（終了時)
        /// </summary>
        /// <param name="thisObject">MongoDBドライバコール対象クラスインスタンス情報(MongoCollectionImplのクエリ系メソッド）</param>
        /// <param name="context">応答時間警告判定用コンテキスト</param>
        /// <param name="exception">発生例外情報</param>
        /// <param name="returnValue"> 戻り値ため、開放せず保持する。</param>
        public static void MongoCollectionBaseDeleteMany2000_Postprocess(object thisObject, object context, object exception, object returnValue)
        {
            ProfileDocumentDbImpl.MongoDBQueryEnd(context, QueryType.ExecuteScalar, exception, null);
        }

        /// <summary>
        /// MongoDBクエリ（UpdateOne)処理（開始時)
        /// </summary>
        /// <param name="thisObject">MongoDBドライバコール対象クラスインスタンス情報(MongoCollectionImplのクエリ系メソッド）</param>
        /// <param name="bEndProcess">処理有無を制御するフラグ</param>
        /// <param name="arg1">UpdateOneTypeCall　第一引数）</param>
        /// <param name="arg2">UpdateOne　第二引数）</param>
        /// <param name="arg3">UpdateOne　第三引数）</param>
        /// <param name="arg4">UpdateOne　第四引数）</param>
        /// <returns>応答時間警告判定用コンテキスト</returns>
        public static object MongoCollectionBaseUpdateOne2000_Preprocess(object thisObject, ref bool bEndProcess, object arg1, object arg2, object arg3, object arg4)
        {
            // UpdateOne is recorded under the UPDATE label with no detail; all four driver
            // arguments go unused.
            return ProfileDocumentDbImpl.MongoDBQueryStart(thisObject, "UPDATE", null);
        }

        /// <summary>
        /// MongoDBクエリ（UpdateOne)処理（終了時)
        /// </summary>
        /// <param name="thisObject">MongoDBドライバコール対象クラスインスタンス情報(MongoCollectionImplのクエリ系メソッド）</param>
        /// <param name="context">応答時間警告判定用コンテキスト</param>
        /// <param name="exception">発生例外情報</param>
        /// <param name="returnValue"> 戻り値ため、開放せず保持する。</param>
        public static void MongoCollectionBaseUpdateOne2000_Postprocess(object thisObject, object context, object exception, object returnValue)
        {
            ProfileDocumentDbImpl.MongoDBQueryEnd(context, QueryType.ExecuteScalar, exception, null);
        }

        /// <summary>
        /// MongoDBクエリ（UpdateMany)処理（開始時)
        /// </summary>
        /// <param name="thisObject">MongoDBドライバコール対象クラスインスタンス情報(MongoCollectionImplのクエリ系メソッド）</param>
        /// <param name="bEndProcess">処理有無を制御するフラグ</param>
        /// <param name="arg1">UpdateManyTypeCall　第一引数）</param>
        /// <param name="arg2">UpdateMany　第二引数）</param>
        /// <param name="arg3">UpdateMany　第三引数）</param>
        /// <param name="arg4">UpdateMany　第四引数）</param>
        /// <returns>応答時間警告判定用コンテキスト</returns>
        public static object MongoCollectionBaseUpdateMany2000_Preprocess(object thisObject, ref bool bEndProcess, object arg1, object arg2, object arg3, object arg4)
        {
            // UpdateMany uses the UPDATEMANY label and, like UpdateOne, records no detail.
            return ProfileDocumentDbImpl.MongoDBQueryStart(thisObject, "UPDATEMANY", null);
        }

        /// <summary>
        /// MongoDBクエリ（UpdateMany)処理（終了時)
        /// </summary>
        /// <param name="thisObject">MongoDBドライバコール対象クラスインスタンス情報(MongoCollectionImplのクエリ系メソッド）</param>
        /// <param name="context">応答時間警告判定用コンテキスト</param>
        /// <param name="exception">発生例外情報</param>
        /// <param name="returnValue"> 戻り値ため、開放せず保持する。</param>
        public static void MongoCollectionBaseUpdateMany2000_Postprocess(object thisObject, object context, object exception, object returnValue)
        {
            ProfileDocumentDbImpl.MongoDBQueryEnd(context, QueryType.ExecuteScalar, exception, null);
        }

        /// <summary>
        /// MongoDBクエリ（ReplaceOne)処理（開始時)
        /// </summary>
        /// <param name="thisObject">MongoDBドライバコール対象クラスインスタンス情報(MongoCollectionImplのクエリ系メソッド）</param>
        /// <param name="bEndProcess">処理有無を制御するフラグ</param>
        /// <param name="arg1">ReplaceTypeCall　第一引数）</param>
        /// <param name="arg2">ReplaceOne　第二引数）</param>
        /// <param name="arg3">ReplaceOne　第三引数）</param>
        /// <param name="arg4">ReplaceOne　第四引数）</param>
        /// <returns>応答時間警告判定用コンテキスト</returns>
        public static object MongoCollectionBaseReplaceOne2000_Preprocess<TDocument>(object thisObject, ref bool bEndProcess, object arg1, TDocument arg2, object arg3, object arg4)
        {
            // ReplaceOne passes the replacement document arg2, not the filter in arg1, in the same
            // way InsertOne passes its document.
            return ProfileDocumentDbImpl.MongoDBQueryStart(thisObject, "REPLACE", arg2);
        }

        /// <summary>
        /// MongoDBクエリ（ReplaceOne)処理（終了時)
        /// </summary>
        /// <param name="thisObject">MongoDBドライバコール対象クラスインスタンス情報(MongoCollectionImplのクエリ系メソッド）</param>
        /// <param name="context">応答時間警告判定用コンテキスト</param>
        /// <param name="exception">発生例外情報</param>
        /// <param name="returnValue"> 戻り値ため、開放せず保持する。</param>
        public static void MongoCollectionBaseReplaceOne2000_Postprocess(object thisObject, object context, object exception, object returnValue)
        {
            ProfileDocumentDbImpl.MongoDBQueryEnd(context, QueryType.ExecuteScalar, exception, null);
        }

        /// <summary>
        /// MongoDBクエリ（FindTypeCall)処理（開始時)
        /// </summary>
        /// <param name="thisObject">MongoDBドライバコール対象クラスインスタンス情報(MongoCollectionImplのクエリ系メソッド）</param>
        /// <param name="bEndProcess">処理有無を制御するフラグ</param>
        /// <param name="arg1">FindTypeCallクラスインスタンス(フィルター情報）</param>
        /// <param name="arg2">FindTypeCallクラスインスタンス(フィルター情報）</param>
        /// <param name="arg3">FindTypeCallクラスインスタンス(フィルター情報）</param>
        /// <returns>応答時間警告判定用コンテキスト</returns>
        public static object MongoCollectionExecuteReadOperation2000_Preprocess(object thisObject,ref bool bEndProcess,object arg1, object arg2, object arg3, CancellationToken arg4)
        {
            // GetMongoDBFilter turns arg2 into a string, which becomes the detail for the READ
            // label. arg1, arg3 and the CancellationToken arg4 are unused.
            string readOptionFilter = ProfileDocumentDbImpl.GetMongoDBFilter(arg2);
            return ProfileDocumentDbImpl.MongoDBQueryStart(thisObject, "READ", readOptionFilter);
        }
     

        /// <summary>
        /// MongoDBクエリ（FindTypeCall)処理（終了時)
        /// </summary>
        /// <param name="thisObject">MongoDBドライバコール対象クラスインスタンス情報(MongoCollectionImplのクエリ系メソッド）</param>
        /// <param name="context">応答時間警告判定用コンテキスト</param>
        /// <param name="exception">発生例外情報</param>
        /// <param name="returnValue"> 戻り値ため、開放せず保持する。</param>
        public static void MongoCollectionExecuteReadOperation2000_Postprocess(object thisObject, object context, object exception, object returnValue)
        {
            // The read result is forwarded with QueryType.ExecuteReader, the same pairing the SQL
            // ExecuteReader hooks use for their readers.
            ProfileDocumentDbImpl.MongoDBQueryEnd(context, QueryType.ExecuteReader, exception, returnValue);
        }

        /// <summary>
        /// MongoAsynchronousBulkCursorのRead処理（終了時）
        /// </summary>
        /// <param name="thisObject">MongoAsynchronousBulkCursorクラスインスタンス</param>
        /// <param name="context">実行パフォーマンス警告判定用コンテキスト</param>
        /// <param name="exception">発生例外情報</param>
        /// <param name="returnValue">true:読込みあり、false:読込みなし</param>
        public static void MongoDBAsyncCursorMoveNext2000_Postprocess(object thisObject, object context, object exception, bool returnValue)
        {
            // The thread is fetched at completion, because MoveNext has no start context: its
            // Preprocess returns null.
            ActiveObject currentThread = InterceptionIndirect.GetActiveObjectInstance();
            // Unlike the SQL Read hook, this one forwards the exception. The bool is the MoveNext
            // result, true when more data were fetched.
            ProfileDocumentDbImpl.rsDocumentRead(currentThread, thisObject, exception as Exception, returnValue);
        }


        /// <summary>
        /// MongoAsynchronousBulkCursorのRead処理（開始時）
        /// </summary>
        /// <param name="thisObject">MongoAsynchronousBulkCursorクラスインスタンス</param>
        /// <returns>実行時パフォーマンス警告判定コンテキスト情報</returns> 
        public static object MongoDBAsyncCursorMoveNext2000_Preprocess(object thisObject, ref bool bEndProcess, CancellationToken arg1)
        {
            // Nothing is measured on entry to MoveNext, and the cancellation token is unused.
            return null;
        }

        /// <summary>
        /// MongoAsynchronousBulkCursorのDispose処理（終了時）
        /// </summary>
        /// <param name="thisObject">MongoAsynchronousBulkCursorクラスインスタンス</param>
        /// <param name="context">実行時パフォーマンス警告判定コンテキスト情報</param>
        /// <param name="exception">発生例外情報</param>
        public static void MongoDBAsyncCursorDispose2000_Postprocess(object thisObject,object context, object exception)
        {
            ActiveObject currentThread = InterceptionIndirect.GetActiveObjectInstance();
            // Dispose reuses rsDocumentRead with false, the value MoveNext reports when no data
            // remain, so disposal and exhaustion reach rsDocumentRead the same way.
            ProfileDocumentDbImpl.rsDocumentRead(currentThread, thisObject, exception as Exception, false);
        }


        /// <summary>
        /// MongoAsynchronousBulkCursorのDispose処理（開始時）
        /// </summary>
        /// <param name="thisObject">MongoAsynchronousBulkCursorクラスインスタンス</param>
        /// <returns>実行時パフォーマンス警告判定コンテキスト情報</returns> 
        public static object MongoDBAsyncCursorDispose2000_Preprocess(object thisObject, ref bool bEndProcess, bool arg1)
        {
            // Returns null; arg1 is unused and nothing is recorded on entry to Dispose.
            return null;
        }
        #endregion

        #region MongoDBドライバ・プール情報捕捉用処理
        /// <summary>
        /// MongoDBサーバ－接続プールのプール枠獲得時
        /// </summary>
        /// <param name="thisObject">ExclusiveConnectionPool2.6/2.7インスタンス</param>
        /// <returns>実行時パフォーマンス警告判定コンテキスト情報</returns>
        public static object MongoDBExclusiveConnectionPoolInitialize2000_Preprocess(object thisObject,ref bool bEndProcess)
        {
            // No start state is needed, since the pool is only counted after its initialization
            // returns.
            return null;
        }

        /// <summary>
        /// MongoDBサーバ－接続プールのプール枠獲得後
        /// </summary>
        /// <param name="thisObject">ExclusiveConnectionPool2.6/2.7インスタンス</param>
        public static void MongoDBExclusiveConnectionPoolInitialize2000_Postprocess(object thisObject, object context, object exception)
        {
            // Pool counts change only after the pool call returned without an exception; on
            // failure neither increasePool nor the counting callbacks run.
            if (exception != null) return; // 正常終了時のみ操作

            try
            {
                // Registers the pool under DatabaseProviderDef.MONGODB with two callbacks.
                // MongoDbDriverlInitializeCountFunc caches the property lookups and
                // MongoDbDriverGetCurrentCountFunc reads through them, so counts stay 0 until both
                // cache entries exist. Failures are swallowed so that the hook does not throw.
                DBCManager.increasePool(thisObject, DatabaseProviderDef.MONGODB, MongoDbDriverlInitializeCountFunc, MongoDbDriverGetCurrentCountFunc);
            }
            catch { /*処理なし*/ }
        }

        /// <summary>
        /// MongoDBサーバ－接続プールのプール枠返却時
        /// </summary>
        /// <param name="thisObject">ExclusiveConnectionPool2.6/2.7インスタンス</param>
        /// <returns>実行時パフォーマンス警告判定コンテキスト情報</returns>
        public static object MongoDBExclusiveConnectionPoolDispose2000_Preprocess(object thisObject, ref bool bEndProcess)
        {
            return null;
        }

        /// <summary>
        /// MongoDBサーバ－接続プールのプール枠返却後
        /// </summary>
        /// <param name="thisObject">ExclusiveConnectionPool2.6/2.7インスタンス</param>
        public static void MongoDBExclusiveConnectionPoolDispose2000_Postprocess(object thisObject, object context, object exception)
        {
            // As with initialization, a failed Dispose leaves the pool registration untouched.
            if (exception != null) return; // 正常終了時のみ操作

            try
            {
                // decreasePool is the counterpart of increasePool for the same pool instance; any
                // exception from it is swallowed, so this hook does not throw.
                DBCManager.decreasePool(thisObject);
            }
            catch { /*処理なし*/ }
        }
        /// <summary>
        /// MongoDBサーバ－探査処理の前処理
        /// </summary>
        /// <param name="thisObject">ExclusiveConnectionPool2.6/2.7インスタンス</param>
        /// <returns>実行時パフォーマンス警告判定コンテキスト情報</returns>
        public static object MongoDBConnectionHelperAcquireConnection2000_Preprocess(object thisObject, ref bool bEndProcess, CancellationToken arg1)
        {
            // AcquireConnection is hooked, but neither side records anything: this returns null
            // and the Postprocess body is empty.
            return null;
        }

        /// <summary>
        /// MongoDBサーバー探査処理の後処理
        /// </summary>
        /// <param name="thisObject">ExclusiveConnectionPool2.6/2.7インスタンス</param>
        public static void MongoDBConnectionHelperAcquireConnection2000_Postprocess(object thisObject, object context, object exception, object returnValue)
        {
        }

        /// <summary>
        /// MongoDBドライバ接続プールの初期化関数
        /// </summary>
        /// <param name="dbcObject">接続プール管理情報</param>
        /// <param name="context">ExclusiveConnectionPoolインスタンス</param>
        private static void MongoDbDriverlInitializeCountFunc(DBCObject dbcObject, object context)
        {
             // Looks up the idle and busy count properties by name on the pool's runtime type,
             // with names taken from Interception fields. If either is missing, the function
             // returns without caching anything, and the counting callback then reports zeros.
             try
             {
                 Type t = context.GetType();
                 PropertyInfo poolIdleInfo = t.GetProperty(Interception._mongodb_driver_poolidle_propname);
                 if (poolIdleInfo == null) return;
                 PropertyInfo poolBusyInfo = t.GetProperty(Interception._mongodb_driver_poolbusy_propname);
                 if (poolBusyInfo == null) return;

                 // Both PropertyInfo entries are stored only together, after both lookups
                 // succeeded, so the counting callback never finds one without the other.
                 dbcObject.CustomPropertyInfo[Interception._mongodb_driver_poolidle_key] = poolIdleInfo;
                 dbcObject.CustomPropertyInfo[Interception._mongodb_driver_poolbusy_key] = poolBusyInfo;

             }
             catch
             {
                 /*処理なし*/
             }
        }

        /// <summary>
        /// MongoDBドライバ接続プールのコネクション数取得関数
        /// </summary>
        /// <param name="dbcObject">接続プール管理情報</param>
        /// <param name="maxCount">プール内のコネクション数</param>
        /// <param name="usedCount">使用中のコネクション数</param>
        private static void MongoDbDriverGetCurrentCountFunc(DBCObject dbcObject, object context, out int maxCount, out int usedCount)
        {
            // Both outputs are set to 0 first, so every early return and every caught exception
            // leaves the result at maxCount 0 and usedCount 0.
            maxCount = usedCount = 0;
            try
            {
                PropertyInfo poolIdlePropInfo;
                // Missing cache entries mean the initialize callback failed or found no
                // properties; counting then stops here.
                if(!dbcObject.CustomPropertyInfo.TryGetValue(Interception._mongodb_driver_poolidle_key, out poolIdlePropInfo)) return;
                PropertyInfo poolBusyPropInfo;
                if(!dbcObject.CustomPropertyInfo.TryGetValue(Interception._mongodb_driver_poolbusy_key, out poolBusyPropInfo)) return;

                // ConnectionRef.Target gives the pool instance; when Target is null the counts
                // stay 0.
                object poolconnection = dbcObject.ConnectionRef.Target;
                if (poolconnection == null) return;
                // The unboxing casts throw if a property does not hold an int, and the catch below
                // turns that into zeros.
                int pooldormantCount = (int)poolIdlePropInfo.GetValue(poolconnection,null);
                int poolUsedCount = (int)poolBusyPropInfo.GetValue(poolconnection, null);

                // maxCount is idle plus busy and usedCount is busy alone: 3 idle and 5 busy
                // connections give maxCount 8 and usedCount 5.
                maxCount = pooldormantCount + poolUsedCount;
                usedCount = poolUsedCount;
            }
            catch
            {
                /*処理なし*/
            }
        }

        /// <summary>
        /// MongoDBクエリ（InsertOneAsync)処理（開始時)
        /// </summary>
        /// <param name="thisObject">MongoDBドライバコール対象クラスインスタンス情報(MongoCollectionBaseのクエリ系メソッド）</param>
        /// <param name="bEndProcess">処理有無を制御するフラグ</param>
        /// <param name="arg1">MongoDB第一引数</param>
        /// <param name="arg2">MongoDB第二引数</param>
        /// <param name="arg3">MongoDB第三引数</param>
        /// <returns>応答時間警告判定用コンテキスト</returns>
        public static object MongoCollectionBaseInsertOneAsync2000_Preprocess<TDocument>(object thisObject, ref bool bEndProcess,TDocument arg1, object arg2, object arg3)
        {
            // The async start hooks use the same labels and detail arguments as their synchronous
            // counterparts; only the end path differs.
            return ProfileDocumentDbImpl.MongoDBQueryStart(thisObject, "INSERT", arg1);
        }

        /// <summary>
        /// MongoDBクエリ（InsertOneAsync)処理（終了時)
        /// </summary>
        /// <param name="thisObject">MongoDBドライバコール対象クラスインスタンス情報(MongoCollectionBaseのクエリ系メソッド）</param>
        /// <param name="context">応答時間警告判定用コンテキスト</param>
        /// <param name="exception">発生例外情報</param>
        /// <param name="returnValue"> 戻り値ため、開放せず保持する。</param>
        public static void MongoCollectionBaseInsertOneAsync2000_Postprocess(object thisObject, object context, object exception, object returnValue)
        {
            // Without a returned Task or a start context there is nothing to follow, so no end is
            // recorded for this start.
            if (returnValue == null || context == null) return;

            try
            {
                // The catch keeps any failure while attaching the continuation inside the hook.
                MongoDBTypeCallQueryEndContinueWith(thisObject, context, exception, returnValue);
            }
            catch { }
        }

        /// <summary>
        /// Defers the end of an async MongoDB measurement until the returned Task finishes, because
        /// the Postprocess runs when the method hands back its Task, not when the operation
        /// completes. A returnValue that is not a Task records nothing.
        /// </summary>
        public static void MongoDBTypeCallQueryEndContinueWith(object thisObject, object objContext, object exception, object returnValue)
        {
            // Public entry point, so it repeats the null-context guard its callers already apply.
            if (objContext == null) return;

            // caughtException starts from the synchronous exception and is captured by the
            // closure; a faulted or cancelled Task replaces it.
            Exception caughtException = exception as Exception;
            var recordResult = default(object);

            // The continuation is only attached when returnValue is a Task; otherwise the method
            // falls through without recording.
            var chkTask = returnValue as Task;
            if (chkTask != null)
            {
                (chkTask).ContinueWith(cmdObj =>
                {
                    try
                    {
                        if (cmdObj.IsFaulted)
                        {
                            // Task.Exception is an AggregateException that wraps the errors the
                            // operation raised.
                            caughtException = cmdObj.Exception;
                        }
                        else if (cmdObj.IsCanceled)
                        {
                            // A cancelled Task carries no exception, so one is built from the Task
                            // to report the call as not completed.
                            caughtException = new TaskCanceledException(cmdObj);
                        }

                        // For a non-generic Task there is no Result property, so recordResult
                        // stays null. On a faulted or cancelled Task<T>, Result is not read, so
                        // recordResult stays null and MongoDBQueryEnd still runs for that call.
                        PropertyInfo recordCountProp = cmdObj.GetType()
                            .GetProperty("Result");
                        if (recordCountProp != null && cmdObj.Status == TaskStatus.RanToCompletion)
                        {
                            // The Result property is found by reflection because the Task's result
                            // type is known only at run time, e.g. a Task<long> completed with 4
                            // passes 4 on as the record result.
                            recordResult = recordCountProp.GetValue(cmdObj, null);
                        }

                        // QueryType.ExecuteScalar is combined with QueryType.Async for the end
                        // record. The surrounding catch swallows any failure, so the continuation
                        // does not fault.
                        ProfileDocumentDbImpl.MongoDBQueryEnd(objContext, QueryType.ExecuteScalar | QueryType.Async, caughtException, recordResult);
                    }
                    catch { }
                }
                , TaskContinuationOptions.ExecuteSynchronously);
                // The continuation is registered with ExecuteSynchronously, so it normally runs on
                // the thread that completes the Task; the hook itself returns without waiting.
                return;
            }
        }

        /// <summary>
        /// MongoDBクエリ（DeleteOneAsync)処理（開始時)
        /// </summary>
        /// <param name="thisObject">MongoDBドライバコール対象クラスインスタンス情報(MongoCollectionBaseのクエリ系メソッド）</param>
        /// <param name="bEndProcess">処理有無を制御するフラグ</param>
        /// <param name="arg1">MongoDB第一引数</param>
        /// <param name="arg2">MongoDB第二引数</param>
        /// <param name="arg3">MongoDB第三引数</param>
        /// <returns>応答時間警告判定用コンテキスト</returns>
        public static object MongoCollectionBaseDeleteOneAsync2000_Preprocess(object thisObject, ref bool bEndProcess, object arg1, object arg2, object arg3)
        {
            // Same start as the synchronous DeleteOne hook: DELETE label, no detail.
            return ProfileDocumentDbImpl.MongoDBQueryStart(thisObject, "DELETE", null);
        }

        /// <summary>
        /// MongoDBクエリ（DeleteOneAsync)処理（終了時)
        /// </summary>
        /// <param name="thisObject">MongoDBドライバコール対象クラスインスタンス情報(MongoCollectionBaseのクエリ系メソッド）</param>
        /// <param name="context">応答時間警告判定用コンテキスト</param>
        /// <param name="exception">発生例外情報</param>
        /// <param name="returnValue"> 戻り値ため、開放せず保持する。</param>
        public static void MongoCollectionBaseDeleteOneAsync2000_Postprocess(object thisObject, object context, object exception, object returnValue)
        {
            // Same early return as the other async end hooks: without the returned Task or a
            // context, the start stays unclosed.
            if (returnValue == null || context == null) return;

            try
            {
                MongoDBTypeCallQueryEndContinueWith(thisObject, context, exception, returnValue);
            }
            catch { }
        }

        /// <summary>
        /// MongoDBクエリ（UpdateOneAsync)処理（開始時)
        /// </summary>
        /// <param name="thisObject">MongoDBドライバコール対象クラスインスタンス情報(MongoCollectionBaseのクエリ系メソッド）</param>
        /// <param name="bEndProcess">処理有無を制御するフラグ</param>
        /// <param name="arg1">MongoDB第一引数</param>
        /// <param name="arg2">MongoDB第二引数</param>
        /// <param name="arg3">MongoDB第三引数</param>
        /// <param name="arg4">MongoDB第四引数</param>
        /// <returns>応答時間警告判定用コンテキスト</returns>
        public static object MongoCollectionBaseUpdateOneAsync2000_Preprocess(object thisObject, ref bool bEndProcess, object arg1, object arg2, object arg3, object arg4)
        {
            // UpdateOneAsync records under UPDATE with no detail, as the synchronous hook does.
            return ProfileDocumentDbImpl.MongoDBQueryStart(thisObject, "UPDATE", null);
        }

        /// <summary>
        /// MongoDBクエリ（UpdateOneAsync)処理（終了時)
        /// </summary>
        /// <param name="thisObject">MongoDBドライバコール対象クラスインスタンス情報(MongoCollectionBaseのクエリ系メソッド）</param>
        /// <param name="context">応答時間警告判定用コンテキスト</param>
        /// <param name="exception">発生例外情報</param>
        /// <param name="returnValue"> 戻り値ため、開放せず保持する。</param>
        public static void MongoCollectionBaseUpdateOneAsync2000_Postprocess(object thisObject, object context, object exception, object returnValue)
        {
            if (returnValue == null || context == null) return;

            try
            {
                MongoDBTypeCallQueryEndContinueWith(thisObject, context, exception, returnValue);
            }
            catch { }
        }

        /// <summary>
        /// MongoDBクエリ（ReplaceOneAsync)処理（開始時)
        /// </summary>
        /// <param name="thisObject">MongoDBドライバコール対象クラスインスタンス情報(MongoCollectionBaseのクエリ系メソッド）</param>
        /// <param name="bEndProcess">処理有無を制御するフラグ</param>
        /// <param name="arg1">MongoDB第一引数</param>
        /// <param name="arg2">MongoDB第二引数</param>
        /// <param name="arg3">MongoDB第三引数</param>
        /// <param name="arg4">MongoDB第四引数</param>
        /// <returns>応答時間警告判定用コンテキスト</returns>
        public static object MongoCollectionBaseReplaceOneAsync2000_Preprocess<TDocument>(object thisObject, ref bool bEndProcess, object arg1,TDocument arg2,object arg3, object arg4)
        {
            // The replacement document arg2 is the detail, matching the synchronous ReplaceOne
            // hook.
            return ProfileDocumentDbImpl.MongoDBQueryStart(thisObject, "REPLACE", arg2);
        }

        /// <summary>
        /// MongoDBクエリ（ReplaceOneAsync)処理（終了時)
        /// </summary>
        /// <param name="thisObject">MongoDBドライバコール対象クラスインスタンス情報(MongoCollectionBaseのクエリ系メソッド）</param>
        /// <param name="context">応答時間警告判定用コンテキスト</param>
        /// <param name="exception">発生例外情報</param>
        /// <param name="returnValue"> 戻り値ため、開放せず保持する。</param>
        public static void MongoCollectionBaseReplaceOneAsync2000_Postprocess(object thisObject, object context, object exception, object returnValue)
        {
            if (returnValue == null || context == null) return;

            try
            {
                MongoDBTypeCallQueryEndContinueWith(thisObject, context, exception, returnValue);
            }
            catch { }
        }

        /// <summary>
        /// MongoDBクエリ（InsertManyAsync)処理（開始時)
        /// </summary>
        /// <param name="thisObject">MongoDBドライバコール対象クラスインスタンス情報(MongoCollectionBaseのクエリ系メソッド）</param>
        /// <param name="bEndProcess">処理有無を制御するフラグ</param>
        /// <param name="arg1">MongoDB第一引数</param>
        /// <param name="arg2">MongoDB第二引数</param>
        /// <param name="arg3">MongoDB第三引数</param>
        /// <returns>応答時間警告判定用コンテキスト</returns>
        public static object MongoCollectionBaseInsertManyAsync2000_Preprocess<TDocument>(object thisObject, ref bool bEndProcess, IEnumerable<TDocument> arg1, object arg2, object arg3)
        {
            // As in the synchronous InsertMany hook, the document list is not passed as detail.
            return ProfileDocumentDbImpl.MongoDBQueryStart(thisObject, "INSERTMANY", null);
        }

        /// <summary>
        /// MongoDBクエリ（InsertManyAsync)処理（終了時)
        /// </summary>
        /// <param name="thisObject">MongoDBドライバコール対象クラスインスタンス情報(MongoCollectionBaseのクエリ系メソッド）</param>
        /// <param name="context">応答時間警告判定用コンテキスト</param>
        /// <param name="exception">発生例外情報</param>
        /// <param name="returnValue"> 戻り値ため、開放せず保持する。</param>
        public static void MongoCollectionBaseInsertManyAsync2000_Postprocess(object thisObject, object context, object exception, object returnValue)
        {
            if (returnValue == null || context == null) return;

            try
            {
                MongoDBTypeCallQueryEndContinueWith(thisObject, context, exception, returnValue);
            }
            catch { }
        }

        /// <summary>
        /// MongoDBクエリ（DeleteManyAsync)処理（開始時)
        /// </summary>
        /// <param name="thisObject">MongoDBドライバコール対象クラスインスタンス情報(MongoCollectionBaseのクエリ系メソッド）</param>
        /// <param name="bEndProcess">処理有無を制御するフラグ</param>
        /// <param name="arg1">MongoDB第一引数</param>
        /// <param name="arg2">MongoDB第二引数</param>
        /// <param name="arg3">MongoDB第三引数</param>
        /// <returns>応答時間警告判定用コンテキスト</returns>
        public static object MongoCollectionBaseDeleteManyAsync2000_Preprocess(object thisObject, ref bool bEndProcess, object arg1, object arg2, object arg3)
        {
            // DeleteManyAsync uses the DELETEMANY label, and its end goes through the same Task
            // continuation as the other async writes.
            return ProfileDocumentDbImpl.MongoDBQueryStart(thisObject, "DELETEMANY", null);
        }

        /// <summary>
        /// MongoDBクエリ（DeleteManyAsync)処理（終了時)
        /// </summary>
        /// <param name="thisObject">MongoDBドライバコール対象クラスインスタンス情報(MongoCollectionBaseのクエリ系メソッド）</param>
        /// <param name="context">応答時間警告判定用コンテキスト</param>
        /// <param name="exception">発生例外情報</param>
        /// <param name="returnValue"> 戻り値ため、開放せず保持する。</param>
        public static void MongoCollectionBaseDeleteManyAsync2000_Postprocess(object thisObject, object context, object exception, object returnValue)
        {
            if (returnValue == null || context == null) return;

            try
            {
                MongoDBTypeCallQueryEndContinueWith(thisObject, context, exception, returnValue);
            }
            catch { }
        }

        /// <summary>
        /// MongoDBクエリ（UpdateManyAsync)処理（開始時)
        /// </summary>
        /// <param name="thisObject">MongoDBドライバコール対象クラスインスタンス情報(MongoCollectionBaseのクエリ系メソッド）</param>
        /// <param name="bEndProcess">処理有無を制御するフラグ</param>
        /// <param name="arg1">MongoDB第一引数</param>
        /// <param name="arg2">MongoDB第二引数</param>
        /// <param name="arg3">MongoDB第三引数</param>
        /// <param name="arg4">MongoDB第四引数</param>
        /// <returns>応答時間警告判定用コンテキスト</returns>
        public static object MongoCollectionBaseUpdateManyAsync2000_Preprocess(object thisObject, ref bool bEndProcess, object arg1, object arg2, object arg3, object arg4)
        {
            // UPDATEMANY label with no detail; all four driver arguments are unused.
            return ProfileDocumentDbImpl.MongoDBQueryStart(thisObject, "UPDATEMANY", null);
        }

        /// <summary>
        /// MongoDBクエリ（UpdateManyAsync)処理（終了時)
        /// </summary>
        /// <param name="thisObject">MongoDBドライバコール対象クラスインスタンス情報(MongoCollectionBaseのクエリ系メソッド）</param>
        /// <param name="context">応答時間警告判定用コンテキスト</param>
        /// <param name="exception">発生例外情報</param>
        /// <param name="returnValue"> 戻り値ため、開放せず保持する。</param>
        public static void MongoCollectionBaseUpdateManyAsync2000_Postprocess(object thisObject, object context, object exception, object returnValue)
        {
            if (returnValue == null || context == null) return;

            try
            {
                MongoDBTypeCallQueryEndContinueWith(thisObject, context, exception, returnValue);
            }
            catch { }
        }

        /// <summary>
        /// MongoDBクエリ（MongoCollectionExecuteReadOperationAsync)処理（開始時)
        /// </summary>
        /// <param name="thisObject">MongoDBドライバコール対象クラスインスタンス情報(MongoCollectionBaseのクエリ系メソッド）</param>
        /// <returns>応答時間警告判定用コンテキスト</returns>
        public static object MongoCollectionExecuteReadOperationAsync2000_Preprocess(object thisObject, ref bool bEndProcess, object arg1, object arg2, object arg3, CancellationToken arg4)
        {
            // The async read derives its detail string from arg2 through GetMongoDBFilter, exactly
            // like the synchronous read hook.
            string readOptionFilter = ProfileDocumentDbImpl.GetMongoDBFilter(arg2);
            return ProfileDocumentDbImpl.MongoDBQueryStart(thisObject, "READ", readOptionFilter);
        }

        /// <summary>
        /// MongoDBクエリ（MongoCollectionExecuteReadOperationAsync)処理（終了時)
        /// </summary>
        /// <param name="thisObject">MongoDBドライバコール対象クラスインスタンス情報(MongoCollectionBaseのクエリ系メソッド）</param>
        /// <param name="context">応答時間警告判定用コンテキスト</param>
        /// <param name="exception">発生例外情報</param>
        /// <param name="returnValue"> 戻り値ため、開放せず保持する。</param>
        public static void MongoCollectionExecuteReadOperationAsync2000_Postprocess(object thisObject, object context, object exception, object returnValue)
        {
            // The async read also ends through MongoDBTypeCallQueryEndContinueWith, so it is
            // recorded as ExecuteScalar combined with Async with the completed Task's Result,
            // whereas the synchronous read uses ExecuteReader.
            if (returnValue == null || context == null) return;

            try
            {
                MongoDBTypeCallQueryEndContinueWith(thisObject, context, exception, returnValue);
            }
            catch { }
        }

        /// <summary>
        /// MongoAsynchronousBulkCursorのRead処理（開始時）
        /// </summary>
        /// <param name="thisObject">MongoAsynchronousBulkCursorクラスインスタンス</param>
        /// <returns>実行時パフォーマンス警告判定コンテキスト情報</returns> 
        public static object MongoDBAsyncCursorMoveNextAsync2000_Preprocess(object thisObject, ref bool bEndProcess, CancellationToken arg1)
        {
            // Returns null; the async batch read is only observed when its Task completes.
            return null;
        }


        /// <summary>
        /// MongoAsynchronousBulkCursorのRead処理（終了時）
        /// </summary>
        /// <param name="thisObject">MongoAsynchronousBulkCursorクラスインスタンス</param>
        /// <param name="context">実行パフォーマンス警告判定用コンテキスト</param>
        /// <param name="exception">発生例外情報</param>
        /// <param name="returnValue">読込み結果のタスク</param>
        public static void MongoDBAsyncCursorMoveNextAsync2000_Postprocess(object thisObject, object context, object exception, object returnValue)
        {
            // Captures the calling thread's ActiveObject now, since the continuation below may run
            // on a different thread; the read is then tied to the thread that called
            // MoveNextAsync.
            ActiveObject currentThread = InterceptionIndirect.GetActiveObjectInstance();

            // Only Task<bool> results are followed; any other return value records nothing.
            var chkTaskBool = returnValue as Task<bool>;
            if (chkTaskBool == null) return;

            (chkTaskBool).ContinueWith(resultTask =>
            {
                Exception caughtException = exception as Exception;
                // A faulted Task leaves the continuation before rsDocumentRead, so failed batch
                // reads are not recorded.
                if (resultTask.IsFaulted)
                {
                    caughtException = resultTask.Exception;
                    return; // エラーの場合は処理を抜ける
                }

                // Result is true when another batch arrived. The exception passed on is the one
                // from the synchronous call, not from the Task.
                ProfileDocumentDbImpl.rsDocumentRead(currentThread, thisObject, exception as Exception, resultTask.Result);
                return;
            });
        }
        #endregion

        #region Oracle ODP.NET Managed Driver用接続数取得処理(インターセプター文字列型対応）
        /// <summary>
        /// OpenConnection（Orace４.x.x.xコネクション資源確保前）
        /// </summary>
        /// <param name="thisObject">DbConnectionインスタンス</param>
        /// <param name="_0">処理有無を制御するフラグ</param>
        /// <returns>実行時パフォーマンス警告判定コンテキスト情報</returns>
        public static object OracleManagedConnectionOpen4000_Preprocess(object thisObject,ref bool _0)
        {
            // Fetched before the one-time setup, so connOpenStart is tied to the thread opening
            // the connection.
            ActiveObject currentThread = InterceptionIndirect.GetActiveObjectInstance();

            // Counter setup is attempted only when ConfValue.s_enable_oracle_managed_perf_counter
            // is on. The flag is set before ODPManagedInitializeCountFunc runs, so later opens
            // skip setup even when it found nothing to enable.
            if (ConfValue.s_enable_oracle_managed_perf_counter && !InterceptionIndirect._oracleManagedInitialized)
            {
                InterceptionIndirect._oracleManagedInitialized = true;
                // インターセプターが組み込まれた以降の初回アクセス時に判定する必要がある。
                ODPManagedInitializeCountFunc(thisObject);
            }
            // as PiDBMessage yields null if connOpenStart returns another type; the value becomes
            // the context that the Postprocess gives to connOpenEnd.
            return ProfileSQLImpl.connOpenStart(currentThread, thisObject) as PiDBMessage;
        }

        /// <summary>
        /// OpenConnection（Orace４.x.x.xコネクション資源確保後）
        /// </summary>
        /// <param name="thisObject">DbConnectionインスタンス</param>
        /// <param name="context">実行時パフォーマンス警告判定用コンテキスト</param>
        /// <param name="exception">発生例外情報</param>
        public static void OracleManagedConnectionOpen4000_Postprocess(object thisObject, object context, object exception)
        {
            // processOracleConnectionTopologyInfo is handed to connOpenEnd as a callback.
            // exception as Exception gives null after a successful open.
            ProfileSQLImpl.connOpenEnd(context, exception as Exception, processOracleConnectionTopologyInfo);
        }

        /// <summary>
        /// ExecuteReader（抽出SQL実行前処理）
        /// </summary>
        /// <param name="thisObject">DbCommandインスタンス</param>
        /// <param name="_0">処理有無を制御するフラグ</param>
        /// <param name="_3">コマンドビヘビア</param>
        /// <returns>実行時パフォーマンス警告判定コンテキスト情報</returns>
        public static object OracleManagedExecuteReader412120_Preprocess(object thisObject,ref bool _0, bool _1, bool _2, CommandBehavior _3)
        {
            ActiveObject currentThread = InterceptionIndirect.GetActiveObjectInstance();
            // These are the only hooks here that pass DataProviderType.Oracle; _1, _2 and the
            // CommandBehavior _3 are unused.
            return ProfileSQLImpl.queryStart(currentThread, DataProviderType.Oracle, thisObject);
        }


        /// <summary>
        /// ExecuteReader（抽出SQL実行後処理）
        /// </summary>
        /// <param name="thisObject">DbCommandインスタンス</param>
        /// <param name="context">実行時パフォーマンス警告判定用コンテキスト</param>
        /// <param name="exception">発生例外情報</param>
        /// <param name="returnValue"> 戻り値ため、開放せず保持する。</param>
        public static void OracleManagedExecuteReader412120_Postprocess(object thisObject, object context, object exception, object returnValue)
        {
            // The reader returned by ExecuteReader is forwarded unreleased, as in the other
            // ExecuteReader end hooks.
            ProfileSQLImpl.queryEnd(context, thisObject, exception as Exception, QueryType.ExecuteReader, returnValue);
        }

        /// <summary>
        /// ExecuteReader（Read呼出し実行前処理）
        /// </summary>
        /// <param name="thisObject">DbDataReaderインスタンス</param>
        /// <returns>実行時パフォーマンス警告判定コンテキスト情報</returns>
        public static object OracleManagedDataReaderRead412120_Preprocess(object thisObject, ref bool _0)
        {
            // Read is only observed on completion, so no start context is produced.
            return null;
        }

        /// <summary>
        /// Read呼出し実行後処理
        /// </summary>
        /// <param name="thisObject">DbDataReaderインスタンス</param>
        /// <param name="context">実行時パフォーマンス警告判定用コンテキスト情報</param>
        /// <param name="exception">発生例外情報</param>
        /// <param name="returnValue">true:読込みあり、false:読込みなし</param>
        public static void OracleManagedDataReaderRead412120_Postprocess(object thisObject, object context, object exception, bool returnValue)
        {
            // As with the other SQL Read hook, rsNextRead gets null instead of the exception, plus
            // the bool result of Read.
            ActiveObject currentThread = InterceptionIndirect.GetActiveObjectInstance();
            ProfileSQLImpl.rsNextRead(currentThread, thisObject, null, returnValue);
        }

        /// <summary>
        /// DataReader.Dispose（前処理）
        /// </summary>
        /// <param name="thisObject">DbDataReaderインスタンス</param>
        /// <returns>実行時パフォーマンス警告判定コンテキスト情報</returns>
        /// <param name="_0">処理有無を制御するフラグ</param>
        public static object OracleManagedDataReaderDispose412120_Preprocess(object thisObject,ref bool _0, bool _1)
        {
            // _1 is unused; the reader's disposal is handled entirely in the Postprocess.
            return null;
        }

        /// <summary>
        /// DataReader.Dispose（後処理）
        /// </summary>
        /// <param name="thisObject">DbDataReaderインスタンス</param>
        /// <param name="context">実行時パフォーマンス警告判定用コンテキスト情報</param>
        /// <param name="exception">発生例外情報</param>
        public static void OracleManagedDataReaderDispose412120_Postprocess(object thisObject, object context, object exception)
        {
            // rsCloseEnd runs whether or not Dispose threw, since exception is not inspected.
            ActiveObject currentThread = InterceptionIndirect.GetActiveObjectInstance();
            ProfileSQLImpl.rsCloseEnd(currentThread, thisObject);
        }
        #endregion
        #region Oracle Managed　コネクションプールの情報取得用処理
         /// <summary>
        /// Oracle.NETプールの初期化関数
        /// </summary>
        /// <param name="connectionObject">DbConnectionインスタンス</param>
        private static void ODPManagedInitializeCountFunc(object connectionObject)
        {
            // Looks up the driver's internal pool type through the assembly of the connection
            // object, so no compile-time reference to the driver is needed. Any missing type or
            // field ends setup without changing anything, and all exceptions are swallowed.
            try
            {
                // OracleInternal.ConnectionPool.OraclePoolの性能カウンター取得を有効にする。
                Assembly oracleAssembly = connectionObject.GetType().Assembly;
                Type oraclePoolType = oracleAssembly.GetType(@"OracleInternal.ConnectionPool.OraclePool");
                if (oraclePoolType == null) return;

                // Public and Static only: a flag declared non-public or as an instance field is
                // not found, and setup stops at the null check.
                BindingFlags binding = BindingFlags.Public | BindingFlags.Static;
                FieldInfo poolEnabledField = oraclePoolType.GetField("m_bPerfCounterEnabled", binding);
                if (poolEnabledField == null) return;
                FieldInfo poolActiveConnectionsField = oraclePoolType.GetField("m_bPerfNumberOfActiveConnections", binding);
                if (poolActiveConnectionsField == null) return;
                FieldInfo poolFreeConnectionsField = oraclePoolType.GetField("m_bPerfNumberOfFreeConnections", binding);
                if (poolFreeConnectionsField == null) return;
                FieldInfo poolNonPooledConnectionsField = oraclePoolType.GetField("m_bPerfNumberOfNonPooledConnections", binding);
                if (poolNonPooledConnectionsField == null) return;

                // System.Diagnosticsライブラリのロード可否判定
                if (!IsAvailablePerformanceCounter(oracleAssembly))
                {
                    // Logged only when all four fields exist but the counter type cannot be
                    // loaded; none of the flags is changed in that case.
                    Logger.error("PERF002", "OracleManaged: Failed to load System.Diagnostics.PerformanceCounter", false);
                    return;
                }
                // All four fields are found before any is written, so the flags are set together,
                // unless a SetValue call throws partway and the catch leaves the rest unset.
                poolEnabledField.SetValue(null, true);
                poolActiveConnectionsField.SetValue(null, true);
                poolFreeConnectionsField.SetValue(null, true);
                poolNonPooledConnectionsField.SetValue(null, true);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Decides whether the performance counter type can be loaded, by scanning the driver's
        /// referenced assemblies for one named System or named like _performanceCounterTypeName.
        /// Only the first such reference decides the answer.
        /// </summary>
        public static bool IsAvailablePerformanceCounter(Assembly oracleAssembly)
        {
            try
            {
                // An exception while reading the reference list ends in the outer catch and a
                // false result.
                AssemblyName[] sysLibraries = oracleAssembly.GetReferencedAssemblies();
                foreach (AssemblyName assemblyName in sysLibraries)
                {
                    // References with other names are skipped. The first match returns from inside
                    // the loop, so later references are never examined.
                    if (assemblyName.Name != "System" && assemblyName.Name != _performanceCounterTypeName) continue;

                    Assembly loadedAssembly = null;
                    try
                    {
                        // Loads the referenced assembly by its full name. A load failure lands in
                        // the inner catch with loadedAssembly still null.
                        loadedAssembly = Assembly.Load(assemblyName.FullName);
                        if (loadedAssembly != null)
                        {
                            // With throwOnError false, a missing type gives null from GetType and
                            // so a false result, e.g. a System reference that loads but lacks the
                            // type answers false here.
                            return loadedAssembly.GetType(_performanceCounterTypeName, false, false) != null;
                        }
                    }
                    catch { /*エラーは抑制*/ }
                    // Reached only when Load or GetType threw. It is true only if the assembly had
                    // loaded before the exception.
                    return loadedAssembly != null;
                }

                /* 参照アセンブリに該当するものがない場合は使用不可とする */
                return false;
            }
            catch { /*処理なし*/ }
            // Also the result when enumerating the references throws.
            return false;
        }

        #endregion
        #region Oracle Managedドライバ用　性能カウンター取得用

         /// <summary>
        /// コネクションプールの性能カウンターでコネクションの作成要求
        /// </summary>
        /// <param name="_0"></param>
        /// <param name="_1"></param>
        /// <param name="arg1">コネクション要求タイプ</param>
        /// <returns></returns>
        public static object OracleManagedOraclePoolPerformanceCounterIncrement4000_Preprocess(object _0, ref bool _1, int arg1, object _2, object _3)
        {
            // Only the two counter kinds named in the case comments are tracked; every other arg1
            // value leaves the shared counters unchanged. Interlocked keeps concurrent connection
            // threads from losing updates.
            switch (arg1)
            {
                case 5: // OPT_ActiveConnections  
                    // The counter is a static field shared by all threads. The decrement hook
                    // below is its counterpart, so an increment and a decrement for the same kind
                    // restore the previous value.
                    Interlocked.Increment(ref InterceptionIndirect._dbActiveConnectionCounter);
                    break;
                case 6: // OPT_FreeConnections
                    // The free-connection count is kept separately from the active count, in
                    // InterceptionIndirect._dbFreeConnectionCounter.
                    Interlocked.Increment(ref InterceptionIndirect._dbFreeConnectionCounter);
                    break;
                default:
                    // 他の type はカウンタ更新対象外
                    break;
            }
            // Returns null: the counter update happens entirely before the driver's own method
            // runs, and the Postprocess does nothing.
            return null;
        }

        /// <summary>
        /// Nothing to finish; the counters were already adjusted in the Preprocess hook.
        /// </summary>
        public static void OracleManagedOraclePoolPerformanceCounterIncrement4000_Postprocess(object _0, object _1, object _2)
        {
        }

        /// <summary>
        /// コネクションプールの性能カウンターでコネクションの解放要求
        /// </summary>
        /// <param name="_0"></param>
        /// <param name="_1"></param>
        /// <param name="arg1">コネクション要求タイプ</param>
        /// <returns></returns>
        public static object OracleManagedOraclePoolPerformanceCounterDecrement4000_Preprocess(object _0, ref bool _1, int arg1, object _2, object _3)
        {
            // Mirror of the increment hook using Interlocked.Decrement. The counters are not
            // clamped, so two increments followed by three decrements leave -1.
            switch (arg1)
            {
                case 5: // OPT_ActiveConnections  
                    Interlocked.Decrement(ref InterceptionIndirect._dbActiveConnectionCounter);
                    break;
                case 6: // OPT_FreeConnections
                    // Same kind handling as the increment side: only the two labeled kinds touch a
                    // counter.
                    Interlocked.Decrement(ref InterceptionIndirect._dbFreeConnectionCounter);
                    break;
                default:
                    // 他の type はカウンタ更新対象外
                    break;
            }
            
            // Returns null, so the empty Postprocess below receives no context.
            return null;
        }

        public static void OracleManagedOraclePoolPerformanceCounterDecrement4000_Postprocess(object _0, object _1, object _2)
        {
        }

        /// <summary>
        ///  SAP RFC ファンクション呼出し（開始時）
        /// </summary>
        /// <param name="thisObject">インボーク対象のRFCFunctionインスタンス</param>
        /// <param name="bEndProcess">処理有無を制御するフラグ</param>
        /// <param name="arg1">次のアクションタイプ指示子</param>
        /// <returns>パフォーマンス計測のための開始時開始ポリントのオブジェクト</returns>
        public static object SAPMiddlewareConnectorRfcFunctionInvoke4000_Preprocess(object thisObject,ref bool bEndProcess, object arg1)
        {
            // startSapTxCall builds the context from the function instance and arg1. Any exception
            // while starting is swallowed, and the hook then returns null.
            try
            {
                ActiveObject currentThread = InterceptionIndirect.GetActiveObjectInstance();

                return ProfileExternalCallImpl.startSapTxCall(currentThread, thisObject, arg1);
            }
            catch { /*処理なし*/}
            // A null return makes the Postprocess exit at its null check, so a failed start
            // records no end.
            return null;
        }

        /// <summary>
        /// SAP RFC ファンクション呼出し（終了時）
        /// </summary>
        /// <param name="thisObject">インボーク対象のRFCFunctionインスタンス</param>
        /// <param name="context">開始時・終了時のデータ受け渡しオブジェクト</param>
        /// <param name="exception">例外情報</param>
        public static void SAPMiddlewareConnectorRfcFunctionInvoke4000_Postprocess(object thisObject, object context, object exception)
        {
            // A null context, from a failed or skipped start, means there is nothing to end.
            if (context == null) return;
            try
            {
                // Errors from endSapTxCall are swallowed, so this hook does not throw into the
                // invoked function.
                ProfileExternalCallImpl.endSapTxCall(thisObject, context, exception as Exception);
            }
            catch { /*処理なし*/}
        }
        #endregion

        #region .NET 4.5 - .NET 4.8 HttpClient SendAsync処理用
        /// <summary>
        /// HttpClientHandler.SendAsync処理（開始時）
        /// </summary>
        /// <param name="thisObject">HttpClientHandlerインスタンス</param>
        /// <param name="bEndProcess">処理有無を制御するフラグ</param>
        /// <param name="arg1">HttpClientHandlerメソッドの第1引数（HttpRequestMessage)</param>
        /// <param name="arg2">HttpClientHandlerメソッドの第2引数（CancellationToken)</param>
        /// <returns></returns>
        [SecuritySafeCritical]
        public static object HttpClientHandlerSendAsync4000_Preprocess(object thisObject, ref bool bEndProcess, object arg1, CancellationToken arg2)
        {
            // トレース不要の場合は即終了
            if (!ConfValue.s_webrequest_trace) return null;

            // With tracing on, the work goes to InterceptionNetSpecifics with the request message
            // arg1; thisObject and the token arg2 are unused.
            ActiveObject currentThread = InterceptionIndirect.GetActiveObjectInstance();
            return InterceptionNetSpecifics.CallHttpClientSendAsyncPreprocess(currentThread, arg1);
        }

        /// <summary>
        /// 外部連携のためのレスポンス時間警告解析情報を用意する
        /// </summary>
        /// <param name="thisObject">HttpClientHandlerインスタンス</param>
        /// <param name="objContext">実行時パフォーマンス警告判定用コンテキスト</param>
        /// <param name="exception">発生例外情報</param>
        /// <param name="returnValue">戻り値</param>
        [SecuritySafeCritical]
        public static void HttpClientHandlerSendAsync4000_Postprocess(object thisObject, object objContext, object exception, object returnValue)
        {
            // objContext is null when tracing was off or the Preprocess produced nothing, so in
            // that case this check is all the Postprocess does.
            if (objContext == null) return;

            InterceptionNetSpecifics.CallHttpClientSendAsyncPostprocess(thisObject, objContext, exception, returnValue);
        }
        #endregion
    }
}
