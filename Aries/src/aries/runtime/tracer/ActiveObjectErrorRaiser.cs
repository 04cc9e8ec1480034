/*
 * Records errors against an active transaction object: exception events become profile steps
 * carrying a message hash, while warnings are sent at once as error records.
 */
using System;
using aries.Base;
using aries.control;
using aries.lang.profile;
using aries.lang.record;
using aries.util;

#pragma warning disable 0169

namespace aries.runtime.tracer
{
    public class ActiveObjectErrorRaiser
    {

        public static void profileExceptionEvent(ActiveObject o, short errorType, String message, bool exceptionEvent)
        {
            if (o == null)
                return;

            if (exceptionEvent)
            {
                // The first error type recorded wins; later exceptions do not overwrite it.
                if (o.error_type_or_zero == 0)
                {
                    o.error_type_or_zero = errorType;
                }

                // The message text is registered under its CRC32 hash only when that hash is
                // nonzero; the profile step carries the hash either way.
                var msgid = AriesCRC32.hash(message);
                if (msgid != 0)
                {
                    AgentText.addError(msgid, message);
                }

                o.addProfile(new PiError(o.CurrentPointTime, o.GetEndOfCpuTime(), errorType, msgid));
            }
            else
            {
                ProfileUtil.addNullProfile(o, message);
            }
        }

        public static void profileWarningEvent(ActiveObject o, short type, string detailMessageOrNull = null, bool highestPriority = false)
        {
            if (o == null)
                return;

            int hash = 0;

            // Any failure while hashing, registering text or sending silently ends the call.
            try
            {
                if (detailMessageOrNull != null)
                {
                    hash = AriesCRC32.hash(detailMessageOrNull);
                    AgentText.addError(hash, detailMessageOrNull);
                }

                // highestPriority replaces an existing error type; otherwise only an unset one is
                // filled.
                if (highestPriority || o.error_type_or_zero == 0)
                {
                    o.error_type_or_zero = type;
                }

                NetworkCommand.SendError(new ErrorRecord(type, core.ErrorSourceDef.SERVICE, hash, o.TxID,
                    new OID(AppConfig.AgentId), o.ServiceHash));
            }
            catch
            {
            }
        }
    }
}
