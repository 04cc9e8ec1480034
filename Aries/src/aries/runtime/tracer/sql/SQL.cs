/*
 * Holds the result of parsing one SQL text: the rewritten text and its hash, the literal values
 * pulled out of it, and the character positions and names of its bind markers.
 * PrepareBoundParameters reads names, values and types from an IDbCommand, and toBoundParameter
 * then writes marker positions onto the entries whose keys match. toInlineParameter turns the
 * stored literal list into position-tagged values. Values are cut to the configured bind length
 * and typed as string or number by DbType. LinkNext and HashNext chain instances for an LRU cache.
 */
using System;
using System.Collections.Generic;
using System.Data;

using aries.lang.profile;
using aries.control;
using aries.extension;
using aries.util;

namespace aries.runtime.tracer.sql
{
    public class SQL
    {
        /// <summary>
        /// Type codes stored on each BoundParameter: string for the DbTypes NeedQuotation accepts,
        /// number for every other DbType.
        /// </summary>
        private const byte STRING_VALUE_TYPE = 1;
        private const byte NUMBER_VALUE_TYPE = 2;

        public int Hash { get { return _hash; } }
        public int ParsedSqlHash { get { return _parsedSqlHash; } }
        public string ParsedSql { get { return _parsedSql; } }
        public string Parameter { get { return _parameter; } }
        public char ParameterSymbol { get { return _parameterSymbol; } }
        public SQL LinkNext { get { return _link_next; } set { _link_next = value; } }
        public SQL HashNext { get { return _hash_next; } set { _hash_next = value; } }

        private readonly int _hash;
        private readonly int _parsedSqlHash;
        /// <summary>
        /// With the parameterless or two-argument constructor, _parameter stays empty and the index
        /// lists stay null, so toInlineParameter and toBoundParameter return at once.
        /// </summary>
        private readonly string _parsedSql = "";
        private readonly string _parameter = "";
        private readonly char _parameterSymbol;
        /// <summary>
        /// Positions in the parsed text of each '#' or '$' mark written by the inline pass, one per
        /// extracted literal, in the same order as the values in _parameter.
        /// </summary>
        private readonly List<int>? _inlineParameterIndex;
        /// <summary>
        /// Positions of each '?', ':' or '@' marker in the parsed text, paired by index with
        /// _boundParameterNames.
        /// </summary>
        private readonly List<int>? _boundParameterIndex;
        /// <summary>
        /// Upper-cased names without their symbol, or "?" for a positional marker.
        /// </summary>
        private readonly List<string>? _boundParameterNames;
        /// <summary>
        /// Count of '?' markers; a non-zero value makes PrepareBoundParameters also map command
        /// parameters by position.
        /// </summary>
        private readonly int _unnamedParamCount;

        private SQL? _link_next; // for LRU Cache LinkQueue
        private SQL? _hash_next; // for LRU Cache HashQueue

        public SQL() { }

        /// <summary>
        /// Used when parsing is off: the text is kept as given and carries no parameters.
        /// </summary>
        public SQL(int hash, string parsedSql)
        {
            _hash = hash;
            _parsedSql = parsedSql;
        }

        public SQL(int hash, string parsedSql, int parsedSqlHash, string parameter, List<int> inlineParameterIndex, List<int> boundParameterIndex, List<string> boundParameterNames, char parameterSymbol, int unnamedParamCount)
        {
            _hash = hash;
            _parsedSql = parsedSql;
            _parsedSqlHash = parsedSqlHash;
            _parameter = parameter;
            _parameterSymbol = parameterSymbol;
            _inlineParameterIndex = inlineParameterIndex;
            _boundParameterIndex = boundParameterIndex;
            _boundParameterNames = boundParameterNames;
            _unnamedParamCount = unnamedParamCount;
        }

        /// 
        /// Append inline parameter to context.<br>
        /// This method does not need to clone inline parameter
		/// because only write permission is required to modify.
        /// 
        public void toInlineParameter(List<InlineParameter> inlineParameters)
        {
            if (_parameter == null || _parameter.Length == 0 || _inlineParameterIndex == null || _inlineParameterIndex.Count == 0)
            {
                return;
            }
            // _parameter is the comma-joined list of literals; commas inside quoted literals were
            // written as COMMA, so this split keeps each such value whole and the Replace below
            // restores its commas.
            List<string> _paramArray = StringUtils.stringToArray(_parameter, ",");
            // Values are used only when their count equals the number of recorded positions; on a
            // mismatch nothing is added.
            if (_paramArray != null && _paramArray.Count == _inlineParameterIndex.Count)
            {
				inlineParameters.AddRange(new InlineParameter[_paramArray.Count]);
                for (int i = 0, n = inlineParameters.Count; i < n; i++)
                {
                    inlineParameters[i] = new InlineParameter(_paramArray[i].Replace(SQLParser.COMMA, ","), _inlineParameterIndex[i]);
                }
            }
        }

        /// 
        /// Append bound parameter index to context.<br>
        /// This method does not need to clone bound parameter index
		/// because only write permission is required to modify.
        /// 
        public void toBoundParameter(List<BoundParameter> parameters, char parameterSymbol)
        {
            if (_boundParameterIndex == null || _boundParameterIndex.Count == 0)
            {
                return;
            }
            if (parameters == null || parameters.Count == 0)
            {
                return;
            }
            for (int i = 0; i < _boundParameterIndex.Count; i++)
            {
                // Names are stored without their symbol, so the symbol is put back in front to
                // match keys built by EnsureParameterPrefix, e.g. '@' + "ID" gives "@ID".
                string name = parameterSymbol + _boundParameterNames![i];
                // Each named marker claims the first unreserved entry with its key, and the span
                // covers symbol plus name, e.g. "@ID" at index 12 gives start 12 and end 15.
                BoundParameter? p = GetBoundParameterByName(parameters, name);
                if (p != null)
                {
                    p.startCharIndexOrN1 = _boundParameterIndex[i];
                    p.endCharIndexOrN1 = p.startCharIndexOrN1 + name.Length;
                }
            }
        }

        /// <summary>
        /// Scans in list order and stops at the first null entry or null key. The first matching
        /// entry not yet reserved is reserved and returned. If every match is already reserved, as
        /// when a name occurs twice in the SQL, a reserved copy with positions -1 is appended and
        /// returned so each occurrence gets its own entry; with no match the result is null.
        /// </summary>
        private BoundParameter? GetBoundParameterByName(List<BoundParameter> parameters, string paramName)
        {
            BoundParameter? parameter = null;

            int index = 0;
            foreach (BoundParameter p in parameters)
            {
                if (p == null)
                {
                    break;
                }
                if (p.key == null)
                {
                    break;
                }

                index++;
                if (p.key == paramName)
                {
                    parameter = p;
                    if (!p.reserved)
                    {
                        p.reserved = true;
                        //添加的内容链表是从tail添加，所以先添加也先被使用。遍历时从小index到大index。
                        return p;
                    }
                }

            }
            //如果按名称没有匹配到可以替换的参数，则说明从第index个位置开始有重复的参数名。
            if (parameter != null)
            {
                BoundParameter clone = new BoundParameter(parameter.key, parameter.value, parameter.type, -1, -1, true);
                parameters.Add(clone);
                return clone;
            }

            return null;
        }

        /// 
        /// Append bind variable key, value, and type to context.
		/// It handles both named and positional parameters.
        /// 
        public List<BoundParameter> PrepareBoundParameters(IDbCommand dbCommand, out bool hasOutputParameter)
        {
            hasOutputParameter = false;
            // Requires the index list to be set, which only the full constructor does.
            int boundParameterSize = _boundParameterIndex!.Count;
            List<BoundParameter> parameters = new List<BoundParameter>();
            if (dbCommand.Parameters == null)
            {
                return parameters;
            }
            int sqlParamSize = dbCommand.Parameters.Count;
            if (sqlParamSize == 0)
            {
                return parameters;
            }
            // Room for up to one positional entry per marker plus one named entry per command
            // parameter.
            parameters.Capacity = boundParameterSize + sqlParamSize;

            if (_unnamedParamCount != 0)
            {
                int idx = 0;
                for (int i = 0; i < _boundParameterNames!.Count; i++)
                {
                    // Stops once every command parameter is paired, e.g. three '?' markers and two
                    // parameters give two positional entries.
                    if (idx >= sqlParamSize)
                    {
                        break;
                    }
                    if (_boundParameterNames![i] == "?")
                    {
                        IDbDataParameter? sqlParam = dbCommand.Parameters[idx] as IDbDataParameter;
                        if (sqlParam != null)
                        {
                            string key = "?";
                            BoundParameter parameter = new BoundParameter(key, GetSqlParameterValue(sqlParam), (NeedQuotation(sqlParam.DbType)) ? STRING_VALUE_TYPE : NUMBER_VALUE_TYPE, _boundParameterIndex[i], _boundParameterIndex[i] + 1, true);
                            parameters.Add(parameter);
                            idx++;
                        }
                    }
                }
            }

            for (int i = 0; i < sqlParamSize; i++)
            {
                IDbDataParameter? sqlParam = dbCommand.Parameters[i] as IDbDataParameter;

                if (sqlParam != null)
                {
                    // Output is a flag bit, so InputOutput and ReturnValue directions also set
                    // hasOutputParameter.
                    if ((sqlParam.Direction & ParameterDirection.Output) == ParameterDirection.Output)
                    {
                        hasOutputParameter = true;
                    }
                    // Example: symbol '@' and parameter name "id" give key "@ID"; a name already
                    // starting with ':' or '@' is only upper-cased.
                    string key = EnsureParameterPrefix(_parameterSymbol, sqlParam.ParameterName!.ToUpper());
                    BoundParameter parameter = new BoundParameter(key, GetSqlParameterValue(sqlParam), (NeedQuotation(sqlParam.DbType)) ? STRING_VALUE_TYPE : NUMBER_VALUE_TYPE, -1, -1, false);
                    parameters.Add(parameter);
                }
            }
            return parameters;
        }

        /// <summary>
        /// A null Value gives ""; otherwise its text is shortened by truncateWithEllipsis to the
        /// configured bind-parameter length.
        /// </summary>
        public static string GetSqlParameterValue(IDbDataParameter sqlParam)
        {
            if (sqlParam.Value != null)
            {
                return sqlParam.Value.ToString()!.truncateWithEllipsis(ConfValue.s_sql_profile_bind_param_length);
            }
            return "";
        }

        /// <summary>
        /// True for text, date and time, Guid and Xml types, whose values are recorded as strings;
        /// every other DbType counts as a number.
        /// </summary>
        private static bool NeedQuotation(DbType dbType)
        {
            switch (dbType)
            {
                case DbType.AnsiString:
                case DbType.Date:
                case DbType.DateTime:
                case DbType.Guid:
                case DbType.String:
                case DbType.Time:
                case DbType.AnsiStringFixedLength:
                case DbType.StringFixedLength:
                case DbType.Xml:
                case DbType.DateTime2:
                case DbType.DateTimeOffset:
                    return true;
                default:
                    return false;
            }
        }

        /// 
        /// Prepends the given symbol when the name has no ':' or '@' prefix.
        /// 
        internal static string EnsureParameterPrefix(char symbolIfEmpty, string parameterName)
        {
            // A null or empty name, or a lone ':' or '@', gives an empty key. Example: ('@', "ID")
            // gives "@ID" and ('@', ":ID") gives ":ID".
            if (parameterName == null || parameterName.Length == 0)
            {
                return "";
            }
            char first = parameterName[0];
            if ((first == ':') || (first == '@'))
            {
                if (parameterName.Length == 1)
                {
                    return "";
                }
                return parameterName;
            }
            return symbolIfEmpty + parameterName;
        }
    }
}
