/*
 * Applies a configured chain of regex replacements to URL text. Refresh reads the setting as
 * space-separated pattern and replacement pairs, builds a new list and publishes it in one
 * assignment. Rewrite copies the reference first, so it always works on a whole list. Each rule
 * runs on the previous rule's output, in the order of the setting.
 */
namespace aries.runtime.tracer.adapter {
	using System;
	using System.Collections.Generic;
	using System.Security;
	using System.Security.Cryptography;

	using aries.control;
	using aries.Base;
	using aries.@extension;
	using aries.net;
	using aries.runtime;
	using aries.util;

	using Microsoft.AspNetCore.Http;
	using Microsoft.Extensions.Primitives;

    using static aries.control.AppConfig;

	public class UrlReplacer {
		static private List<ReplaceRegexp> _regex = new List<ReplaceRegexp>();
		static private string _regCond = null;

		public static string Rewrite(string txt)
		{
			var regex = _regex;
			if (regex.Count == 0)
				return txt;

			for(int i=0;i<regex.Count;i++)
			{
				txt = regex[i].Replace(txt);
			}
			return txt;
		}

		public static void Refresh()
		{
			try
			{
				var regex = new List<ReplaceRegexp>();
				var cond = ConfValue.s_replace_url_regex;
				// An unchanged setting keeps the current list without rebuilding it.
				if( _regCond == cond )
					return;

				_regCond = cond;
				if( !string.IsNullOrEmpty(_regCond) )
				{
					var pairs = _regCond.Split(' ');
					// An odd count publishes an empty list, so nothing is rewritten until the
					// setting changes. For example, "a b c" gives three parts and is rejected.
					if( pairs.Length % 2 != 0 )
					{
						Logger.info("AN013", "Invalid URL replacement pattern: " + _regCond);
					}
					else
					{
						for(int i=0;i<pairs.Length; i+=2)
						{
							// A pair whose ReplaceRegexp constructor throws is logged and skipped,
							// and the other pairs still apply.
							try
							{
								string org = pairs[i];
								string dest = pairs[i+1];
								var regexp = new ReplaceRegexp(org, dest);
								regex.Add(regexp);
							}
							catch(Exception e1)
							{
								Logger.info("CM120", e1.ToString());
							}
						}
					}
				}

				_regex = regex;
			}
			catch {}
		}
	}
}
