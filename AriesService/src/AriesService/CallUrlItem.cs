/*
 * Periodically sends HTTP GET requests to a list of URLs, repeating each one Count times on
 * thread-pool threads. The caller passes Call the time elapsed since its last call, and the item
 * adds it up against Duration, sending a round only once that interval is reached. Each request
 * uses its own CookieAwareWebClient, which gives it its own user agent and, unless debug is on, an
 * extra cookie. Request failures are caught and only show up as trace output in debug mode.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Text;
using System.Net;

namespace AriesService
{
    public class CallUrlItem
    {
        // 실행하려면 windows device manager > System -> ARIES_SVC_DEBUG=1 필요
        private bool _debug = false;     // check output
        public const string DEBUG_ENV_VAR_NAME = "ARIES_SVC_DEBUG";

        /// <summary>
        /// Interval in seconds between rounds; Call also uses it to work out the request timeout.
        /// </summary>
        private int _duration = 60;         // call url every X seconds
        public int Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }

        private string _confPath = "";
        public string ConfPath
        {
            set { _confPath = value; }
            get { return _confPath; }
        }

        /// <summary>
        /// Only a getter is exposed, so callers fill or change this live list in place rather than
        /// replacing it.
        /// </summary>
        private List<string> _urls = new List<string>();
        public List<string> Urls
        {
            get { return _urls; }
        }

        private int _count = 1;
        public int Count
        {
            get { return _count; }
            set { _count = value; }
        }

        /// <summary>
        /// -1 means no round has been sent yet, so the first Call sends one at once whatever
        /// durationDiff is.
        /// </summary>
        private int _cummulatedDuration = -1;

        public CallUrlItem()
        {
            var debugEnv = Environment.GetEnvironmentVariable(DEBUG_ENV_VAR_NAME);
            if (!string.IsNullOrEmpty(debugEnv))
            {
                // Only the exact value "1" turns debug on; any other non-empty value leaves it
                // off.
                _debug = (debugEnv == "1");
            }
        }

        public void Call(int durationDiff)
        {
            if (_cummulatedDuration != -1)
            {
                // Example with Duration 60 and durationDiff 25: 0, 25, 50, 75 sends; the reset to
                // 0 then drops the extra 15 rather than carrying it over.
                _cummulatedDuration += durationDiff;
                if (_cummulatedDuration < _duration)
                {
                    return;
                }
            }

            _cummulatedDuration = 0;

            OutputDebugText("CallGroup: " + _confPath);
            foreach (var path in _urls)
            {
                // A Count of zero or less sends nothing for this URL.
                for (var x = 0; x < _count; x++)
                {
                    // Example: for index 2 the agent reads "Mozilla (<url>.2)", so each copy of a
                    // URL is distinguishable.
                    var userAgent = string.Format("Mozilla ({0}.{1})", path, x);

                    // userAgent is also passed as the state argument and shows up as the "from"
                    // part of the debug line; an invalid URL throws inside the try and is only
                    // traced.
                    ThreadPool.QueueUserWorkItem(arg =>
                    {
                        try
                        {
                            using (var wc = new CookieAwareWebClient(_debug, userAgent))
                            {
                                // Example: Duration 60 gives 6000 ms, which the Timeout setter
                                // raises to 10000; Duration 300 gives 30000.
                                wc.Timeout = _duration * 100;
                                wc.DownloadString(new Uri(path));
                                OutputDebugText("   HttpCall: " + path + " from " + arg);
                            }
                        }
                        catch (Exception ex)
                        {
                            OutputDebugText("WebClient in Call: " + ex.ToString());
                        }
                    }, userAgent);
                }
            }
        }

        private void OutputDebugText(string text)
        {
            if (_debug)
            {
                Trace.WriteLine(DateTime.Now.ToString() + ": " + text);
            }
        }

        private string GetUrlText(List<string> urls)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string url in urls)
            {
                sb.Append(url);
                sb.Append(";");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Format is the count, a colon, then every URL followed by ";", e.g. "2: a;b;".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}: {1}", _count, GetUrlText(_urls));
        }
    }

    /// <summary>
    /// WebClient whose requests share one cookie container per instance, use a set user agent and
    /// timeout, and close the connection after each request.
    /// </summary>
    internal class CookieAwareWebClient : WebClient
    {
        private const int DefaultTimeout = 10000;   // 10 second

        CookieContainer cc = new CookieContainer();
        
        private bool _debug = false;
        private int _timeout = DefaultTimeout;
        
        public int Timeout
        {
            get { return _timeout; }
            // Values under 10 seconds, including zero or negative, are raised to 10000 ms.
            set { _timeout = Math.Max(DefaultTimeout, value); }
        }

        private string _userAgent = null;

        public CookieAwareWebClient(bool _debug, string userAgent)
        {
            _userAgent = userAgent;
            this._debug = _debug;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);

            // Only HTTP requests get these settings; any other request type is returned unchanged.
            if (request is HttpWebRequest)
            {
                var webRequest = (HttpWebRequest)request;

                // Outside debug mode an IGNORE_REQUEST=1 cookie for the target host is added to
                // the container so the request carries it; in debug mode it is left out.
                if (!_debug)
                {
                    var ignoreCookie = new Cookie("IGNORE_REQUEST", "1");
                    ignoreCookie.Domain = address.Host;
                    cc.Add(ignoreCookie);
                }
                webRequest.UserAgent = _userAgent;
                webRequest.KeepAlive = false;
                webRequest.CookieContainer = cc;
                webRequest.Timeout = _timeout;
            }

            return request;
        }
    }
}
