/*
 * Applies a configured list of replacements to text, in order. Refresh parses
 * ConfValue.s_replace_url_regex as space-separated pattern/replacement pairs. It does this only
 * when the string has changed, and publishes a freshly built list by swapping the _regex
 * reference, so the old list is never changed in place.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Security.Permissions;

using lorroren.Base;
using lorroren.control;
using lorroren.net;
using lorroren.util;

using lorroren.core;

using lorroren.runtime;
using lorroren.runtime.data;

using lorroren.extension;

namespace lorroren.runtime.tracer.adapter
{
    public class UrlReplacer
    {
        private static List<ReplaceRegexp> _regex = new List<ReplaceRegexp>();
        private static string _regCond = null;

        public static string Rewrite(string txt)
        {
            // A local copy keeps one list for the whole loop even if Refresh swaps _regex
            // meanwhile.
            List<ReplaceRegexp> regex = _regex;
            if (regex.Count == 0)
            {
                return txt;
            }

            for (int i = 0; i < regex.Count; i++)
            {
                txt = regex[i].Replace(txt);
            }

            return txt;
        }

        public static void Refresh()
        {
            try
            {
                List<ReplaceRegexp> regex = new List<ReplaceRegexp>();
                string regCond = ConfValue.s_replace_url_regex;
                if (_regCond == regCond)
                {
                    return;
                }
                else
                {
                    // Recorded before parsing, so an invalid setting is parsed only once, not on
                    // every Refresh.
                    _regCond = regCond;
                }
                if (!String.IsNullOrEmpty(_regCond))
                {
                    string[] split = _regCond.Split(new char[] { ' ' });
                    // An odd token count is rejected whole: the list becomes empty and Rewrite
                    // returns input unchanged. Example: "p1 r1 p2 r2" yields two entries, with p1
                    // applied first.
                    if (split.Length % 2 != 0)
                    {
                        Logger.info("AN013", "Invalid URL replacement pattern: " + _regCond);
                    }
                    else
                    {
                        for (int i = 0; i < split.Length; i += 2)
                        {
                            // A pair that fails to construct is logged and skipped, and the
                            // remaining pairs are kept.
                            try
                            {
                                string pattern = split[i];
                                string replacement = split[i + 1];
                                ReplaceRegexp reg = new ReplaceRegexp(pattern, replacement);
                                regex.Add(reg);
                            }
                            catch (Exception e)
                            {
                                Logger.info("CM120", e.ToString());
                            }
                        }
                    }
                }
                _regex = regex;
            }
            catch { }
        }
    }
}
