/*
 * Turns raw SQL text into an SQL object in two scans: parseInlineParameterIndex replaces literal
 * values with marks and collects them, then parseBoundParameterIndex runs on that output and
 * records bind markers with their names. parse first consults two static structures keyed by
 * hashes, noNeedParsingSQLs and the parsedSQLs cache, so a text seen before usually skips both
 * scans. When parsing is turned off by configuration the text is returned unparsed. Both
 * structures are static fields shared by every caller.
 */
using System.Text;
using System.Collections.Generic;

using System;

using aries.util;
using aries.@extension;
using aries.control;

namespace aries.runtime.tracer.sql
{
    /// 
    /// Parser for sql query.
    /// 
    public class SQLParser
    {
        /// <summary>
        /// Marker written for a comma inside a quoted literal, so the collected values can still be
        /// joined and later split on ','; SQL.toInlineParameter turns it back into a comma.
        /// </summary>
        public const string COMMA = "_j5_c_";
        private SQLParser() { }

        /// <summary>
        /// Static and shared by all callers; holds parsed SQL objects looked up by hash.
        /// </summary>
        private static CachedSQLHashQueue parsedSQLs = new CachedSQLHashQueue(1003);
        /// <summary>
        /// Holds hashes of texts whose parse left them unchanged; parse treats a non-zero lookup
        /// result as a key into parsedSQLs.
        /// </summary>
        private static IntSet noNeedParsingSQLs = new IntSet(1003, 1f);

        private static SQL? findSqlByHash(int hash)
        {
            return parsedSQLs.get(hash);
        }

        /// <summary>
        /// A null text gives an empty SQL. Otherwise the lookups below run in order and only a miss
        /// in both leads to parse0.
        /// </summary>
        public static SQL parse(int sqlHash, string sql)
        {

            if (sql == null)
            {
                return new SQL();
            }
            SQL? ret;

            if (!ConfValue.s_enable_parse_sql)
            {
                return new SQL(sqlHash, sql);
            }

            // Get parsed SQL from cache by hash.
            int beautifiedHash = noNeedParsingSQLs.getFast(sqlHash);

            if (beautifiedHash != 0)
            {
                ret = findSqlByHash(beautifiedHash);
                // A natural never-happen case is that a SQL is directly without
                // parameters. Now that there're few minorities who use this kind of SQLs,
                // so we simply re-parse it for a small hit of performance.
                if (ret != null)
                {
                    return ret;
                }
            }

            // Looks the raw text's own hash up in the parsed cache.
            ret = findSqlByHash(sqlHash);
            if (ret != null)
            {
                return ret;
            }
            return parse0(sqlHash, sql);
        }

        /// <summary>
        /// The inline scan runs first so literal values are gone before bound markers are looked
        /// for; the result is then hashed. If that hash equals the input hash, the hash is stored
        /// in noNeedParsingSQLs and a fresh SQL is returned without entering parsedSQLs; otherwise
        /// parsedSQLs.intern receives the result.
        /// </summary>
        private static SQL parse0(int sqlHash, string sql)
        {

            StringBuilder sb = new StringBuilder();
            List<int> inlineParameterIndex = new List<int>();
            List<int> boundParameterIndex = new List<int>();
            List<string> boundParameterNames = new List<string>();
            string parsedSqlInlineParams = parseInlineParameterIndex(sql, sb, inlineParameterIndex, ConfValue.s_enable_parse_sql_tablename);

            // Default symbol; parseBoundParameterIndex overwrites it with the last ':' or '@'
            // marker it records.
            char parameterSymbol = '@';
            int unnamedParamCount = 0;
            string parsedSql = parseBoundParameterIndex(parsedSqlInlineParams, boundParameterIndex, boundParameterNames, ref parameterSymbol, ref unnamedParamCount);
            // sb holds the literal values collected by the inline scan, each followed by ',' as
            // the scanner leaves it.
            string parameter = StringUtils.TrimChar(sb, ',');

            int parsedSqlHash = AriesCRC32.hash(parsedSql);
            if (sqlHash == parsedSqlHash)
            {
                //更严格的标准是inlineParameterIndex.size()==0&&boundParameterIndex.size()==0
                
                //如果解析完的sql语句和输入的sql语句完全相同，说明输入的sql语句是标准化的sql语句，不需要解析；记录下来该hash值，可以避免遍历匹配。
                //这样的sql语句如果是prepare的，不会产生任何一个绑定变量，如果不是prepare的，可能产生一个以上绑定变量。
                noNeedParsingSQLs.put(sqlHash);
                return new SQL(sqlHash, sql, sqlHash, parameter, inlineParameterIndex, boundParameterIndex, boundParameterNames, parameterSymbol, unnamedParamCount);
            }
            else
            {
                //sql语句不是标准化的，需要替换掉绑定变量的值，主要会产生inlineParameterIndex,boundParameterIndex,boundParameterNames
                return parsedSQLs.intern(sqlHash, parsedSqlHash, parsedSql, parameter, inlineParameterIndex, boundParameterIndex, boundParameterNames, parameterSymbol, unnamedParamCount);
            }
        }

        ////////////////////////////////////////////////////////////////////////////////
        // CAUTION: The following two methods parsing steps are NOT identical!
        // parseInlineParameterIndex: parameter value	-> #VALUE
        // parseBoundParameterIndex : parameter name	-> :VALUE
        ////////////////////////////////////////////////////////////////////////////////

        public static string parseInlineParameterIndex(string sql, StringBuilder parameter, List<int> inlineParameterIndex, bool parseTableName)
        {
            if (sql == null)
            {
                return "";
            }
            // One left-to-right scan with four flags: constLiteral inside quotes, tempMode inside
            // a number, floatEMode after '.', 'E', a letter or '_', and commentMode inside a block
            // comment. A run of digits becomes one '#' and a quoted literal ends in '$'; each
            // mark's position goes to inlineParameterIndex and the removed value to parameter,
            // followed by ','. Example with parseTableName off: "a=12 and b='x'" gives "a=# and
            // b='$'", positions 2 and 11, and parameter "12,x,".
            StringBuilder sb = new StringBuilder(sql.Length);
            bool constLiteral = false, tempMode = false, floatEMode = false, commentMode = false;
            for (int i = 0, n = sql.Length; i < n; i++)
            {
                char c = sql[i];
                switch (c)
                {
                    case '0':
                    case '1':
                    case '2':
                    case '3':
                    case '4':
                    case '5':
                    case '6':
                    case '7':
                    case '8':
                    case '9':
                        if (commentMode) { sb.Append(c); continue; }
                        else if (constLiteral) { parameter.Append(c); continue; }
                        else if (parseTableName)
                        {
                            // With parseTableName on, a digit starts a mark even right after a
                            // letter, so "t1" becomes "t#".
                            if (!tempMode)
                            {
                                sb.Append('#');
                                inlineParameterIndex.Add(sb.Length - 1);
                                tempMode = true;
                            }
                            parameter.Append(c);
                            continue;
                        }
                        else
                        {
                            // With parseTableName off, floatEMode keeps digits in the text, so
                            // "t1" or ".5" stay as written while "=1" becomes "=#".
                            if (!tempMode && !floatEMode)
                            {
                                sb.Append('#');
                                inlineParameterIndex.Add(sb.Length - 1);
                                tempMode = true;
                                parameter.Append(c);
                                continue;
                            }
                            else if (floatEMode) { sb.Append(c); continue; }
                            else { parameter.Append(c); continue; }
                        }
                    // A closing quote writes "$'" and records the '$' position, and a ',' ends the
                    // value; an opening quote is copied as is.
                    case '\'':
                        if (commentMode) { sb.Append(c); continue; }
                        else if (constLiteral)
                        {
                            sb.Append('$').Append(c); inlineParameterIndex.Add(sb.Length - 2);
                            parameter.Append(',');
                        }
                        else { sb.Append(c); }
                        constLiteral = !constLiteral;
                        if (floatEMode) { floatEMode = false; }
                        continue;
                    case ' ':
                    case '\t':
                        if (commentMode) { sb.Append(c); continue; }
                        else if (constLiteral) { parameter.Append(c); continue; }
                        sb.Append(c);
                        if (tempMode)
                        {
                            parameter.Append(',');
                            tempMode = false;
                        }
                        if (floatEMode) { floatEMode = false; }
                        continue;
                    // A '-' inside a number or literal stays in the value, so 2006-01-01 is one
                    // literal. "--" copies the rest of the line, its newline included, and sets i
                    // on that newline so the loop resumes after it.
                    case '-':
                        //eg. 2006-01-01 is not an expression
                        if (commentMode) { sb.Append(c); continue; }
                        else if (constLiteral || tempMode) { parameter.Append(c); continue; }
                        else if (isCharAt(i, sql, '-'))
                        {
                            int j = sql.IndexOf('\n', i);
                            if (j > -1)
                            {
                                sb.Append(StringUtils.JavaSubstring(sql, i, j + 1));
                                i += j - i;
                            }
                            else
                            {
                                sb.Append(sql.Substring(i));
                                i = sql.Length;
                            }
                        }
                        else { sb.Append(c); }
                        if (floatEMode) { floatEMode = false; }
                        continue;
                    // Outside a value these are copied and set floatEMode, so digits right after
                    // them are not marked when parseTableName is off.
                    case '.':
                    case 'E':

                        if (commentMode) { sb.Append(c); continue; }
                        else if (constLiteral || tempMode) { parameter.Append(c); continue; }
                        else
                        {
                            sb.Append(c);
                            floatEMode = true;
                            continue;
                        }
                    // Inside a literal the newline joins the value; otherwise it is copied and
                    // ends any pending number.
                    case '\n':
                    case '\r':
                        if (constLiteral) { parameter.Append(c); }
                        else { sb.Append(c); }
                        if (floatEMode) { floatEMode = false; }
                        if (tempMode)
                        {
                            parameter.Append(',');
                            tempMode = false;
                        }
                        continue;
                    case '/':
                        if (constLiteral) { parameter.Append(c); continue; }
                        if (isCharAt(i, sql, '*', "/*", c, sb))
                        {
                            commentMode = true; i++;
                        }
                        if (floatEMode) { floatEMode = false; }
                        if (tempMode)
                        {
                            parameter.Append(',');
                            tempMode = false;
                        }
                        continue;
                    case '*':
                        if (constLiteral) { parameter.Append(c); continue; }
                        if (isCharAt(i, sql, '/', "*/", c, sb))
                        {
                            commentMode = false; i++;
                        }
                        if (floatEMode) { floatEMode = false; }
                        if (tempMode)
                        {
                            parameter.Append(',');
                            tempMode = false;
                        }
                        continue;
                    // A '?' inside a literal outside comments is dropped from both text and value;
                    // elsewhere it is copied so the bound scan can find it.
                    case '?':
                        if (!commentMode && constLiteral) { continue; }
                        sb.Append(c);
                        continue;
                    // Inside a literal a comma is written as COMMA so ',' stays the only separator
                    // between values. Outside, any other character ends a pending number, and
                    // floatEMode is set only after a letter or '_'.
                    default:
                        if (commentMode)
                        {
                            sb.Append(c);
                        }
                        else if (constLiteral)
                        {
                            // Use a special mark to represent this special situation.
                            if (c == ',')
                            {
                                parameter.Append(COMMA);
                            }
                            else
                            {
                                parameter.Append(c);
                            }
                        }
                        else
                        {
                            if (tempMode)
                            {
                                sb.Append(c);
                                tempMode = false;
                                parameter.Append(',');
                            }
                            else
                            {
                                sb.Append(c);
                            }
                            floatEMode = ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || c == '_');
                        }
                        continue;
                }
            }
            return sb.ToString();
        }

        ////////////////////////////////////////////////////////////////////////////////

        /// 
        /// @param sql
        /// @return the parsed sql string with bind parameters
        /// 
        public static string parseBoundParameterIndex(string sql, List<int> boundParameterIndex, List<string> boundParameterNames, ref char parameterSymbol, ref int unnamedParamCount)
        {
            if (sql == null)
            {
                return "";
            }
            // Runs on the inline scan's output. A literal's content is dropped and its closing
            // quote written as "$'", so the "'$'" left by the inline scan comes out unchanged.
            // Example: "id=:id and x=?" gives "id=:ID and x=?", positions 3 and 13, names "ID" and
            // "?".
            StringBuilder sb = new StringBuilder(sql.Length);
            bool constLiteral = false, commentMode = false;
            for (int i = 0, n = sql.Length; i < n; i++)
            {
                char c = sql[i];
                switch (c)
                {
                    case '\'':
                        if (commentMode) { sb.Append(c); continue; }
                        else if (constLiteral) { sb.Append('$').Append(c); }
                        else { sb.Append(c); }
                        constLiteral = !constLiteral;
                        continue;
                    case '.':
                    case 'E':
                    case '+':
                    case '-':
                        // Unlike the inline scan, these characters are dropped inside a literal,
                        // and a '-' never joins a value here.
                        if (commentMode) { sb.Append(c); continue; }
                        else if (constLiteral) { continue; }
                        else if (c == '-' && isCharAt(i, sql, '-'))
                        {
                            int j = sql.IndexOf('\n', i);
                            if (j > -1)
                            {
                                sb.Append(StringUtils.JavaSubstring(sql, i, j + 1));
                                i += j - i;
                            }
                            else
                            {
                                sb.Append(sql.Substring(i));
                                i = sql.Length;
                            }
                        }
                        else { sb.Append(c); }
                        continue;
                    case '\n':
                    case '\r':
                    case ';':
                    case ',':
                    case '(':
                    case ')':
                    case '!':
                    case '=':
                    case '<':
                    case '>':
                    case ' ':
                    case '"':
                    case '#':
                    case '\\':
                    case '$':
                    case '%':
                    case '&':
                    case '\t':
                        // Separators are copied outside literals and dropped inside them.
                        if (commentMode) { sb.Append(c); continue; }
                        else if (constLiteral) { continue; }
                        else { sb.Append(c); continue; }
                    // '/' and '*' inside a literal are dropped, since isCharAt is not called and
                    // nothing is appended.
                    case '/':
                        if (!constLiteral && isCharAt(i, sql, '*', "/*", c, sb))
                        {
                            commentMode = true; i++;
                        }
                        continue;
                    case '*':
                        if (!constLiteral && isCharAt(i, sql, '/', "*/", c, sb))
                        {
                            commentMode = false; i++;
                        }
                        continue;
                    // The marker is always copied, but only one outside comments and literals is
                    // recorded as an unnamed parameter.
                    case '?':
                        sb.Append(c);
                        if (commentMode || constLiteral)
                        {
                            continue;
                        }
                        else
                        {
                            boundParameterIndex.Add(sb.Length - 1);
                            boundParameterNames.Add(c.ToString());
                            unnamedParamCount++;
                        }
                        continue;
                    case ':':
                    case '@':
                        {
                            sb.Append(c);
                            if (commentMode || constLiteral)
                            {
                                continue;
                            }
                            else
                            {
                                // The symbol is taken before the name check, so a bare ':' or '@'
                                // still changes parameterSymbol.
                                parameterSymbol = c;

                                string name = GetParameterName(i, sql);
                                // A symbol with no name after it, such as ':' followed by a space,
                                // is copied but not recorded.
                                if (string.IsNullOrEmpty(name))
                                {
                                    continue;
                                }
                                name = name.ToUpper();
                                boundParameterIndex.Add(sb.Length - 1);
                                boundParameterNames.Add(name);

                                sb.Append(name);
                                // i lands on the last character of the name, so the loop's
                                // increment continues right after it.
                                i += name.Length;

                                continue;
                            }
                        }
                    default:
                        if (commentMode) { sb.Append(c); }
                        else if (constLiteral) { continue; }
                        else { sb.Append(c); }
                        continue;
                }
            }
            return sb.ToString();
        }

        ////////////////////////////////////////////////////////////////////////////////

        private static string GetParameterName(int i, string sql)
        {
            //记录开始的坐标
            int k1 = i + 1;
            //记录结束的坐标
            int k2 = i + 1;

            //找到连续字符的结尾坐标
            for (; k2 < sql.Length; k2++)
            {
                //遇到下划线以外的标点或空白字符时停止收集
                if (sql[k2] != '_' && (char.IsPunctuation(sql[k2]) || char.IsWhiteSpace(sql[k2])))
                {
                    break;
                }
            }
            // The run starts after the symbol and ends at the first whitespace or punctuation
            // other than '_', e.g. "@user_id," gives "user_id"; a symbol at the end of the text
            // gives "".
            return sql.Substring(k1, k2 - k1);
        }

        ////////////////////////////////////////////////////////////////////////////////
        ////////////////////////////////////////////////////////////////////////////////

        private static bool isCharAt(int i, string sql, char value)
        {
            // True only when a character follows i and equals value.
            return ((i + 1) < sql.Length) && (sql[(i + 1)] == value);
        }

        /// <summary>
        /// Appends targetValue when the next character matches and only the current character
        /// otherwise, so on true the caller just advances i by one.
        /// </summary>
        private static bool isCharAt(int i, string sql, char target, string targetValue, char charAt, StringBuilder sb)
        {
            if (isCharAt(i, sql, target))
            {
                sb.Append(targetValue);
                return true;
            }
            else
            {
                sb.Append(charAt);
                return false;
            }
        }
    }
}
