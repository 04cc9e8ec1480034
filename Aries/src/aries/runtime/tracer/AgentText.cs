/*
 * Remembers, for each kind of text, which keys have already been sent to the collector, so each
 * text is sent once. Every add method ignores empty text and key 0, sends only unknown keys, and
 * records a key only when SendText reports success, so a failed send is retried on the next call.
 * The bounded sets are sized from configuration and rebuilt by the Reload methods. SQL is kept
 * together with its text so getSql can return it. reset forgets all keys and can resend service,
 * SQL and external call texts.
 */
using System;

using aries.Base;
using aries.control;
using aries.runtime.tracer.impl;
using aries.util;

namespace aries.runtime.tracer
{
	/**
	 * sql, method text에 대한 키를 관리하고, sql 키에 따른 실제 sql text를
	 * 유지하는 구조. sql의 데이터가 매우 많을 수 있으므로 그에 따른 사이즈 조정이
	 * 매우 유동적이어야 한다.
	 */

	public class AgentText
	{
        private static IntBoundSet _method;

		private static IntBoundSet _errors;
		private static IntBoundSet _app;
		private static IntBoundSet _externalcall;

		private static IntKeyHashedBoundQueue _sqls;

		private static IntBoundSet _browser;
	    private static IntBoundSet _threadStack;
	    private static IntBoundSet _stackTrace;
	    private static IntBoundSet _userText;
	    private static IntBoundSet _dbcText;

	    internal static void ReloadStackText()
		{
			// Each Reload replaces its sets with empty ones, so every key they held will be sent
			// again.
			_threadStack = new IntBoundSet("threadstack", ConfValue.s_max_number_of_stack);
            _stackTrace = new IntBoundSet("stacktrace", ConfValue.s_max_number_of_stack);
            _userText = new IntBoundSet("usertext", ConfValue.s_max_number_of_stack);
            _dbcText = new IntBoundSet("dbctext", ConfValue.s_max_number_of_stack);
		}

	    internal static void ReloadSqlText()
		{
			_sqls = new IntKeyHashedBoundQueue("sqls", ConfValue.s_max_number_of_sql);
		}

	    internal static void ReloadPlainText()
		{
            _errors = new IntBoundSet("errors", ConfValue.s_max_number_of_text);
            _app = new IntBoundSet("app", ConfValue.s_max_number_of_text);
            _externalcall = new IntBoundSet("externalcall", ConfValue.s_max_number_of_text);
            _browser = new IntBoundSet("browser", ConfValue.s_max_number_of_text);
		}

        internal static void ReloadMethodText()
        {
            _method = new IntBoundSet("method", ConfValue.s_max_number_of_method);
		}

		static AgentText()
		{
		    // Exceptions are swallowed, so a failing Reload leaves its own sets and those of the
		    // later calls unassigned.
		    try {
                ReloadMethodText();
		        ReloadPlainText();
		        ReloadSqlText();
		        ReloadStackText();
		    } catch (System.Exception) {
		    }
		}

		public static void LogStatistics()
		{
            Logger.info("COM001", "method == " + _method.size(), false);
            Logger.info("COM001", "errors == " + _errors.size(), false);

            Logger.info("COM001", "app == " + _app.size(), false);
            Logger.info("COM001", "externalcall == " + _externalcall.size(), false);
            Logger.info("COM001", "sqls == " + _sqls.size(), false);
            Logger.info("COM001", "browser == " + _browser.size(), false);
			Logger.info("COM001", "stackTrace == " + _stackTrace.size(), false);
			Logger.info("COM001", "userText == " + _userText.size(), false);
			Logger.info("COM001", "dbcText == " + _dbcText.size(), false);
        }

		public static void reset(bool resendText)
		{
            _method.clear();
			_app.clear();
			_errors.clear();
			_externalcall.clear();
			_sqls.clear();
			_browser.clear();

			_threadStack.clear();
			_stackTrace.clear();
			_userText.clear();
			_dbcText.clear();

			// Resending after the clear lets the resent texts be recorded again.
			if (resendText)
			{
				Resend();
			}
            Logger.info("COM009", "Clear Agent Text Buffer", false);
        }

		public static void Resend()
		{
		    ProfileSQLImpl.SendSqlMethod();
		    ProfileServiceImpl.SendServiceMethod();
		    ProfileExternalCallImpl.SendExternalCallMethod();
		}

		// Begin - Senders --------

		public static void addMethod(int key, string value)
		{
            if (string.IsNullOrEmpty(value)) {
                return;
            }

            if (key == 0) {
                return;
            }

            int slot;
            // The slot found by contains is handed to put, and put runs only after a successful
            // send.
            if (!_method.contains(key, out slot)) {
                if (NetworkCommand.SendText(core.TextTypeDef.METHOD, key, value)) {
                    _method.put(key, slot);
                }
            }
		}

		public static void addError(int key, string value)
		{
            if (string.IsNullOrEmpty(value)) {
                return;
            }

            if (key == 0) {
                return;
            }

            int slot;
            if (!_errors.contains(key, out slot)) {
                if (NetworkCommand.SendText(core.TextTypeDef.DETAIL_MSG, key, value)) {
                    _errors.put(key, slot);
                }
            }
		}

		public static void addServiceName(int hash, string value)
		{
            if (string.IsNullOrEmpty(value)) {
                return;
            }

            if (hash == 0) {
                return;
            }

            int slot;
            if (!_app.contains(hash, out slot)) {
                if (NetworkCommand.SendText(core.TextTypeDef.SERVICE, hash, value)) {
                    _app.put(hash, slot);
                }
            }
		}

		public static void addExternalCallName(int key, string value)
		{
            if (string.IsNullOrEmpty(value)) {
                return;
            }

            if (key == 0) {
                return;
            }

            int slot;
            if (!_externalcall.contains(key, out slot))
			{
                if (NetworkCommand.SendText(core.TextTypeDef.EXTERNALCALL, key, value))
				{
                    _externalcall.put(key, slot);
				}
			}
		}

        public static void addSql(int key, string value)
		{
            if (string.IsNullOrEmpty(value)) {
                return;
            }

            if (key == 0) {
                return;
            }

            // Unlike the other kinds, which keep only keys, SQL keeps the text itself.
            if (!_sqls.contains(key)) {
                if (NetworkCommand.SendText(core.TextTypeDef.SQL, key, value)) {
                    _sqls.put(key, value);
                }
            }
		}

        public static string getSql(int key)
        {
            // Null for a key never sent or no longer held by the bounded queue.
            if (_sqls.contains(key)) {
                return (string)_sqls.get_Renamed(key);
            }
            return null;
        }

		public static void addBrowser(int key, string value)
		{
            if (string.IsNullOrEmpty(value)) {
                return;
            }

            if (key == 0) {
                return;
            }

            int slot;
            if (!_browser.contains(key, out slot)) {
                if (NetworkCommand.SendText(core.TextTypeDef.BROWSER_INFO, key, value)) {
                    _browser.put(key, slot);
                }
            }
		}

		public static void addThreadStack(int hash, string stackTrace)
		{
            if (string.IsNullOrEmpty(stackTrace)) {
                return;
            }

            if (hash == 0) {
                return;
            }

            int slot;
            if (!_threadStack.contains(hash, out slot)) {
				if (NetworkCommand.SendText(core.TextTypeDef.THREAD_STACK, hash, stackTrace))
				{
                    _threadStack.put(hash, slot);
				}
			}
		}

		public static void addStackTrace(int hash, string stackTraceText)
		{
		    if (string.IsNullOrEmpty(stackTraceText)) {
		        return;
		    }

		    if (hash == 0) {
		        return;
		    }

		    int slot;
		    if (!_stackTrace.contains(hash, out slot)) {
		        if (NetworkCommand.SendText(core.TextTypeDef.STACK_TRACE, hash, stackTraceText)) {
		            _stackTrace.put(hash, slot);
		        }
		    }
		}

        public static int addStackTrace(string stackTraceText)
        {
            // The hash is returned even when the text is empty and nothing is sent.
            int hash = AriesCRC32.hash(stackTraceText);
            addStackTrace(hash, stackTraceText);
            return hash;
        }

	    internal static void addLogin(int hash, string value)
	    {
	        if (string.IsNullOrEmpty(value)) {
	            return;
	        }
            if (hash == 0) {
                return;
            }

	        int slot;
	        if (!_userText.contains(hash, out slot)) {
	            if (NetworkCommand.SendText(core.TextTypeDef.USER_ID, hash, value)) {
	                _userText.put(hash, slot);
	            }
	        }
	    }

	    // End ----
	}
}
