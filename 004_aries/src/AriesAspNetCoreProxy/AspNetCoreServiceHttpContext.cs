/*
 * Holds one traced HTTP request: the request, the response, the HttpContext and a numeric id.
 */
using System.Diagnostics.Tracing;
using aries.runtime.tracer.impl;
using aries.core;
using aries.net;
using Microsoft.AspNetCore.Http;

namespace AriesAspNetCoreProxy
{
    public class AspNetCoreServiceHttpContext : ProfileServiceImpl.ServiceContext
    {
        private HttpRequest _request;
        private HttpResponse _response;
        private HttpContext _httpContext;
        private readonly int _contextId;

        public AspNetCoreServiceHttpContext(int id)
        {
            // The call type is set to HTTP on construction, even before any object initializer
            // runs.
            type = RemoteCallTypeDef.HTTP;
            _contextId = id;
        }

        /// <summary>
        /// HTTP request
        /// </summary>
        public HttpRequest Request
        {
            get { return _request; }
            set { _request = value; }
        }

        /// <summary>
        /// HTTP response
        /// </summary>
        public HttpResponse Response
        {
            get { return _response; }
            set { _response = value; }
        }

        /// <summary>
        /// HTTP Context
        /// </summary>
        public HttpContext HttpContext
        {
            get { return _httpContext; }
            set { _httpContext = value; }
        }

        public int ContextId
        {
            get { return _contextId; }
        }

        /// <summary>
        /// The string form is just the id, so a context created with 42 prints as "42".
        /// </summary>
        public override string ToString()
        {
            var id = _contextId;
            return id.ToString();
        }
    }
}
