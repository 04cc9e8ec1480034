/*
 * Reports on the threads of the current process to the management side: a detail record for one
 * thread, a table of managed threads, and call-stack text with the product's own frames cut away.
 * Thread names come first from the Thread object tracked by ActiveObjectMeter and otherwise from
 * the ID-to-name map that ProfilerInterop.GetThreadStatus2 returns; only threads in that map count
 * as managed. Operating-system thread IDs from Process.Threads are the keys into both sources. The
 * stack helpers trim text either up to the last line containing the Interception type name or past
 * leading lines that mention " aries.".
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using aries.Base;

namespace aries.command.handler
{
    /**
	 * スレッド情報取得用のハンドラクラス集
	 */
    public class ThreadMon
    {
        /// <summary>
        /// Threads whose name begins with this prefix are left out of the thread table built by
        /// enumerateThreadList.
        /// </summary>
        public static String ThreadNamePrefix = "ARIES5-";
        /// <summary>
        /// Set once in the static constructor to the full name of Interception;
        /// RemoveProductCallstack cuts stacks at the last line that contains it.
        /// </summary>
        private static readonly String ProductCallstackMark;

        // マネージド呼出スタックが静止完了するまでの待ち時間
        internal static int limitCallStackTimeout = 5000;

        static ThreadMon()
        {
            try
            {
                ProductCallstackMark = typeof(Interception).FullName;
            }
            catch (Exception)
            {
            }
        }

        /**
		 * スレッドの詳細情報を取得する。
		 * 
		 * @param m
		 *            取得した情報を格納する
		 * @param unmanagedThreadId
		 * @param callStackText
		 * @param includeCallStack
		 */
        public static void ThreadDetail(lang.StreamTMAP m, long unmanagedThreadId, out string callStackText, bool includeCallStack)
        {
            // Maps the operating-system thread IDs of managed threads to their names; the
            // started-thread count it also returns is not needed here.
            Dictionary<long, String> map = extension.ProfilerInterop.GetThreadStatus2(out _);
            callStackText = "";
            // Only threads that ActiveObjectMeter tracks get details; otherwise m stays untouched
            // and callStackText stays empty.
            var ao = runtime.tracer.ActiveObjectMeter.Instance.get((int)unmanagedThreadId);
            if (ao == null)
            {
                return;
            }

            using (System.Diagnostics.Process p = System.Diagnostics.Process.GetCurrentProcess())
            {
                foreach (System.Diagnostics.ProcessThread thread in p.Threads)
                {
                    int threadId = thread.Id;
                    // The thread is found by comparing OS thread IDs; if no process thread
                    // matches, nothing is appended.
                    if (threadId == unmanagedThreadId)
                    {
                        // スレッドの情報を格納
                        m.Append("threadId", (long)thread.Id);
                        // CPU times are reported in whole milliseconds, truncated by the cast to
                        // long.
                        m.Append("threadCpuTime", (long)thread.TotalProcessorTime.TotalMilliseconds);
                        m.Append("threadUserTime", (long)thread.UserProcessorTime.TotalMilliseconds);
                        // 以下は暫定対応
                        m.Append("blockedCount", (long)0);
                        m.Append("blockedTime", (long)0);
                        m.Append("waitedCount", (long)0);
                        m.Append("waitedTime", (long)0);
                        m.Append("lockOwnerId", (long)0);
                        m.Append("lockName", "");
                        m.Append("lockOwnerName", "");

                        // スレッド名を取得してStreamに格納
                        string name = ao.Thread.Name;
                        // Name precedence is the tracked Thread's name, then the profiler's name,
                        // then a generated label; for example, an unnamed thread 1234 that is
                        // absent from the profiler map is reported as "(native) 1234".
                        if (!string.IsNullOrEmpty(name))
                        {
                            m.Append("threadName", name);
                        }
                        else
                        {
                            bool managed = map.ContainsKey(thread.Id);
                            if (managed)
                            {
                                name = map[thread.Id];
                            }

                            if (!string.IsNullOrEmpty(name))
                            {
                                m.Append("threadName", name);
                            }
                            else
                            {
                                m.Append("threadName", (managed ? "(managed) " : "(native) ") + thread.Id);
                            }
                        }

                        // The call stack is always captured so the caller receives it through
                        // callStackText, even when it is not added to the map.
                        callStackText = extension.ThreadDumper.Instance.GetInstantCallStack(ao.Thread);
                        if (includeCallStack)
                        {
                            m.Append("stackTrace", callStackText);
                        }

                        /**
                        * スレッドの状態。
                        */
                        m.Append("state", GetThreadState(ao.Thread.ThreadState));
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Placeholder for a thread that cannot be described: only the name "(null)" is written.
        /// </summary>
        internal static void EmptyThreadInfo(lang.StreamTMAP m)
        {
            m.Append("threadName", "(null)");
        }


        [System.Security.SecuritySafeCritical]
        private static string getThreadStack(int unmanagedThreadId)
        {
            var ao = runtime.tracer.ActiveObjectMeter.Instance.get(unmanagedThreadId);
            if (ao == null)
            {
                return null;
            }

            var stackParam = GetManagedThreadStack(ao.Thread);
            if (stackParam == null || !stackParam.IsDumped)
            {
                return null;
            }

            return stackParam.StackDump;
        }

        /// <summary>
        /// スレッドのコールスタックを取得します。
        /// </summary>
        /// <param name="thread">取得対象のスレッドのオブジェクト。</param>
        /// <returns>取得したスレッドのコールスタック。</returns>
        [System.Security.SecuritySafeCritical]
        private static ThreadCallstackParameter GetManagedThreadStack(System.Threading.Thread thread)
        {
            var stackParam = new ThreadCallstackParameter
            {
                StackDump = extension.ThreadDumper.Instance.GetCallStack(thread)
            };

            // IsDumped reflects the raw dump before trimming, so it stays true even if trimming
            // leaves nothing.
            stackParam.IsDumped = !string.IsNullOrEmpty(stackParam.StackDump);
            var stack = stackParam.StackDump;
            if (!string.IsNullOrEmpty(stack))
            {
                // 先頭の " aries." を含む行を読み飛ばし、それ以降を残す。
                System.IO.StringReader reader = new System.IO.StringReader(stack);
                string line;
                string aries5Start = " aries.";
                StringBuilder sb = new StringBuilder(stack.Length + 2);
                // Lines containing " aries." are dropped only until the first line without it,
                // which is kept; everything after is copied unchanged, so lines A(aries),
                // B(aries), C, D(aries) become C and D.
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.IndexOf(aries5Start) == -1)
                    {
                        sb.AppendLine(line);
                        break;
                    }
                }

                sb.Append(reader.ReadToEnd());
                stackParam.StackDump = sb.ToString();
            }

            return stackParam;
        }


        /// <summary>
        /// プロダクトを除いたコールスタックを取得する。
        /// </summary>
        /// <returns>プロダクトを除いたコールスタック。</returns>
        [System.Security.SecuritySafeCritical]
        internal static string GetCurrentCallStack()
        {
            // Skipping one frame leaves out GetCurrentCallStack itself, and false means no file or
            // line information is gathered.
            var st = new System.Diagnostics.StackTrace(1, false);
            return RemoveProductCallstack(st.ToString());
        }

        internal static string RemoveProductCallstack(string parameter)
        {
            if (parameter == null || string.IsNullOrEmpty(parameter))
            {
                return "";
            }

            // The last occurrence is used, so every line up to and including the last one that
            // mentions the mark is dropped.
            int idxInterceptionInCallstack = parameter.LastIndexOf(ProductCallstackMark);
            if (idxInterceptionInCallstack == -1)
            {
                // Text without the mark is returned as it is.
                return parameter;
            }

            int idxCallerStart = parameter.IndexOf(Environment.NewLine, idxInterceptionInCallstack);
            // If the mark is on the final line, no caller lines remain and an empty string is
            // returned; for "x", "…Interception.A", "caller" on three lines the result is
            // "caller".
            if (idxCallerStart == -1)
            {
                return "";
            }

            // ProductCallstackを含む行を無視。
            return parameter.Substring(idxCallerStart + Environment.NewLine.Length);
        }


        internal static void RemoveProductCallstack(ThreadCallstackParameter callStackParam, string txt)
        {
            // After the product frames are cut, each line is shortened to the text after its first
            // " at ", so "   at Ns.Cls.Run()" becomes "Ns.Cls.Run()". Lines under 3 characters,
            // such as blank ones, are dropped.
            txt = RemoveProductCallstack(txt);

            System.IO.StringReader sr = new System.IO.StringReader(txt);
            string pre = " at ";
            List<String> list = new List<String>();
            while (true)
            {
                String line = sr.ReadLine();
                if (line == null)
                {
                    break;
                }
                int at = line.IndexOf(pre);
                if (at != -1)
                {
                    // " at "簡略化。
                    line = line.Substring(at + pre.Length);
                }
                if (line.Length < 3)
                {
                    // あまりに短いものはスキップ。
                    continue;
                }
                list.Add(line);
            }
            // The result replaces StackDumpLines; StackDump and the other fields are left
            // unchanged.
            callStackParam.StackDumpLines = list.ToArray();
        }


        /**
		 * 現在のスレッドの一覧を送信
		 */
        public static void enumerateThreadList(System.IO.Stream resultStream)
        {
            // スレッド名の取得はProfilerInteropに行ってもらう
            Dictionary<long, String> map = extension.ProfilerInterop.GetThreadStatus2(out long startedThreadCount);

            long[] deadlocked = null;

            {
                // A capacity of 107 and a load factor of 1 are passed unchanged to LongSet.
                aries.util.LongSet lockIdMap = new aries.util.LongSet(107, 1f);
                if (deadlocked != null)
                {
                    for (int i = 0; i < deadlocked.Length; i++)
                    {
                        lockIdMap.put(deadlocked[i]);
                    }
                }

                // 現在のスレッド状態を取得する近道を知るまでは応急処置。
                lang.StreamTABLE lst = new lang.StreamTABLE(core.ThreadListFields.names);
                // Counts the rows actually written, which leaves out threads absent from the
                // profiler map and threads named with the product prefix; it is reported as the
                // current property.
                int currentCnt = 0;
                using (System.Diagnostics.Process p = System.Diagnostics.Process.GetCurrentProcess())
                {
                    foreach (System.Diagnostics.ProcessThread t in p.Threads)
                    {
                        int id = t.Id;

                        // A name from ActiveObjectMeter wins; the profiler map is the fallback.
                        var ao = runtime.tracer.ActiveObjectMeter.Instance.get(id);
                        string name = string.Empty;
                        if (ao != null)
                        {
                            name = ao.Thread.Name;
                        }

                        // リストに出すのはマネージドだけに限る。
                        int managedId = t.Id;
                        // Threads absent from the profiler map are treated as native and never
                        // listed.
                        if (map.ContainsKey(managedId))
                        {
                            // マネージドと判定できたスレッドだけ情報を格納
                            if (string.IsNullOrEmpty(name))
                            {
                                name = map[managedId];
                                if (string.IsNullOrEmpty(name))
                                {
                                    // The generated label shows whether ActiveObjectMeter tracks
                                    // the thread: thread 42 becomes "(managed-active) 42" when
                                    // tracked and "(managed) 42" otherwise.
                                    name = string.Format("(managed{0}) {1}", (ao == null ? "" : "-active"), managedId);
                                }
                            }

                            // Each row holds ID, name, CPU milliseconds and state text, appended
                            // in that order.
                            if (!name.StartsWith(ThreadNamePrefix))
                            {
                                lst.AppendLong(managedId, false);
                                lst.AppendString(name, false);
                                lst.AppendLong((long)t.TotalProcessorTime.TotalMilliseconds, false);
                                if (lockIdMap.contains(managedId))
                                {
                                    lst.AppendString("DEAD_LOCKED", true);
                                }
                                else
                                {
                                    // The state here is the process thread's ThreadState enum
                                    // name, not the GetThreadState label that ThreadDetail uses.
                                    lst.AppendString("" + t.ThreadState, true);
                                }
                                currentCnt++;
                            }
                        }

                    }
                }

                // started comes from the profiler's count, and current from the rows written
                // above.
                lst.PutProperty("started", startedThreadCount);
                lst.PutProperty("deadlock", 0);
                lst.PutProperty("current", currentCnt);
                lst.writeBytes(resultStream);
            }

        }

        // スレッド状態を取得するメソッド
        private static String GetThreadState(System.Threading.ThreadState threadState)
        {
            // Checks run in priority order, so a combined state takes the first matching label:
            // WaitSleepJoin together with SuspendRequested reports SUSPENDED. A state with none of
            // the tested flags, such as Running or Background alone, reports RUNNING.
            if ((threadState & System.Threading.ThreadState.Suspended) == System.Threading.ThreadState.Suspended ||
                (threadState & System.Threading.ThreadState.SuspendRequested) == System.Threading.ThreadState.SuspendRequested)
            {
                return "SUSPENDED";
            }
            if ((threadState & System.Threading.ThreadState.WaitSleepJoin) == System.Threading.ThreadState.WaitSleepJoin)
            {
                return "WAITING";
            }
            if ((threadState & System.Threading.ThreadState.Stopped) == System.Threading.ThreadState.Stopped ||
                (threadState & System.Threading.ThreadState.Aborted) == System.Threading.ThreadState.Aborted) {
                return "TERMINATED";
            }
            if ((threadState & System.Threading.ThreadState.StopRequested) == System.Threading.ThreadState.StopRequested ||
                (threadState & System.Threading.ThreadState.AbortRequested) == System.Threading.ThreadState.AbortRequested) {
                return "STOP-REQUESTED";
            }
            if ((threadState & System.Threading.ThreadState.Unstarted) == System.Threading.ThreadState.Unstarted)
            {
                return "NEW";
            }
            return "RUNNING";
        }

        /// <summary>
        /// マネージド呼出スタック取得時のパラメータを格納するクラス。
        /// </summary>
        public class ThreadCallstackParameter
        {
            /// <summary>
            /// 取得対象のスレッドオブジェクト。
            /// </summary>
            public System.Threading.Thread Thread;

            /// <summary>
            /// プロダクトコールスタックを除いた行データ。
            /// </summary>
            public string[] StackDumpLines;

            /// <summary>
            /// 返却前の加工前の全行を含むコールスタック。
            /// </summary>
            public string StackDump = string.Empty;

            /// <summary>
            /// 正常にコールスタックが取得できたか否か。
            /// </summary>
            public bool IsDumped = false;

            /// <summary>
            /// 取得処理中にスレッドを止めたか否か。止めていた場合には必ずResumeする必要を生じる。
            /// </summary>
            public bool NeedResume = false;
        }
    }
}
