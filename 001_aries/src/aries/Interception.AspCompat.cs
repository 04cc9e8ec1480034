/*
 * Starts request processing from the ASP compatibility step when no active object exists yet, and
 * finishes it through the regular HTTP application postprocess.
 */
using System.Security.Principal;
using System.Web;

using aries;
using aries.core;
using aries.extension;
using aries.lang.profile;
using aries.runtime;
using aries.runtime.tracer;
using aries.control;

namespace aries
{
    public partial class Interception
    {
        /// <summary>
        /// Returns null when an active object already exists, or when arg1 or arg2 is false. Only
        /// with both flags true does it call HttpProcessRequest for the current HttpContext,
        /// passing false. Any exception is swallowed.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        public static object AspCompatApplicationStep2000_Preprocess(object objectRef, ref bool bEndProcess, bool arg1, bool arg2)
        {
           
            try
            {
                ActiveObject activeObject = ActiveObjectMeter.CurrentActiveObject;

                if (activeObject != null)
                {
                    return null;
                }
                
                if (arg1)
                {                    
                    if (arg2)
                    {
                        HttpContext localHttpContext = HttpContext.Current;                        
                        return HttpProcessRequest(objectRef.GetType().FullName, localHttpContext, false, ref bEndProcess);
                    }
                }
            }
            catch
            {
            }

            return null;            
        }

        /// <summary>
        /// Preprocess returns null on every path that skips HttpProcessRequest; only a non-null
        /// context is forwarded to HttpApplicationExecute2000_Postprocess.
        /// </summary>
        public static void AspCompatApplicationStep2000_Postprocess(object objectRef, object context, object exception)
        {
            if(context != null)
            {
                HttpApplicationExecute2000_Postprocess(objectRef, context, exception);
            }
        }
    }

}
