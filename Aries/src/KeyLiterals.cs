/// <summary>
/// Names keys used in HTTP handling: a cookie name, an HttpContext item flag, a front-end request
/// header flag and script query key, the native profiler DLL names, and a transaction id key. The
/// nested FrontEnd class lists short field keys such as dom, dns, appId and pageLoadId.
/// </summary>
public class KeyLiterals
{
    public const string WMONID_COOKIE_NAME = "WMONID";
    public const string HTTPCONTEXT_KEY_FEM_PROCESSED = "FEM_PROCESSED";
    public const string VALREBEX_FRONT_END_FLAG_HEADER_KEY = "aries-fem-enabled";
    public const string VALREBEX_FRONT_END_SCRIPT_QUERY_KEY = "VALREBEX_FRONT_SCRIPT";    
    public const string ARIESNATIVEDLL = "AriesProfiler.dll";
    public const string ARIESNATIVEDLL64 = "AriesProfiler64.dll";
    public const string TXID = "txid";

    public static class FrontEnd
    {
        public const string DOM = "dom";
        public const string RENDER = "render";
        public const string DNS = "dns";
        public const string REQ = "req";
        public const string RESP = "resp";
        public const string APPID = "appId";
        public const string PAGELOADID = "pageLoadId";
    }
}
