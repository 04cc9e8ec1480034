using Microsoft.AspNetCore.Http;

namespace aries
{
	/// <summary>
	/// Single values of an ASP.NET Core request; several values of one key are joined with ','.
	/// Each gives null when the key is absent.
	/// </summary>
	public static class NetCoreExtension
	{
		public static string GetQueryString(this HttpRequest request, string key)
		{
			if (request == null || !request.Query.TryGetValue(key, out var values))
				return null;
			return values.ToString();
		}

		/// <summary>Reads the form only for a form content type.</summary>
		public static string GetFormString(this HttpRequest request, string key)
		{
			if (request == null || !request.HasFormContentType || !request.Form.TryGetValue(key, out var values))
				return null;
			return values.ToString();
		}

		public static string GetHeaderString(this HttpRequest request, string key)
		{
			if (request == null || !request.Headers.TryGetValue(key, out var values))
				return null;
			return values.ToString();
		}
	}
}
