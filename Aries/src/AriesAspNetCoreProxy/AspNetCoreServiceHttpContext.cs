/*
 * Holds one ASP.NET Core request's request, response and HttpContext on top of the agent's
 * ServiceContext. ProcessHttpService fills it, Preprocess sets HttpContext, and endTrace and
 * GetAspNetCoreAsyncCurrentActiveObject read it back.
 */
using Microsoft.AspNetCore.Http;

namespace AriesAspNetCoreProxy
{
    public class AspNetCoreServiceHttpContext : aries.runtime.tracer.impl.ProfileServiceImpl.ServiceContext
    {
        private HttpRequest _request = null;
        private HttpResponse _response = null;
        private HttpContext _httpContext = null;
        /// <summary>
        /// Fixed at construction. endTrace uses it to close the active object in the meter, and
        /// ToString reports it.
        /// </summary>
        private readonly int _contextId;

        public AspNetCoreServiceHttpContext(int id)
        {
            // Preset to HTTP_REQUEST; ProcessHttpService assigns the same value again.
            type = HTTP_REQUEST;
            _contextId = id;
        }

        public HttpRequest Request
        {
            get
            {
                return _request;
            }
            set
            {
                _request = value;
            }
        }


        public HttpResponse Response
        {
            get
            {
                return _response;
            }
            set
            {
                _response = value;
            }
        }

        public HttpContext HttpContext
        {
            get
            {
                return _httpContext;
            }
            set
            {
                _httpContext = value;
            }
        }

        public int ContextId
        {
            get
            {
                return _contextId;
            }
        }

        public override string ToString()
        {
            return _contextId.ToString();
        }

    }
}
