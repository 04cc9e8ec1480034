/*
 * Builds length-prefixed binary records: each RawRecord owns a MemoryStream and appends items,
 * where every item is a length header followed by big-endian payload bytes, and each item bumps a
 * counter. The static CreateFrom factories turn send events, drives, front-end timings, resource
 * events, transaction views, active services, profiles, connection stats and call-tracing info
 * into field sequences whose order is the wire layout. Nested structures are built as separate
 * RawRecords and embedded with WriteRecord, which prefixes the nested item count, so a record is a
 * tree written bottom-up. Nullable fields use a zero length for absent and a 0x01 marker byte for
 * present. Encoded integers drop redundant leading bytes, and zero takes only its length byte.
 */
using System;
using System.IO;
using System.Text;
using aries.lang.profile;
using aries.@extension;
using aries.runtime.recorder;
using aries.runtime.tracer;

namespace aries.lang.@record
{
    /// <summary>
    /// Append-only buffer: nothing is rewritten, so fields must be written in exactly the order the
    /// reader expects. A nested record must be complete before it is passed to WriteRecord, because
    /// its length and item count are taken at that moment.
    /// </summary>
    public class RawRecord
    {
        /// <summary>
        /// Holds every byte written so far; readers copy only up to Length, since GetBuffer can
        /// return a larger backing array.
        /// </summary>
        private readonly MemoryStream _ms = new MemoryStream();
        /// <summary>
        /// Counts top-level items and is incremented only by writeItemLength; writeVarLength
        /// headers and the raw type word of the typed constructor are not counted. WriteRecord
        /// reads this value to write the nested item count.
        /// </summary>
        private int _itemCount;
        public RawRecord()
        {
        }

        /// <summary>
        /// Starts the buffer with dataType as a bare four-byte big-endian int, with no length
        /// header and no item count increment, so it comes before all items.
        /// </summary>
        public RawRecord(aries.core.AgentSendPriority a, aries.core.RootRawDataType dataType)
        {
            writeRawInt(_ms, (int)dataType);
        }

        /// <summary>
        /// Layout: fixed 8-byte key, two encoded start-time slots, nullable directory path, encoded
        /// size and modification time, then a trailing byte 2.
        /// </summary>
        public static RawRecord CreateFromSendEvent(long key, long startTime, string dirPath, long dirSize,
            DateTime lastModified)
        {
            var data = new RawRecord();
            // The modification time is converted to UTC before it becomes milliseconds, so the
            // written value does not shift with the host's time zone.
            var javaLastModified = TimeUtil.ToJavaTimeMillis(lastModified.ToUniversalTime());

            data.WriteInt64(key);
            data.WriteEncodedInt64(startTime);
            data.WriteEncodedInt64(startTime);
            data.WriteString(dirPath, true);
            data.WriteEncodedInt64(dirSize);
            data.WriteEncodedInt64(javaLastModified);
            data.WriteByte(2);

            return data;
        }

        /// <summary>
        /// Each drive becomes a non-nullable nested record holding name, total size, available free
        /// space and total free space; with no drives the result has zero items.
        /// </summary>
        internal static RawRecord CreateFromDriveInfo()
        {
            var data = new RawRecord();
            var drives = DriveSystemInfo.GetDrives();
            foreach (var driveInfo in drives)
            {
                var data2 = new RawRecord();
                var rd = GetDiskSpaceInfo(driveInfo);
                data2.WriteString(driveInfo.Name);
                data2.WriteEncodedInt64(driveInfo.TotalSize);
                data2.WriteEncodedInt64(driveInfo.AvailableFreeSpace);
                data2.WriteEncodedInt64(driveInfo.TotalFreeSpace);
                // Non-nullable embedding always writes the nested item count, which is 4 here.
                data.WriteRecord(data2, false);
            }
            return data;
        }

        private static DiskOrPartition GetDiskSpaceInfo(DriveSystemInfo driveInfo)
        {
            return new DiskOrPartition(driveInfo.GetName(), driveInfo.TotalSize,
                driveInfo.AvailableFreeSpace, driveInfo.TotalFreeSpace);
        }

        /// <summary>
        /// Times are written as fixed 4-byte ints in the order dom, render, request, response, dns,
        /// which differs from the parameter order; a reader decodes by position, so this order must
        /// be kept.
        /// </summary>
        public static RawRecord CreateFromFrontMeasure(long txid, int domTime, int renderTime,
            int dnsTime, int requestTime, int responseTime,
            string appId, string pageLoadId)
        {
            var data = new RawRecord();
            data.WriteInt64(txid);
            data.WriteInt32(domTime);
            data.WriteInt32(renderTime);
            data.WriteInt32(requestTime);
            data.WriteInt32(responseTime);
            data.WriteInt32(dnsTime);


            // Both ids use the nullable string form: null or empty gives a single 0x00, otherwise
            // length+1, a 0x01 marker and the UTF-8 bytes.
            data.WriteString(appId, true);
            data.WriteString(pageLoadId, true);
            return data;
        }

        /// <summary>
        /// Fields go in the order key, name, contents, modification time, type byte, size; the
        /// final null bytes field still occupies its slot as a single zero-length item.
        /// </summary>
        public static RawRecord CreateFromResourceEvent(DeployResourceRecord d)
        {
            var data = new RawRecord();
            data.WriteInt64(d.DeployEventKey);
            data.WriteString(d.ResourceName);
            data.WriteString(d.Contents);
            data.WriteEncodedInt64(d.LastModified);
            data.WriteByte(d.ResType);
            data.WriteEncodedInt64(d.Size);
            data.WriteNullableBytes(null);
            return data;
        }

        /// <summary>
        /// Transaction summary layout; the constants near the end (-1 start wall time, zero cache
        /// counters) fill slots the reader expects, and each zero costs just one length byte.
        /// </summary>
        public static RawRecord CreateFromXViewData(XViewPointRecord x)
        {
            var data = new RawRecord ();

            data.WriteByte(x.XType);
            data.WriteEncodedInt64(x.EndTime);
            data.WriteEncodedInt64(x.ElapsedTime);
            data.WriteEncodedInt64(x.CpuTime);
            data.WriteEncodedInt32(x.SqlCount);
            data.WriteEncodedInt64(x.SqlTime);
            data.WriteEncodedInt32(x.ExternalCallCount);
            data.WriteEncodedInt64(x.ExternalCallTime);
            data.WriteEncodedInt32(x.FetchCount);
            data.WriteEncodedInt64(x.FetchTime);

            data.WriteInt64(x.Txid); //long(8)
            data.WriteNullableBytes(x.Ipaddr); //byte array

            data.WriteEncodedInt64(x.Wmonid);
            data.WriteEncodedInt32(x.UserHash);

            data.WriteNullableBytes(x.Guid);

            data.WriteEncodedInt32(x.BrowserHash);
            data.WriteInt16(x.ErrorTypeOrZero);

            // Caller info is null when there is no caller or the caller id is not positive;
            // nullable WriteRecord then writes a single 0x00.
            var callInfo = CreateFromIncomingCallInfo(x.IncomingRemoteCallInfo);
            data.WriteRecord(callInfo, true);

            // Service hash is a fixed 4-byte int, five bytes with its length, even when it is
            // zero.
            data.WriteInt32(x.ServiceHash);

            // X_VIEW / X_WEBSERVICE_XVIEW
            data.WriteEncodedBool(x.AjaxCall); // Ajax or not
            data.WriteEncodedInt64(x.AjaxCallersTxId); // relation (parent TxId)
            data.WriteEncodedInt16(x.AjaxIndex); // relation order

            data.WriteEncodedInt64(-1); //StartWallTime

            data.WriteEncodedInt32(0); //cacheCount
            data.WriteEncodedInt32(0); //cacheHitCount

            data.WriteEncodedInt32(x.HttpStatusCodeOrZero);

            return data;
        }

        /// <summary>
        /// Snapshot of a running service at time now: elapsed time, identity fields, caller info,
        /// CPU time, current data source and connection, then what the service is doing at this
        /// moment and its outgoing call.
        /// </summary>
        public static RawRecord CreateFromActiveObject(ActiveObject o, long now)
        {
            var data = new RawRecord();
         
            data.WriteInt32(o.ServiceHash);
            // Elapsed is now minus start_time; for example, now 5000 and start 4200 gives 800,
            // which is written as two payload bytes after its length.
            data.WriteEncodedInt64(now - o.start_time);
            data.WriteInt64(o.TxID);
            data.WriteEncodedInt64(o.wmonid);
            data.WriteEncodedInt32(o.ContextId);

            data.WriteNullableBytes(o.ipaddr);

            // Only incoming-type services carry caller info; other types get a zero-length
            // placeholder, so later field positions stay the same.
            if (o.incomigType == aries.core.IncomigOutgoingDef.INCOMING)
            {
                // With agent id 0 or less this returns null, which the nullable embed turns into a
                // single zero byte.
                var callInfo = CreateFromIncomingCallInfo(o.incomingKey, o.incomingSid, o.incomingAgentId);
                data.WriteRecord(callInfo, true);
            }
            else
            {
                data.WriteNullableBytes(null);
            }

            data.WriteEncodedInt64(o.getThreadCpuTime());

            data.WriteString(o.runningDataSourceName);

            data.WriteString(o.runningConnectionName);

            var sqlCall = o.sqlCall;
            OutgoingRemoteCallInfo call = null;

            // These defaults describe an idle service: mode NONE, hash 0, elapsed 0 and no
            // outgoing call.
            byte activeStep = aries.core.ActiveServiceRunningModeDef.NONE;
            int activeHash = 0;
            long activeElapsed = 0;

            // sql_hash == runningSqlKey, externalCall
            if (o.sql_hash != 0)
            {
                // A nonzero sql_hash takes precedence over an external call. sql_start_time is
                // subtracted from the time since service start, so now 1000, start_time 400 and
                // sql_start_time 100 give 500.
                activeStep = aries.core.ActiveServiceRunningModeDef.SQL;
                activeHash = o.sql_hash;
                activeElapsed = now - o.start_time - o.sql_start_time;
                if (sqlCall != null)
                {
                    // Outgoing call info comes from the SQL call object only when one is attached.
                    call = sqlCall.outgoingRemoteCallInfo;
                }
            }
            else if (o.externalCall != null)
            {
                // External-call elapsed is the time since service start minus the call's STime
                // offset, clamped below at 0.
                activeStep = aries.core.ActiveServiceRunningModeDef.EXTERNALCALL;
                activeHash = o.externalCall.MethodDescHash;
                activeElapsed = (now - o.start_time) - o.externalCall.STime;
                if (activeElapsed < 0)
                {
                    activeElapsed = 0; // for deep recursive call
                }
                // The external call's outgoing info is taken without a null check, so it may still
                // be null and then fall to the placeholder below.
                call = o.externalCall.outgoingRemoteCallInfo;
            }

            data.WriteByte(activeStep); // 1:sql, 2:externalCall
            data.WriteEncodedInt32(activeHash); // Key of HashText for parseSQL or className.method ...
            // Elapsed is narrowed to int before encoding, so this slot carries at most 32-bit
            // values.
            data.WriteEncodedInt32((int) activeElapsed);

            data.WriteEncodedInt32(o.runningSherpaOracleSequence); //seq
            data.WriteString(o.runningSherpaOracleInstanceName); //sherpaOracleInstanceName

            // DISTRIBUTED TRACING v 2.0
            if (call == null)
            {
                // No SQL or external call, or one without outgoing info, leaves a zero-length
                // placeholder here.
                data.WriteNullableBytes(null);
            }
            else
            {
                var callInfo = CreateFromOutgoingCallInfo(call);
                data.WriteRecord(callInfo, true);
            }

            data.WriteEncodedInt32(o.sql_count); // WriteEncodedInt32
            data.WriteEncodedInt32(o.fetch_count); // WriteEncodedInt32
            data.WriteEncodedInt32(o.status); // WriteEncodedInt32
            data.WriteEncodedInt64(o.start_time); // WriteEncodedInt64
            // Two fixed zero slots, each written as a lone 0x00 length.
            data.WriteEncodedInt32(0);
            data.WriteEncodedInt64(0);
            data.WriteString(null, true); // activePreparedStatementQueryString
            data.WriteEncodedInt64(-1); // activeStartWallTime
            data.WriteEncodedInt32(o.runningProfileNumberOrN1);
            return data;
        }

        /// <summary>
        /// Header of transaction id and service hash, then the profile list as one non-nullable
        /// nested record whose item count equals piDataLength.
        /// </summary>
        public static RawRecord CreateFromProfile(long txId, int serviceHash, PiData[] piData, int piDataLength)
        {
            var rd = new RawRecord();
            rd.WriteInt64(txId);
            rd.WriteInt32(serviceHash);
            var rd2 = CreateFromProfileList(piData, piDataLength);
            rd.WriteRecord(rd2, false);
            return rd;
        }

        /// <summary>
        /// Uses WriteListRecord: the item count followed directly by the items, with no outer byte
        /// length, unlike CreateFromProfile. Because that count header is not counted, rd.ItemCount
        /// stays 0.
        /// </summary>
        public static RawRecord CreateFromRemainedProfile(PiData[] piData, int piDataLength)
        {
            RawRecord rd = new RawRecord();
            RawRecord rd2 = RawRecord.CreateFromProfileList(piData, piDataLength);
            rd.WriteListRecord(rd2);
            return rd;
        }

        /// <summary>
        /// Only the first length entries are used, so length must not exceed profiles.Length; a
        /// null entry throws when its type is read.
        /// </summary>
        private static RawRecord CreateFromProfileList(PiData[] profiles, int length)
        {
            var data = new RawRecord();
            for (var i = 0; i < length; i++)
            {
                var data2 = CreateFromPiData(profiles[i]);
                data.WriteRecord(data2, false);
            }
            return data;
        }

        /// <summary>
        /// Each entry is three items: the type byte, a nested (idx, pidx) record and a nested
        /// type-specific detail record.
        /// </summary>
        private static RawRecord CreateFromPiData(PiData data)
        {
            var rd = new RawRecord();
            rd.WriteByte(data.type);

            var rd2 = new RawRecord();
            rd2.WriteEncodedInt32(data.idx);
            rd2.WriteEncodedInt32(data.pidx);

            // For example, idx 3 and pidx 1 give a 4-byte body of two items, written as 0x05 0x02
            // 0x01 0x03 0x01 0x01.
            rd.WriteRecord(rd2, false);

            var rd3 = GetProfileDetailRecord(data, data.type);
            rd.WriteRecord(rd3, false);

            return rd;
        }

        /// <summary>
        /// Picks the detail writer by type code. The as-cast yields null if the object's class does
        /// not match its code, and that writer then throws on its first field access. An unknown
        /// type returns null, which WriteRecord encodes as a zero-length item.
        /// </summary>
        private static RawRecord GetProfileDetailRecord(PiData data, byte type)
        
        {
            switch (type)
            {
                case PiData.TYPE_METHOD:
                    return CreateFromProfile_Method(data as PiMethod);
                case PiData.TYPE_EXTERNAL_CALL:
                    return CreateFromProfile_ExternalCall(data as PiExternalCall);
                case PiData.TYPE_SQL_EXEC:
                    return CreateFromProfile_SqlExec(data as PiSql);
                case PiData.TYPE_SQL_FETCH:
                    return CreateFromProfile_SqlFetch(data as PiSqlFetch);
                case PiData.TYPE_MESSAGE:
                    return CreateFromProfile_Message(data as PiMessage);
                case PiData.TYPE_DBMESSAGE:
                    return CreateFromProfile_DbMessage(data as PiDBMessage);
                case PiData.TYPE_METHOD_PARAM:
                    return CreateFromProfile_MethodParam(data as PiMethodParameter);
                case PiData.TYPE_METHOD_RETURN:
                    return CreateFromProfile_MethodReturn(data as PiMethodReturn);
                case PiData.ERROR:
                    return CreateFromProfile_Error(data as PiError);
            }

            return null;
        }

        /// <summary>
        /// Start time and start CPU, then error type and message key nested in one record.
        /// </summary>
        public static RawRecord CreateFromProfile_Error(PiError p)
        {
            var rd = new RawRecord();
            rd.WriteEncodedInt64(p.STime);
            rd.WriteEncodedInt64(p.SCpu);
            var rd2 = new RawRecord();
            rd2.WriteInt16(p.errorType);
            rd2.WriteEncodedInt32(p.messageTextKeyOrZero);

            rd.WriteRecord(rd2, false);
            return rd;
        }

        /// <summary>
        /// Start, start CPU, duration, CPU, method key, error text key and the auto flag, all in
        /// variable-width form.
        /// </summary>
        public static RawRecord CreateFromProfile_Method(PiMethod p)
        {
            var rd = new RawRecord();
            rd.WriteEncodedInt64(p.STime);
            rd.WriteEncodedInt64(p.SCpu);
            rd.WriteEncodedInt64(p.Time);
            rd.WriteEncodedInt64(p.Cpu);
            rd.WriteEncodedInt32(p.key);

            rd.WriteEncodedInt32(p.errTextKey);
            rd.WriteEncodedBool(p.auto);

            return rd;
        }

        /// <summary>
        /// Outgoing call info is nullable, so a missing one costs one byte; XType is narrowed to a
        /// byte, and the two hashes are fixed 4-byte ints.
        /// </summary>
        static RawRecord CreateFromProfile_ExternalCall(PiExternalCall p)
        {
            var rd = new RawRecord();
            rd.WriteEncodedInt64(p.STime);
            rd.WriteEncodedInt64(p.SCpu);
            rd.WriteEncodedInt64(p.Time);
            rd.WriteEncodedInt64(p.Cpu);

            var rd2 = CreateFromOutgoingCallInfo(p.outgoingRemoteCallInfo);
            rd.WriteRecord(rd2, true);

            rd.WriteByte((byte) p.XType);
            rd.WriteInt32(p.NamingHash);
            rd.WriteInt32(p.MethodDescHash);

            rd.WriteEncodedInt32(p.ErrTextKey);

            return rd;
        }

        /// <summary>
        /// Layout: timings, nullable outgoing call, execute method byte, fixed SQL key, instance
        /// sequence and name, inline and bound parameter lists, error key, an empty nullable string
        /// slot, data source name, and start wall time -1.
        /// </summary>
        public static RawRecord CreateFromProfile_SqlExec(PiSql p)
        {
            var rd = new RawRecord();
            rd.WriteEncodedInt64(p.STime);
            rd.WriteEncodedInt64(p.SCpu);
            rd.WriteEncodedInt64(p.Time);
            rd.WriteEncodedInt64(p.Cpu);

            // DISTRIBUTED TRACING v 2.0
            var call = CreateFromOutgoingCallInfo(p.outgoingRemoteCallInfo);
            rd.WriteRecord(call, true); // OK

            rd.WriteByte(p.executeMethod); // OK
            rd.WriteInt32(p.key); // OK

            rd.WriteEncodedInt32(p.sherpaOracleSequence); // OK
            rd.WriteString(p.sherpaOracleInstanceName); // OK

            // inline paramter
            var rd3 = CreateFromInlineParameters(p.inlineParameters);
            // Parameter lists are embedded non-nullable, so an empty or null list still writes
            // 0x01 0x00: length 1, covering a zero item count.
            rd.WriteRecord(rd3, false);

            // bind parameter
            var rd2 = CreateFromBoundParameters(p.IsStoredProcedure, p.boundParameters);
            rd.WriteRecord(rd2, false);

            rd.WriteEncodedInt32(p.errTextKey); // OK

            rd.WriteString(null, true); // OK
            // DB name
            rd.WriteString(p.dataSourceOrConnectionName, true); // OK

            // StartWallTime
            rd.WriteEncodedInt64(-1);

            return rd;
        }

        /// <summary>
        /// Each inline parameter becomes a record of its value string and char index; an index of
        /// -1 is written as the single byte 0xFF after its length.
        /// </summary>
        private static RawRecord CreateFromInlineParameters(System.Collections.Generic.List<InlineParameter> inlineParameters)
        {
            var rd = new RawRecord();
            if (inlineParameters != null)
            {
                foreach (var param in inlineParameters)
                {
                    var rd2 = new RawRecord();
                    rd2.WriteString(param.value);
                    rd2.WriteEncodedInt32(param.charIndexOrN1);
                    rd.WriteRecord(rd2, false);
                }
            }

            return rd;
        }

        private static RawRecord CreateFromBoundParameters(bool isStoredProcedure, System.Collections.Generic.List<BoundParameter> boundParameters)
        {
            var rd = new RawRecord();
            if (boundParameters != null)
            {
                foreach (var param in boundParameters)
                {
                    if (param == null)
                        continue;

                    // oracle procedure return
                    if (!isStoredProcedure && param.startCharIndexOrN1 == -1)
                        continue;

                    // Null parameters, and for non-procedure statements those with start index -1,
                    // are skipped, so the list count reflects only the parameters written.
                    var rd2 = new RawRecord();
                    rd2.WriteString(param.key);
                    rd2.WriteString(param.value);
                    rd2.WriteByte(param.type);
                    rd2.WriteEncodedInt32(param.startCharIndexOrN1);
                    rd2.WriteEncodedInt32(param.endCharIndexOrN1);
                    rd.WriteRecord(rd2, false);
                }
            }
            return rd;
        }

        private static RawRecord CreateFromProfile_SqlFetch(PiSqlFetch p)
        {
            var rd = new RawRecord();
            rd.WriteEncodedInt64(p.STime);
            rd.WriteEncodedInt64(p.SCpu);
            rd.WriteEncodedInt64(p.Time);
            rd.WriteEncodedInt32(p.count);

            return rd;
        }

        public static RawRecord CreateFromProfile_Message(PiMessage p)
        {
            var rd = new RawRecord();
            rd.WriteEncodedInt64(p.STime);
            rd.WriteEncodedInt64(p.SCpu);
            rd.WriteEncodedInt64(p.Time);
            rd.WriteString(p.message, true);
            return rd;
        }

        private static RawRecord CreateFromProfile_DbMessage(PiDBMessage p)
        {
            var rd = new RawRecord();
            rd.WriteEncodedInt64(p.STime);
            rd.WriteEncodedInt64(p.SCpu);
            rd.WriteEncodedInt64(p.Time);
            rd.WriteEncodedInt64(p.Cpu);

            rd.WriteByte(p.xtype);

            rd.WriteString(p.message, true);

            rd.WriteEncodedInt64(p.txid);
            return rd;
        }

        private static RawRecord CreateFromProfile_MethodParam(PiMethodParameter p)
        {
            var rd = new RawRecord();
            rd.WriteEncodedInt64(p.STime);
            rd.WriteEncodedInt64(p.SCpu);
            rd.WriteInt32(p.key);
            rd.WriteString(p.param);

            return rd;
        }

        private static RawRecord CreateFromProfile_MethodReturn(PiMethodReturn p)
        {
            var rd = new RawRecord();
            rd.WriteEncodedInt64(p.STime);
            rd.WriteEncodedInt64(p.SCpu);
            rd.WriteInt32(p.key);
            rd.WriteString(p.ret);

            return rd;
        }

        /// <summary>
        /// _stat must hold at least two values; they follow the fixed name "default", and the three
        /// items are wrapped in an outer record, so the result has exactly one item.
        /// </summary>
        public static RawRecord CreateFromDbConnectionInfo(int[] _stat)
        {
            var rd = new RawRecord();
            rd.WriteString("default");
            rd.WriteEncodedInt32(_stat[0]);
            rd.WriteEncodedInt32(_stat[1]);
            var rd2 = new RawRecord();
            rd2.WriteRecord(rd, false);
            return rd2;
        }

        /// <summary>
        /// Returns null for a non-positive agentId, so callers' nullable WriteRecord writes a
        /// single zero byte; otherwise it writes key, sid and agentId as fixed 8-, 2- and 4-byte
        /// items.
        /// </summary>
        public static RawRecord CreateFromIncomingCallInfo(long key, short sid, int agentId)
        {
            // DISTRIBUTED TRACING v 2.0
            if (agentId <= 0)
            {
                return null;
            }

            var r = new RawRecord();
            r.WriteInt64(key);
            r.WriteInt16(sid);
            r.WriteInt32(agentId);
            return r;
        }

        /// <summary>
        /// A null info or a zero CallerOid yields null; a negative CallerOid passes this check, but
        /// the overload it calls then returns null.
        /// </summary>
        public static RawRecord CreateFromIncomingCallInfo(IncomingRemoteCallInfo irc)
        {
            // DISTRIBUTED TRACING v 2.0
            if (irc != null && irc.CallerOid != 0L)
            {
                return CreateFromIncomingCallInfo(irc.CallKey, irc.DomainId, irc.CallerOid);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Layout: call type byte, nullable address record, then request key, receiver sid,
        /// instance id and method hash, each costing one byte when zero.
        /// </summary>
        public static RawRecord CreateFromOutgoingCallInfo(OutgoingRemoteCallInfo orc)
        {
            // DISTRIBUTED TRACING v 2.0
            if (orc == null)
            {
                return null;
            }
            var data = new RawRecord();
            data.WriteByte(orc.remoteCallType);
            var result = CreateFromIpPort(orc.remoteIpPortOrNull);
            data.WriteRecord(result, true);
            data.WriteEncodedInt64(orc.httpRequestKeyOrZero);
            data.WriteEncodedInt16(orc.receiverSidOrZero);
            data.WriteEncodedInt32(orc.receiverInstanceOidOrZero);
            data.WriteEncodedInt32(orc.fullMethodDescriptionHashKeyOrZero); // hash Key
            return data;
        }

        /// <summary>
        /// An absent address gives an empty record, which the caller's nullable WriteRecord
        /// collapses to a single zero byte.
        /// </summary>
        private static RawRecord CreateFromIpPort(IpPort ipInfo)
        {
            var result = new RawRecord();
            if (ipInfo != null)
            {
                result.WriteString(ipInfo.ipAddress);		// varLen + 4byte
                result.WriteEncodedInt32(ipInfo.port); // default encodedInt32	 // remotePort
            }
            return result;
        }

        /// <summary>
        /// Number of counted items written so far; WriteRecord embeds it as the nested count.
        /// </summary>
        public int ItemCount
        {
            get { return _itemCount; }
        }

        /// <summary>
        /// Fixed-width writers put their byte count as the item length and then the value
        /// big-endian; WriteInt32(5) gives 0x04 0x00 0x00 0x00 0x05.
        /// </summary>
        public void WriteInt16(short value)
        {
            writeItemLength(_ms, 2);
            writeRawShort(_ms, value);
        }

        public void WriteInt32(int value)
        {
            writeItemLength(_ms, 4);
            writeRawInt(_ms, value);
        }

        /// <summary>
        /// Keys and transaction ids use this fixed form, nine bytes including the length.
        /// </summary>
        public void WriteInt64(long value)
        {
            writeItemLength(_ms, 8);
            writeRawLong(_ms, value);
        }

        /// <summary>
        /// The item length here is the element count, not a byte count; each float then gets an
        /// uncounted 0x04 prefix, so two floats take 1 + 2*5 = 11 bytes. A null array throws.
        /// </summary>
        public void WriteFloats32(float[] values)
        {
            writeItemLength(_ms, values.Length);
            for (var i = 0; i < values.Length; i++)
            {
                writeRawLength(_ms, 4);
                writeRawFloat(_ms, values[i]);
            }
        }

        public void WriteByte(byte value)
        {
            writeItemLength(_ms, 1);
            _ms.WriteByte(value);
        }

        public void WriteString(string txt)
        {
            WriteString(txt, false);
        }

        /// <summary>
        /// Null and empty both give a single 0x00. For other text, nullable adds a 0x01 marker
        /// counted in the length: "ab" gives 0x03 0x01 0x61 0x62, and the non-nullable form gives
        /// 0x02 0x61 0x62. The length counts UTF-8 bytes, not characters.
        /// </summary>
        public void WriteString(string txt, bool nullable)
        {
            if (string.IsNullOrEmpty(txt))
            {
                writeItemLength(_ms, 0);
            }
            else
            {
                var contents = Encoding.UTF8.GetBytes(txt);
                if (nullable)
                {
                    writeItemLength(_ms, contents.Length + 1);
                    _ms.WriteByte(1);
                }
                else
                {
                    writeItemLength(_ms, contents.Length);
                }
                _ms.Write(contents, 0, contents.Length);
            }
        }

        /// <summary>
        /// Writes the list's item count as an uncounted header and then its bytes with no
        /// byte-length prefix, so this record's ItemCount does not grow; a null list writes a
        /// counted 0x00 instead.
        /// </summary>
        public void WriteListRecord(RawRecord listData)
        {
            if (listData != null)
            {
                /* size of ListRecord + ListRecord.items */
                writeVarLength(_ms, listData.ItemCount);

                var streamListData = listData.GetStream();
                _ms.Write(streamListData.GetBuffer(), 0, (int)streamListData.Length);
            }
            else
            {
                writeItemLength(_ms, 0);
            }
        }

        /// <summary>
        /// The nullable form is the absent marker 0x00; the non-nullable form writes 0x01 0x00, the
        /// same bytes as embedding an empty record, and counts one item.
        /// </summary>
        public void WriteEmpty(bool nullable)
        {
            if (nullable)
            {
                writeItemLength(_ms, 0);
            }
            else
            {
                writeVarLength(_ms, 1);
                writeItemLength(_ms, 0);
            }
        }

        /// <summary>
        /// Embeds a finished record as one item whose length is header plus body, the header being
        /// an optional 0x01 presence marker and the nested item count. A nullable record of 2 items
        /// in 5 bytes becomes 0x07 0x01 0x02 followed by those 5 bytes. A nullable record with zero
        /// items collapses to 0x00, like null.
        /// </summary>
        public void WriteRecord(RawRecord rawData, bool nullable)
        {
            if (rawData != null)
            {
                var rds = rawData.GetStream();
                // The header is built in its own stream because its size must be known before the
                // outer length is written.
                var rdh = new MemoryStream();

                if (nullable)
                {
                    if (rawData.ItemCount == 0)
                    {
                        writeItemLength(_ms, 0);
                        return;
                    }

                    // The presence marker appears only in the nullable form, so the reader must
                    // know which form each field uses.
                    rdh.WriteByte(1);
                }

                writeVarLength(rdh, rawData.ItemCount);

                writeItemLength(_ms, (int)rds.Length + (int)rdh.Length);
                _ms.Write(rdh.GetBuffer(), 0, (int)rdh.Length);
                _ms.Write(rds.GetBuffer(), 0, (int)rds.Length);
            }
            else
            {
                writeItemLength(_ms, 0);
            }
        }

        /// <summary>
        /// Null gives 0x00; any array, even an empty one, gets length+1 and a 0x01 marker, so an
        /// empty array (0x01 0x01) stays distinct from null.
        /// </summary>
        public void WriteNullableBytes(byte[] contents)
        {
            if (contents != null)
            {
                writeItemLength(_ms, contents.Length + 1);
                _ms.WriteByte(1);
                _ms.Write(contents, 0, contents.Length);
            }
            else
            {
                writeItemLength(_ms, 0);
            }
        }

        /// <summary>
        /// Private, so only the factories in this class write booleans.
        /// </summary>
        void WriteEncodedBool(bool value)
        {
            writeEncodedBool(_ms, value);
        }

        public void WriteEncodedInt16(short value)
        {
            writeEncodedInt16(_ms, value);
        }

        public void WriteEncodedInt32(int value)
        {
            writeEncodedInt32(_ms, value);
        }

        public void WriteEncodedInt64(long value)
        {
            writeEncodedInt64(_ms, value);
        }

        public void WriteFloat(float value)
        {
            writeItemLength(_ms, 4);
            writeRawFloat(_ms, value);
        }

        /// <summary>
        /// Returns the live buffer, not a copy; writing to it changes this record without updating
        /// ItemCount.
        /// </summary>
        public MemoryStream GetStream()
        {
            return _ms;
        }

        /// <summary>
        /// Copies only the first Length bytes, because GetBuffer can return a larger backing array.
        /// </summary>
        public void WriteToStream(Stream stream)
        {
            var ms = GetStream();
            stream.Write(ms.GetBuffer(), 0, (int)ms.Length);
        }

        /// <summary>
        /// BitConverter yields host byte order, and writeBigEndian reverses the array in place,
        /// giving big-endian output on little-endian hosts.
        /// </summary>
        private static void writeRawFloat(Stream outStream, float value)
        {
            var bytes = BitConverter.GetBytes(value);
            writeBigEndian(outStream, bytes);
        }

        private static void writeBigEndian(Stream outStream, byte[] temp)
        {
            Array.Reverse(temp);
            outStream.Write(temp, 0, temp.Length);
        }

        /// <summary>
        /// false costs a single 0x00 length; true is 0x01 0x01.
        /// </summary>
        private void writeEncodedBool(Stream outStream, bool value)
        {
            if (!value)
            {
                writeItemLength(outStream, 0);
            }
            else
            {
                writeItemLength(outStream, 1);
                outStream.WriteByte(1);
            }
        }

        /// <summary>
        /// Zero writes only its length byte; any other value uses the fewest big-endian bytes that
        /// keep its sign in two's complement, so 100 is 0x01 0x64 and -129 is 0x02 0xFF 0x7F.
        /// </summary>
        private void writeEncodedInt16(Stream outStream, short value)
        {
            if (value == 0)
            {
                writeItemLength(outStream, 0);
            }
            else if (value < 0)
            {
                if (value >= -128)
                {
                    writeItemLength(outStream, 1);
                    outStream.WriteByte((byte)value);
                }
                else
                {
                    writeItemLength(outStream, 2);
                    writeRawShort(outStream, value);
                }
            }
            else
            {
                if (value <= 127)
                {
                    writeItemLength(outStream, 1);
                    outStream.WriteByte((byte)value);
                }
                else
                {
                    writeItemLength(outStream, 2);
                    writeRawShort(outStream, value);
                }
            }
        }

        /// <summary>
        /// The same rule extended with a 3-byte form: 200 becomes 0x02 0x00 0xC8 and 100000 becomes
        /// 0x03 0x01 0x86 0xA0; the reader must sign-extend short payloads.
        /// </summary>
        private void writeEncodedInt32(Stream outStream, int value)
        {
            if (value == 0)
            {
                writeItemLength(outStream, 0);
            }
            else if (value < 0)
            {
                if (value >= -128)
                {
                    writeItemLength(outStream, 1);
                    outStream.WriteByte((byte)value);
                }
                else if (value >= -32768)
                {
                    writeItemLength(outStream, 2);
                    writeRawShort(outStream, (short)value);
                }
                else if (value >= -8388608)
                {
                    writeItemLength(outStream, 3);
                    // writeRawInt3 keeps the low 24 bits, so -8388608 is written as 0x80 0x00
                    // 0x00.
                    writeRawInt3(outStream, value);
                }
                else
                {
                    writeItemLength(outStream, 4);
                    writeRawInt(outStream, value);
                }
            }
            else
            {
                if (value <= 127)
                {
                    writeItemLength(outStream, 1);
                    outStream.WriteByte((byte)value);
                }
                else if (value <= 32767)
                {
                    writeItemLength(outStream, 2);
                    writeRawShort(outStream, (short)value);
                }
                else if (value <= 8388607)
                {
                    writeItemLength(outStream, 3);
                    writeRawInt3(outStream, value);
                }
                else
                {
                    writeItemLength(outStream, 4);
                    writeRawInt(outStream, value);
                }
            }
        }

        /// <summary>
        /// Extends the thresholds to 5-, 6- and 7-byte forms at the signed limits of 40, 48 and 56
        /// bits; 10000000000 exceeds the int range and is written as 0x05 0x02 0x54 0x0B 0xE4 0x00.
        /// </summary>
        private void writeEncodedInt64(Stream outStream, long value)
        {
            if (value == 0)
            {
                writeItemLength(outStream, 0);
            }
            else if (value < 0)
            {
                if (value >= -128L)
                {
                    writeItemLength(outStream, 1);
                    outStream.WriteByte((byte)value);
                }
                else if (value >= -32768L)
                {
                    writeItemLength(outStream, 2);
                    writeRawShort(outStream, (short)value);
                }
                else if (value >= -8388608L)
                {
                    writeItemLength(outStream, 3);
                    writeRawInt3(outStream, (int)value);
                }
                else if (value >= -2147483648L)
                {
                    writeItemLength(outStream, 4);
                    writeRawInt(outStream, (int)value);
                }
                else if (value >= -549755813888L)
                {
                    writeItemLength(outStream, 5);
                    writeRawLong5(outStream, value);
                }
                else if (value >= -140737488355328L)
                {
                    writeItemLength(outStream, 6);
                    writeRawLong6(outStream, value);
                }
                else if (value >= -36028797018963968L)
                {
                    writeItemLength(outStream, 7);
                    writeRawLong7(outStream, value);
                }
                else
                {
                    writeItemLength(outStream, 8);
                    writeRawLong(outStream, value);
                }
            }
            else
            {
                if (value <= 127L)
                {
                    writeItemLength(outStream, 1);
                    outStream.WriteByte((byte)value);
                }
                else if (value <= 32767L)
                {
                    writeItemLength(outStream, 2);
                    writeRawShort(outStream, (short)value);
                }
                else if (value <= 8388607L)
                {
                    writeItemLength(outStream, 3);
                    writeRawInt3(outStream, (int)value);
                }
                else if (value <= 2147483647L)
                {
                    writeItemLength(outStream, 4);
                    writeRawInt(outStream, (int)value);
                }
                else if (value <= 549755813887L)
                {
                    writeItemLength(outStream, 5);
                    writeRawLong5(outStream, value);
                }
                else if (value <= 140737488355327L)
                {
                    writeItemLength(outStream, 6);
                    writeRawLong6(outStream, value);
                }
                else if (value <= 36028797018963967L)
                {
                    writeItemLength(outStream, 7);
                    writeRawLong7(outStream, value);
                }
                else
                {
                    writeItemLength(outStream, 8);
                    writeRawLong(outStream, value);
                }
            }
        }

        /// <summary>
        /// A length header that does not count as an item; it is used for nested item counts, list
        /// headers and float prefixes.
        /// </summary>
        private void writeVarLength(Stream outStream, int length)
        {
            writeRawLength(outStream, length);
        }

        /// <summary>
        /// Every counted item passes through here, which is what ItemCount reports.
        /// </summary>
        private void writeItemLength(Stream outStream, int length)
        {
            _itemCount++;
            writeRawLength(outStream, length);
        }

        /// <summary>
        /// Values up to 127 take one byte; larger ones get a marker 0xFE, 0xFD or 0xFC followed by
        /// 2, 3 or 4 big-endian bytes, so 300 becomes 0xFE 0x01 0x2C.
        /// </summary>
        private void writeRawLength(Stream outStream, int length)
        {
            if (length <= 0x7F)
            {
                outStream.WriteByte((byte)length);
            }
            else if (length <= 0x7FFF)
            {
                outStream.WriteByte(0xFE);
                writeRawShort(outStream, (short)length);
            }
            else if (length <= 0x7FFFFF)
            {
                outStream.WriteByte(0xFD);
                writeRawInt3(outStream, length);
            }
            else
            {
                outStream.WriteByte(0xFC);
                writeRawInt(outStream, length);
            }
        }

        /// <summary>
        /// Most significant byte first.
        /// </summary>
        private static void writeRawShort(Stream outStream, short s)
        {
            outStream.WriteByte((byte)((s & 0xFF00) >> 8));
            outStream.WriteByte((byte)((s & 0xFF) >> 0));
        }

        private static void writeRawInt3(Stream outStream, int value)
        {
            outStream.WriteByte((byte)((value & 0xFF0000) >> 16));
            outStream.WriteByte((byte)((value & 0xFF00) >> 8));
            outStream.WriteByte((byte)((value & 0xFF) >> 0));
        }

        private static void writeRawInt(Stream outStream, int value)
        {
            outStream.WriteByte((byte)((value & 0xFF000000) >> 24));
            outStream.WriteByte((byte)((value & 0xFF0000) >> 16));
            outStream.WriteByte((byte)((value & 0xFF00) >> 8));
            outStream.WriteByte((byte)((value & 0xFF) >> 0));
        }

        /// <summary>
        /// High 32 bits first, then the low 32 bits.
        /// </summary>
        private static void writeRawLong(Stream outStream, long value)
        {
            writeRawInt(outStream, (int)((value & unchecked((long)0xFFFFFFFF00000000UL)) >> 32));
            writeRawInt(outStream, (int)((value & 0x00000000FFFFFFFFL) >> 0));
        }

        /// <summary>
        /// writeRawLong5, 6 and 7 write the low 5, 6 or 7 bytes big-endian, dropping the upper
        /// bytes that the encoded-size check showed to be pure sign extension.
        /// </summary>
        private static void writeRawLong5(Stream outStream, long value)
        {
            outStream.WriteByte((byte)((value & 0x000000FF00000000L) >> 32));
            writeRawInt(outStream, (int)((value & 0x00000000FFFFFFFFL) >> 0));
        }

        private static void writeRawLong6(Stream outStream, long value)
        {
            outStream.WriteByte((byte)((value & 0x0000FF0000000000L) >> 40));
            outStream.WriteByte((byte)((value & 0x000000FF00000000L) >> 32));
            writeRawInt(outStream, (int)((value & 0x00000000FFFFFFFFL) >> 0));
        }

        private static void writeRawLong7(Stream outStream, long value)
        {
            outStream.WriteByte((byte)((value & 0x00FF000000000000L) >> 48));
            outStream.WriteByte((byte)((value & 0x0000FF0000000000L) >> 40));
            outStream.WriteByte((byte)((value & 0x000000FF00000000L) >> 32));
            writeRawInt(outStream, (int)((value & 0x00000000FFFFFFFFL) >> 0));
        }

        /// <summary>
        /// Debug form listing each written byte as a signed decimal followed by a comma, so 0x02
        /// 0x00 0xC8 prints as (2,0,-56,).
        /// </summary>
        public override string ToString()
        {
            StringBuilder s = new StringBuilder();
            var buffer = _ms.GetBuffer();
            for (int i = 0; i < _ms.Length; i++)
            {
                s.AppendFormat("{0},",(sbyte)buffer[i]);
            }
            return String.Format("({0})", s.ToString());
        }
    }
}
