using aries.core;

namespace aries.lang.record
{
    /// <summary>
    /// Holds the measurements of one traced request; every field starts at zero, false or null
    /// until a setter runs, and nothing checks ranges or consistency between fields.
    /// </summary>
    public class XViewPointRecord
    {
        /// <summary>
        /// The incoming remote call info.
        /// </summary>
        protected IncomingRemoteCallInfo incomingRemoteCallInfo;

        /// <summary>
        /// The x type.
        /// </summary>
        protected byte xtype;

        /// <summary>
        /// The end time.
        /// </summary>
        protected long endTime;

        /// <summary>
        /// The system oid.
        /// </summary>
        protected int sysOid;

        /// <summary>
        /// The elapsed time.
        /// </summary>
        protected long elapsedTime;

        /// <summary>
        /// The cpu time.
        /// </summary>
        protected long cpuTime;

        /// <summary>
        /// Number of SQLs.
        /// </summary>
        protected int sqlCount;

        /// <summary>
        /// The SQL time.
        /// </summary>
        protected long sqlTime;

        /// <summary>
        /// Number of fetches.
        /// </summary>
        protected int fetchCount;

        /// <summary>
        /// The fetch time.
        /// </summary>
        protected long fetchTime;

        /// <summary>
        /// Number of external calls.
        /// </summary>
        protected int externalCallCount;

        /// <summary>
        /// The external call time.
        /// </summary>
        protected long externalCallTime;

        /// <summary>
        /// The service hash.
        /// </summary>
        protected int serviceHash;

        /// <summary>
        /// The txid.
        /// </summary>
        protected long txid;

        /// <summary>
        /// The puid.
        /// </summary>
        protected long puid;

        /// <summary>
        /// The error type or zero.
        /// </summary>
        protected short errorTypeOrZero;

        /// <summary>
        /// The unique identifier.
        /// </summary>
        protected byte[] guid;

        /// <summary>
        /// The wmonid.
        /// </summary>
        protected long wmonid;

        /// <summary>
        /// The ipaddr.
        /// </summary>
        protected byte[] ipaddr;

        /// <summary>
        /// The browser hash.
        /// </summary>
        protected int browserHash;

        /// <summary>
        /// The user hash.
        /// </summary>
        protected int userHash;

        /// <summary>
        /// true to ajax call.
        /// </summary>
        protected bool ajaxCall;

        /// <summary>
        /// The callers txid.
        /// </summary>
        protected long ajaxCallersTxid;

        /// <summary>
        /// The ajax callindex.
        /// </summary>
        protected short ajaxIndex;

        /// <summary>
        /// The HTTP status code, or zero.
        /// </summary>
        public int HttpStatusCodeOrZero;

        /// <summary>
        /// Gets a value indicating whether the ajax call.
        /// </summary>
        /// <value>
        /// true if ajax call, false if not.
        /// </value>
        public bool AjaxCall
        {
            get
            {
                // Stays false unless setAjaxCall runs; nothing in this class clears it again once
                // set.
                return ajaxCall;
            }
        }

        /// <summary>
        /// Gets the callers txid for ajax.
        /// </summary>
        /// <value>
        /// The callers txid.
        /// </value>
        public long AjaxCallersTxId
        {
            get
            {
                // Zero when setAjaxCall was never called, so read it only when AjaxCall is true.
                return ajaxCallersTxid;
            }
        }

        /// <summary>
        /// Gets the ajax index.
        /// </summary>
        /// <value>
        /// The ajax index.
        /// </value>
        public short AjaxIndex
        {
            get
            {
                // Zero when setAjaxCall was never called, so read it only when AjaxCall is true.
                return ajaxIndex;
            }
        }

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
		public XViewPointRecord()
        {
            // do nothing
        }

        /// <summary>
        /// Gets or sets the incoming remote call info.
        /// </summary>
        /// <value>
        /// Information describing the incoming remote call.
        /// </value>
        public IncomingRemoteCallInfo IncomingRemoteCallInfo
        {
            get
            {
                return incomingRemoteCallInfo;
            }
            set
            {
                // Stored as given, null included; the getter returns whatever was last set.
                this.incomingRemoteCallInfo = value;
            }
        }

        /// <summary>
        /// Gets or sets type of the x.
        /// </summary>
        /// <value>
        /// The type of the x.
        /// </value>
        public virtual byte XType
        {
            get
            {
                // Holds a raw byte with no check that it matches any XViewPointDef constant.
                return this.xtype;
            }
            set
            {
                this.xtype = value;
            }
        }

        /// <summary>
        /// Gets or sets the time of the end.
        /// </summary>
        /// <value>
        /// The time of the end.
        /// </value>
        public virtual long EndTime
        {
            get
            {
                return this.endTime;
            }
            set
            {
                this.endTime = value;
            }
        }

        /// <summary>
        /// Gets or sets the system oid.
        /// </summary>
        /// <value>
        /// The system oid.
        /// </value>
        public virtual int SysOid
        {
            get
            {
                return this.sysOid;
            }
            set
            {
                this.sysOid = value;
            }
        }

        /// <summary>
        /// Gets or sets the elapsed time.
        /// </summary>
        /// <value>
        /// The elapsed time.
        /// </value>
        public virtual long ElapsedTime
        {
            get
            {
                // Stored as given; this class never derives it from EndTime or checks that it is
                // not negative.
                return this.elapsedTime;
            }
            set
            {
                this.elapsedTime = value;
            }
        }

        /// <summary>
        /// Gets or sets the cpu time.
        /// </summary>
        /// <value>
        /// The cpu time.
        /// </value>
        public virtual long CpuTime
        {
            get
            {
                return this.cpuTime;
            }
            set
            {
                this.cpuTime = value;
            }
        }

        /// <summary>
        /// Gets or sets the number of SQLs.
        /// </summary>
        /// <value>
        /// Number of SQLs.
        /// </value>
        public virtual int SqlCount
        {
            get
            {
                // Count and time are set separately, so SqlCount and SqlTime can disagree if only
                // one is updated.
                return this.sqlCount;
            }
            set
            {
                this.sqlCount = value;
            }
        }

        /// <summary>
        /// Gets or sets the SQL time.
        /// </summary>
        /// <value>
        /// The SQL time.
        /// </value>
        public virtual long SqlTime
        {
            get
            {
                return this.sqlTime;
            }
            set
            {
                this.sqlTime = value;
            }
        }

        /// <summary>
        /// Gets or sets the number of fetches.
        /// </summary>
        /// <value>
        /// Number of fetches.
        /// </value>
        public virtual int FetchCount
        {
            get
            {
                // Count and time are set separately, so FetchCount and FetchTime can disagree if
                // only one is updated.
                return this.fetchCount;
            }
            set
            {
                this.fetchCount = value;
            }
        }

        /// <summary>
        /// Gets or sets the fetch time.
        /// </summary>
        /// <value>
        /// The fetch time.
        /// </value>
        public virtual long FetchTime
        {
            get
            {
                return this.fetchTime;
            }
            set
            {
                this.fetchTime = value;
            }
        }

        /// <summary>
        /// Gets or sets the number of external calls.
        /// </summary>
        /// <value>
        /// Number of external calls.
        /// </value>
        public virtual int ExternalCallCount
        {
            get
            {
                // Count and time are set separately, so the call count and call time can disagree
                // if only one is updated.
                return this.externalCallCount;
            }
            set
            {
                this.externalCallCount = value;
            }
        }

        /// <summary>
        /// Gets or sets the external call time.
        /// </summary>
        /// <value>
        /// The external call time.
        /// </value>
        public virtual long ExternalCallTime
        {
            get
            {
                return this.externalCallTime;
            }
            set
            {
                this.externalCallTime = value;
            }
        }

        /// <summary>
        /// Gets or sets the service hash.
        /// </summary>
        /// <value>
        /// The service hash.
        /// </value>
        public virtual int ServiceHash
        {
            get
            {
                return this.serviceHash;
            }
            set
            {
                this.serviceHash = value;
            }
        }

        /// <summary>
        /// Gets or sets the txid.
        /// </summary>
        /// <value>
        /// The txid.
        /// </value>
        public virtual long Txid
        {
            get
            {
                return this.txid;
            }
            set
            {
                this.txid = value;
            }
        }

        /// <summary>
        /// Gets or sets the puid.
        /// </summary>
        /// <value>
        /// The puid.
        /// </value>
        public virtual long Puid
        {
            get
            {
                return this.puid;
            }
            set
            {
                this.puid = value;
            }
        }

        /// <summary>
        /// Gets or sets the type of the error or.
        /// </summary>
        /// <value>
        /// The type of the error or.
        /// </value>
        public virtual short ErrorTypeOrZero
        {
            get
            {
                // Zero means no error, matching ErrorTypeDef.NONE; other values are stored without
                // checking them against ErrorTypeDef.
                return this.errorTypeOrZero;
            }
            set
            {
                this.errorTypeOrZero = value;
            }
        }

        /// <summary>
        /// Gets or sets a unique identifier.
        /// </summary>
        /// <value>
        /// The unique identifier.
        /// </value>
        public virtual byte[] Guid
        {
            get
            {
                // The array reference is stored and returned as is, so changes made by the caller
                // to the array show up in the record.
                return this.guid;
            }
            set
            {
                this.guid = value;
            }
        }

        /// <summary>
        /// Gets or sets the wmonid.
        /// </summary>
        /// <value>
        /// The wmonid.
        /// </value>
        public virtual long Wmonid
        {
            get
            {
                return this.wmonid;
            }
            set
            {
                this.wmonid = value;
            }
        }

        /// <summary>
        /// Gets or sets the ipaddr.
        /// </summary>
        /// <value>
        /// The ipaddr.
        /// </value>
        public virtual byte[] Ipaddr
        {
            get
            {
                // The array reference is stored and returned as is, so changes made by the caller
                // to the array show up in the record.
                return this.ipaddr;
            }
            set
            {
                this.ipaddr = value;
            }
        }

        /// <summary>
        /// Gets or sets the browser hash.
        /// </summary>
        /// <value>
        /// The browser hash.
        /// </value>
        public virtual int BrowserHash
        {
            get
            {
                return this.browserHash;
            }
            set
            {
                this.browserHash = value;
            }
        }

        /// <summary>
        /// Gets or sets the user hash.
        /// </summary>
        /// <value>
        /// The user hash.
        /// </value>
        public virtual int UserHash
        {
            get
            {
                return this.userHash;
            }
            set
            {
                this.userHash = value;
            }
        }

        /// <summary>
        /// Sets an ajax call.
        /// </summary>
        /// <param name="callersTxid">   The caller's txid.</param>
        /// <param name="ajaxIndex">The ajax index.</param>
        public void setAjaxCall(long callersTxid, short ajaxIndex)
        {
            // The flag and both Ajax values are set together in one call; there is no way to set
            // only one of them.
            ajaxCall = true;
            ajaxCallersTxid = callersTxid;
            this.ajaxIndex = ajaxIndex;
        }
    }
}
