/*
 * Applies configuration changes pushed to the agent and keeps the profiler in step with them.
 * extractionSetting turns a list of method descriptions into text entries under two server keys.
 * ProcessAdvancedConfig sends each incoming key either to a Preprocess handler, which merges it
 * into instance configuration and refreshes the component it affects, or to the server ConfValue.
 * When the server configuration changes and is saved, QueueRejit refreshes the profiler's profile
 * set and, if the method profile set differs, schedules ApplyRejit. ApplyRejit walks the loaded
 * assemblies, asks the profiler which methods were added, changed or removed, and requests re-JIT
 * for them in one batch.
 */
using aries.control;
using aries.extension;
using aries.lang;
using aries.net;
using aries.runtime.tracer.adapter;
using aries.runtime.tracer.service;
using aries.tracer;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using aries.Base;
using aries.runtime.tracer;

namespace aries.command.handler
{
    public class AgentConfig
    {
        /// <summary>
        /// Set to true when a changed key needs a restart. Nothing in this class ever sets it back
        /// to false.
        /// </summary>
        private static bool _hasPendingOptions = false;
        /// <summary>
        /// Holds the map last applied by SetMethodProfileSet without saving. It is replaced on each
        /// SetMethodProfileSet call and merged into later saving calls by MergeMemoryProfileSet.
        /// </summary>
        private static TMAP _notSavedProfileInfo = null;

        public static bool HasPendingOptions
        {
            get { return _hasPendingOptions; }
        }

        /// <summary>
        /// Behaves the same as setTargetGuidExtractionSetting: the settings are applied and, if
        /// changed, saved before OK is written.
        /// </summary>
        internal void setApplyPendingTargetGuidExtractionSetting(MemoryStream resultStream, InputPacketData packet)
        {
            extractionSetting("service_guid_param", "service_guid_return", packet);

            resultStream.WriteOK();
        }

        internal void setApplyPendingTargetUserIdExtractionSetting(MemoryStream resultStream, InputPacketData packet)
        {
            extractionSetting("service_user_param", "service_user_return", packet);

            resultStream.WriteOK();
        }

        /// <summary>
        /// The stream receives the restart-key list written by ProcessAdvancedConfig, followed by
        /// the OK marker.
        /// </summary>
        internal void setPendingAdvancedAgentOptions(MemoryStream resultStream, InputPacketData packet)
        {
            setAdvancedConfig(resultStream, packet);
            resultStream.WriteOK();
        }

        public void setTargetGuidExtractionSetting(MemoryStream resultStream, InputPacketData packet)
        {
            extractionSetting("service_guid_param", "service_guid_return", packet);

            resultStream.WriteOK();
        }

        public void setTargetUserIdExtractionSetting(MemoryStream resultStream, InputPacketData packet)
        {
            extractionSetting("service_user_param", "service_user_return", packet);

            resultStream.WriteOK();
        }


        /// <summary>
        /// Returns only the local configuration; getAppliedConfig returns the merged view instead.
        /// </summary>
        public void getAgentOwnConfig(MemoryStream resultStream, InputPacketData packet)
        {
            StreamTMAP sm = new StreamTMAP();
            AppConfig.RetrieveLocalConfig(sm);
            sm.WriteBytes(resultStream);
        }

        public void getAppliedConfig(MemoryStream resultStream, InputPacketData packet)
        {
            StreamTMAP sm = new StreamTMAP();
            try
            {
                // If the merge fails, the error is logged and whatever sm already holds is still
                // written back.
                AppConfig.RetrieveMergeConfig(sm);
            }
            catch (Exception e)
            {
                Logger.error("CM120", "[getAppliedConfig] " + e.ToString(), false);
            }
            sm.WriteBytes(resultStream);
        }

        internal static void extractionSetting(String paramKey, String returnKey, InputPacketData packet)
        {
            MemoryStreamReader param = packet.GetReadStream();

            extractionSetting(paramKey, returnKey, param);
        }

        /// <summary>
        /// Each .NET entry becomes one text line of class, method and 1-based parameter indexes.
        /// For example, "Ns.Svc.Run(System.String)" with indexes [0,2] and useReturnForExtraction
        /// false adds "Ns.Svc Run(System.String) {1,3}" to the param list.
        /// </summary>
        internal static void extractionSetting(String paramKey, String returnKey, MemoryStreamReader param)
        {
            TLIST list = (TLIST)TYPE.next(param);

            ConfValue serverConf = AppConfig.Server;
            bool hasChanges = false;
            // The old profile set is captured before either key is set, so QueueRejit can compare
            // it against the result afterwards.
            ProfileSet oldProfile = serverConf.GetMethodProfileSet();

            List<String> returnList = new List<string>();
            List<String> paramList = new List<string>();

            for (int i = 0; i < list.size(); i++)
            {
                TMAP map = (TMAP)list.get_Renamed(i);

                byte languageType = map.byteValue("languageType");
                string fullMethodDescription = map.stringValue("fullMethodDescription");

                String className = ExtractClassName(fullMethodDescription);
                String method = ExtractMethodDescription(fullMethodDescription);

                bool useReturnForExtraction = map.boolValue("useReturnForExtraction");
                // This may be null, in which case toParamConfigText adds no index suffix.
                INTS parameterIndexForExtraction = (INTS)(object)map.get("parameterIndexForExtraction");

                // not support proc
                if (languageType != core.LanguageTypeDef.DOT_NET)
                {
                    continue;
                }
                String str = className + " " + method + toParamConfigText(parameterIndexForExtraction);
                if (useReturnForExtraction)
                {
                    returnList.Add(str);
                }
                else
                {
                    paramList.Add(str);
                }
            }

            // Both keys are overwritten with the complete lists from this request, so an entry
            // left out of the request is removed. An empty list still stores an empty STRINGS.
            STRINGS value = new STRINGS(paramList.ToArray());
            if (serverConf.SetValueAsTYPE(paramKey, value))
            {
                hasChanges = true;
            }

            value = new STRINGS(returnList.ToArray());
            if (serverConf.SetValueAsTYPE(returnKey, value))
            {
                hasChanges = true;
            }

            // The file is saved only when a key actually changed, and re-JIT is queued only if
            // that save reports success.
            if (hasChanges)
            {
                bool saveResult;
                serverConf.Save(AppConfig.getConfigFileName(ConfFileType.Server), out saveResult);

                if (saveResult)
                {
                    QueueRejit(oldProfile, serverConf);
                }
            }
        }

        public void setAdvancedConfig(MemoryStream resultStream, InputPacketData packet)
        {
            // Holding AppConfig.LockClass serializes concurrent setAdvancedConfig requests around
            // reading and applying the map.
            lock (AppConfig.LockClass)
            {
                TMAP map = (TMAP)TYPE.next(packet.GetReadStream());

                ProcessAdvancedConfig(resultStream, map, false);
            }
        }


        public static Dictionary<string, List<string>> GetMethodProfileSet()
        {
            // get server methodprofile
            return AppConfig.Server.GetMethodProfileSet().ToDictionary();
        }

        /// <summary>
        /// The dictionary is applied with skipSave true, so the server configuration changes only
        /// in memory. The map is remembered for later saves whether or not it was applied, and the
        /// profile set from before the change is returned. The restart list written to ms is
        /// discarded.
        /// </summary>
        public static Dictionary<string, List<string>> SetMethodProfileSet(Dictionary<string, List<string>> items)
        {
            MemoryStream ms = new MemoryStream();

            TMAP map = new TMAP();

            ProfileSet oldProfile = AppConfig.Server.GetMethodProfileSet();
            foreach (String key in items.Keys)
            {
                map.put(key, new STRINGS(items[key].ToArray()));
            }

            ProcessAdvancedConfig(ms, map, true);

            _notSavedProfileInfo = map;

            return oldProfile.ToDictionary();
        }

        /// <summary>
        /// Copies the unsaved in-memory profile entries over the incoming map, so a saving call
        /// does not drop them. Where keys overlap, the incoming entries win.
        /// </summary>
        internal static void MergeMemoryProfileSet(TMAP map)
        {
            // Before any SetMethodProfileSet call there is nothing to merge, and the map is left
            // as it is.
            if (_notSavedProfileInfo == null)
            {
                return;
            }
            IEnumerator names = _notSavedProfileInfo.keys();
            while (names.MoveNext())
            {
                string key = names.Current as string;
                TYPE value = _notSavedProfileInfo.get(key);
                // A null from map.get is treated as the key being absent.
                if (map.get(key) == null)
                    map.put(key, value);
            }
        }

        /// <param name="map">planned settings</param>
        /// <param name="skipSave">not save memory config file</param>
        internal static void ProcessAdvancedConfig(MemoryStream resultStream, TMAP map, bool skipSave)
        {
            // Without an open session, nothing at all is written to resultStream.
            // setPendingAdvancedAgentOptions then sends only its OK marker.
            if (NetManager.Instance.NetworkState != NetworkState.SessionOpened)
            {
                return;
            }

            // Read once per call. It decides below whether a changed restart-listed key marks a
            // pending restart.
            bool rejitEnabled = ProfilerInterop.IsRejitEnabled();
            if (skipSave == false)
            {
                // Unsaved profile entries are merged only when this call will save, so the file
                // written includes them.
                MergeMemoryProfileSet(map);
            }

            IEnumerator names = map.keys();
            StreamTLIST restartItemNames = new StreamTLIST();

            ConfValue serverConf = AppConfig.Server;
            ProfileSet oldProfile = serverConf.GetMethodProfileSet();
            bool hasChanges = false;
            StringBuilder allChanges = new StringBuilder();

            try
            {
                while (names.MoveNext())
                {
                    string key = names.Current as string;
                    TYPE value = map.get(key);

                    // Order matters here: the first handler that returns true consumes the key. A
                    // consumed key never reaches serverConf, never counts toward hasChanges and is
                    // never checked for restart.
                    if (PreprocessPlcSettings(key, value)) continue;
                    if (PreprocessEtwListener(key, value)) continue;
                    if (PreprocessResourceModificationCheck(key, value)) continue;
                    if (PreprocessAdapter(key, value)) continue;
                    if (PreprocessAgentText(key, value)) continue;
                    if (PreprocessUrlRegex(key, value)) continue;
                    if (PreprocessIpFilter(key, value)) continue;
                    if (PreprocessIpBlockAllow(key, value)) continue;

                    // Per-instance keys are the only ones recorded in the change log.
                    if (PreprocessInstanceState(key, value))
                    {
                        allChanges.AppendLine(key + ": " + (value != null ? value.ToString() : ""));
                        continue;
                    }

                    //
                    // Processing of general items
                    //
                    var oldVal = serverConf.GetValue(key);
                    // Keys on the ignore list are not stored, but they still go through the
                    // restart check below.
                    if ((AgentConfigIgnoreDef.hasName(key) == false) && serverConf.SetValueAsTYPE(key, value))
                    {
                        hasChanges = true;
                    }

                    // Check if the value is changed and restart is required
                    if (AgentConfigRestartDef.hasName(key))
                    {
                        // The new value is built through a separate ConfValue, so both sides of
                        // the comparison come from GetValue.
                        ConfValue conf = new ConfValue(ConfFileType.Server);
                        conf.SetValueAsTYPE(key, map.get(key));
                        var newVal = conf.GetValue(key);
                        if (!ConfValue.IsSameConfigValue(oldVal, newVal))
                        {
                            // A changed key needs a restart when re-JIT is unavailable, or when it
                            // is a DB provider key, whether or not re-JIT is available.
                            if (!rejitEnabled || AgentConfigDBProviderDef.hasName(key))
                            {
                                _hasPendingOptions = true;
                                restartItemNames.Append(key);
                            }
                        }
                    }
                }

                // Even when no key changed in this call, a configuration that is already dirty is
                // saved.
                if (!hasChanges)
                {
                    //
                    // Is dirty?
                    //
                    hasChanges = serverConf.IsDirty;
                }

                if (hasChanges)
                {
                    if (!skipSave)
                    {
                        // Save's out value overwrites hasChanges, so re-JIT is queued only after a
                        // successful save. With skipSave the flag stays true, and re-JIT is queued
                        // without any save.
                        serverConf.Save(AppConfig.getConfigFileName(ConfFileType.Server), out hasChanges);
                    }
                    if (hasChanges)
                    {
                        QueueRejit(oldProfile, serverConf);
                    }
                }

                // allChanges only ever holds per-instance lines, and the change log is written
                // only when ConfValue.s_enable_log_change_option is on.
                string changes = allChanges.ToString();
                if(ConfValue.s_enable_log_change_option && !string.IsNullOrEmpty(changes))
                {
                    Logger.info( "CM120",  "[ChangeLog] " + allChanges.ToString(), false);
                }
            }
            catch (Exception e)
            {
                Logger.error("CM120", e.ToString(), true);
            }

            // Written even after an exception, holding the keys collected up to the failure.
            restartItemNames.WriteBytes(resultStream);
        }

        private static void QueueRejit(ProfileSet oldProfile, ConfValue serverConf)
        {
            if (!ProfilerInterop.IsRejitEnabled())
            {
                // Rejitを実行できない環境では、プロファイル情報の更新を行わない
                Logger.info("Diag", "Rejit-Not-Enabled", false);
                return;
            }

            // The profiler receives the server configuration's changed settings as text.
            // ApplyRejit is scheduled, not run here, and only when the old and new method profile
            // sets give a non-null change set.
            ProfilerInterop.RefreshProfileSet(serverConf.ChangedConfToString().ToString());
            ProfileSet newProfile = serverConf.GetMethodProfileSet();
            if (oldProfile.GetChangeSet(newProfile) != null)
            {
                ScheduleEventHandler.Instance.addEvent(new ScheduleProcedure(ApplyRejit));
            }
        }

        #region Preprocess
        /// <summary>
        /// Each Preprocess handler returns true when it has consumed the key. Here,
        /// request_reject_type maps a STRINGS "redirect", matched case-insensitively, to "1" and
        /// any other string to "0". It returns the merge result, so a merge reporting false lets
        /// the key fall through to the later handlers. A value that is not STRINGS is consumed
        /// without being stored.
        /// </summary>
        internal static bool PreprocessPlcSettings(string key, TYPE type)
        {
            switch (key)
            {
                case "limit_number_of_active_service":
                    {
                        PlcUtil.LimitNumberOfActiveService = type.ToInt32(-1);
                        return true;
                    }
                case "high_priority_url_for_plc_group":
                case "low_priority_url_for_plc_group":
                    {
                        PlcUtil.SetPLCSetting(key, type.ToStringArray());
                        return true;
                    }

                case "request_reject_message":
                case "request_reject_redirect_url":
                    AppConfig.MergeInstanceConfig(key, type);
                    return true;
                case "request_reject_type":
                    if (type is STRINGS)
                    {
                        if (string.Equals(type.StringValue, "redirect", StringComparison.OrdinalIgnoreCase))
                        {
                            return AppConfig.MergeInstanceConfig(key, new STRING("1"));
                        }
                        return AppConfig.MergeInstanceConfig(key, new STRING("0"));
                    }
                    return true;
            }
            return false;
        }
        internal static bool PreprocessResourceModificationCheck(string key, TYPE type)
        {
            switch (key)
            {
                case "resource_modification_check_file_extension":
                    // The resource history picks up the new extensions only when the merge reports
                    // a change.
                    if (AppConfig.MergeInstanceConfig(key, type)) ResourceHistory.ApplyNewConfiguration();
                    return true;
                case "enable_resource_modification_directory_unit_trace":
                case "resource_modification_check_directory_depth_limit":
                case "resource_modification_check_exclude_directory":
                    AppConfig.MergeInstanceConfig(key, type);
                    return true;
                // These keys are consumed without being stored anywhere, so they never reach the
                // server configuration.
                case "resource_modification_directory_check_interval":
                case "resource_modification_check_directory":
                case "enable_resource_modification_directory_by_hotdeploy":
                case "not_stored_modification_check_directory":
                    return true;
                case "resource_modification_check_directory_cache_file":
                    return true;
            }
            return false;
        }
        internal static bool PreprocessAdapter(string key , TYPE type)
        {
            // The adapter refresh is scheduled with a delay of 5 and only when the merge reports a
            // change. The key is consumed either way.
            if (key == "adapter_revision" || key == "adapter_http_service" || key == "adapter_service")
            {
                if (AppConfig.MergeInstanceConfig(key, type))
                {
                    // デッドロックを防ぎたいので、忙しい時は飛ばす
                    ScheduleEventHandler.Instance.addDelayEvent(new ScheduleProcedure(ProfileAdapter.Refresh), 5);
                }

                return true;
            }

            return false;
        }
        internal static bool PreprocessIpBlockAllow(string key, TYPE type)
        {
            switch (key)
            {
                // Only the allowed and blocked address lists reload a cache, and only when their
                // value changed. The other observation keys are just merged.
                case "repetitive_call_allowed_ip_address":
                    if (AppConfig.MergeInstanceConfig(key, type))
                    {
                        RepetitiveCallObserver.Instance.reloadAllowedIpAddressesCache();
                    }
                    return true;
                case "repetitive_call_blocked_ip_address":
                    if (AppConfig.MergeInstanceConfig(key, type))
                    {
                        RepetitiveCallObserver.Instance.reloadBlockedIpAddressesCache();
                    }
                    return true;
                case "enable_repetitive_call_observation":
                case "repetitive_call_check_only_same_url_call":
                case "repetitive_call_check_only_transaction_without_wmonid":
                case "repetitive_call_check_second_time":
                case "repetitive_call_limit_count":
                case "repetitive_call_reject_type":
                case "repetitive_call_reject_message":
                case "repetitive_call_reject_redirect_url":
                    AppConfig.MergeInstanceConfig(key, type);
                    return true;
            }
            return false;
        }
        internal static bool PreprocessAgentText(string key, TYPE type)
        {
            switch (key)
            {
                // Each limit reloads only its own text store, and only when the merge reports a
                // change.
                case "max_number_of_method":
                    if (AppConfig.MergeInstanceConfig(key, type))
                    {
                        AgentText.ReloadMethodText();
                    }
                    return true;
                case "max_number_of_text":
                    if (AppConfig.MergeInstanceConfig(key, type))
                    {
                        AgentText.ReloadPlainText();
                    }
                    return true;
                case "max_number_of_sql":
                    if (AppConfig.MergeInstanceConfig(key, type))
                    {
                        AgentText.ReloadSqlText();
                    }
                    return true;
                case "max_number_of_stack":
                    if (AppConfig.MergeInstanceConfig(key, type))
                    {
                        AgentText.ReloadStackText();
                    }
                    return true;
            }
            return false;
        }
        internal static bool PreprocessUrlRegex(string key, TYPE type)
        {
            if (key == "replace_url_regex")
            {
                if (AppConfig.MergeInstanceConfig(key, type))
                {
                    UrlReplacer.Refresh();
                }
                return true;
            }

            return false;
        }
        internal static bool PreprocessIpFilter(string key, TYPE type)
        {
            if (key == "ip_filter")
            {
                if (AppConfig.MergeInstanceConfig(key, type))
                {
                    AppConfig.Instance.IPFilterRefresh();
                }
                return true;
            }

            return false;
        }
        internal static bool PreprocessInstanceState(string key, TYPE type)
        {
            // PerInstance Config
            if (AgentConfigPerInstanceDef.hasName(key))
            {
                AppConfig.MergeInstanceConfig(key, type);
                return true;
            }
            return false;
        }

        /// <summary>
        /// CreateInstance is called every time this key arrives, whether or not its value changed.
        /// </summary>
        private static bool PreprocessEtwListener(string key, TYPE type)
        {
            // ClrEtwEventListener系
            if (key == "enable_dotnet_core_event_trace")
            {
                AppConfig.MergeInstanceConfig(key, type);
                ClrEtwEventListener.CreateInstance();  //instance遅延生成なので、インスタンスを生成

                return true;
            }

            return false;
        }
        #endregion Preprocess

        /// <summary>
        /// Times one re-JIT pass for the log. Any exception is swallowed, so a failed pass leaves a
        /// start line with no matching end line.
        /// </summary>
        internal static void ApplyRejit()
        {
            try
            {
                Logger.info("Diag", "[start] Rejit-request", false);
                DateTime start = DateTime.Now;
                ProcessRejitRequest();
                long milliseconds = (long)(DateTime.Now - start).TotalMilliseconds;
                Logger.info("Diag", string.Format("[end] Rejit-request: {0}ms", milliseconds), false);
            }
            catch
            {
            }
        }
        private static void ProcessRejitRequest()
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // Windows以外の環境では、Rejitを実行しない
                return;
            }

            long appDomainId = ProfilerInterop.GetAppDomainID();
            // The two lists are parallel: index i of functionIdList and of tokenIdList refer to
            // the same method, and both are handed to RequestRejitArray together.
            List<long> functionIdList = new List<long>();
            List<int> tokenIdList = new List<int>();
            int revertCount = 0;

            // The using block disposes the dispenser. If it is not initialized, the pass ends
            // without any request.
            using (MetaDataDispenserExClass dispenser = new MetaDataDispenserExClass())
            {
                if (!dispenser.IsInitialized)
                {
                    return;
                }

                // ログ出力の頻度が上がるので、スキップする条件を加えておく
                bool logDetail = ConfValue.LogTest("Rejit.Modified");

                // ここで走る処理中にLoadされるものはRejitListAsyncJitCompEndのイベントで捕捉するので無視する
                // 例外が発生してもプロセスは落とさず処理を継続する
                try
                {
                    // Interface id handed to OpenScope for the metadata scope opened on each
                    // assembly.
                    Guid metaImportIID = new Guid(0x7dac8207, 0xd3ae, 0x4c75, 0x9b, 0x67, 0x92, 0x80, 0x1a, 0x49, 0x7d, 0x44);

                    Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
                    foreach (Assembly asm in assemblies)
                    {
                        if (asm.ManifestModule.Name == "<In Memory Module>")
                        {
                            continue;
                        }

                        if (!CanRejitAssembly(asm))
                        {
                            continue;
                        }

                        // Evaluated once per assembly; it is used to skip value types inside that
                        // assembly.
                        bool isAptca = LoadedClass.IsAptcaAssembly(asm);

                        object mdImp;
                        // If OpenScope fails for an assembly's Location, that assembly is skipped
                        // entirely.
                        if (dispenser.OpenScope(asm.Location, 0, ref metaImportIID, out mdImp))
                        {
                            try
                            {
                                Module[] modules = asm.GetLoadedModules(false);
                                foreach (Module module in modules)
                                {
                                    Type[] typeList = module.GetTypes();
                                    foreach (Type type in typeList)
                                    {
                                        // Only types the profiler reports as loaded in this
                                        // AppDomain are examined. Types not yet loaded are handled
                                        // when they load.
                                        if (IsTypeLoaded(appDomainId, type))
                                        {
                                            if (isAptca && type.IsValueType)
                                            {
                                                // 属性が付けられているクラスで戻ってくるIDとデコードしたメソッド名が合わない
                                                //  このAppDomainで以前にロードされているたいぷのIDを取得しようとすると
                                                //   S_OKを返しますが、メソッドの実装アドレスを取得するとFALSEを
                                                //   返却されてきます。valueタイプはrejitから除外します。
                                                //   アセンブリだけでなく、型単位で属性が付けられているケースが
                                                //   ある模様です。
                                                continue;
                                            }

                                            // DeclaredOnly means each method is examined once, in
                                            // the type that declares it, and not again in derived
                                            // types.
                                            MethodInfo[] methodInfos = type.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance);
                                            foreach (MethodInfo methodInfo in methodInfos)
                                            {
                                                long methodHandle = methodInfo.MethodHandle.Value.ToInt64();
                                                // その関数が変更対象か確認する→trueは変更対象、falseは変更対象ではない
                                                long functionID;
                                                bool match;
                                                bool add;
                                                bool change;
                                                bool remove;
                                                // When TryGetFunctionInfo returns false, the method
                                                // is skipped. Among add, change and remove, add is
                                                // checked first, so each matched method enters the
                                                // lists at most once.
                                                if (ProfilerInterop.TryGetFunctionInfo(mdImp, methodHandle, out functionID, out match, out change, out add, out remove))
                                                {
                                                    // ほんまにREJITするかどうか
                                                    if (match)
                                                    {
                                                        if (add)
                                                        {
                                                            functionIdList.Add(functionID);
                                                            tokenIdList.Add(methodInfo.MetadataToken);

                                                            if (logDetail)
                                                            {
                                                                string log = string.Format("{0}.{1}", type.FullName, methodInfo.Name);
                                                                Logger.info("ANF001", "Rejit-added: " + log, false);
                                                            }
                                                        }
                                                        else if (change)
                                                        {
                                                            if (logDetail)
                                                            {
                                                                string log = string.Format("{0}.{1}", type.FullName, methodInfo.Name);
                                                                Logger.info("ANF001", "Rejit-changed: " + log, false);
                                                            }

                                                            functionIdList.Add(functionID);
                                                            tokenIdList.Add(methodInfo.MetadataToken);
                                                        }
                                                        else if (remove)
                                                        {
                                                            if (logDetail)
                                                            {
                                                                string log = string.Format("{0}.{1}", type.FullName, methodInfo.Name);
                                                                Logger.info("ANF001", "Rejit-removed: " + log, false);
                                                            }

                                                            // Removed methods go into the same lists as new
                                                            // ones. revertCount only counts them for the debug
                                                            // log.
                                                            revertCount++;
                                                            functionIdList.Add(functionID);
                                                            tokenIdList.Add(methodInfo.MetadataToken);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // Only the rest of this assembly is skipped; the loop continues.
                                Logger.info("ANF001", "Rejit-skipped: " + asm.FullName + " " + e.Message, false);
                            }
                            finally
                            {
                                // Each assembly's metadata object is released in its own finally,
                                // so one failing assembly does not keep its COM object alive.
                                if (mdImp != null)
                                {
                                    Marshal.ReleaseComObject(mdImp);
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
            }

            if (ConfValue.s_debug)
            {
                // New is derived from the total minus reverts. For example, 5 collected entries
                // with 2 removals logs New = 3, Revert = 2.
                Logger.info("ANF001", string.Format("Rejit - New = {0}, Revert = {1}", (functionIdList.Count - revertCount), revertCount), false);
            }
            // An empty list sends no request to the profiler.
            if (functionIdList.Count != 0)
            {
                ProfilerInterop.RequestRejitArray(functionIdList, tokenIdList);
            }
        }

        // どんなアセンブリがREJITできるか、できないか。それをチェック
        internal static bool CanRejitAssembly(Assembly asm)
        {
            if (asm.ManifestModule.Name == "<In Memory Module>")
            {
                return false;
            }

            AssemblyName name = asm.GetName();
            if (ContainsInExcludeKnownModule(asm.Location))
            {
                return true;
            }

            byte[] publicKey = null;
            if (name != null)
            {
                publicKey = name.GetPublicKey();
            }

            if (publicKey == null)
            {
                return true;
            }

            int sum = 0;
            for (int i = 0; i < publicKey.Length; i++)
            {
                // オーバーフローをキャッチしない
                sum = sum + publicKey[i];
            }

            if (InterceptionIndirect.NoIntercept.ContainsKey(sum) && BlocksAreEqual(publicKey, InterceptionIndirect.NoIntercept[sum]))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Matches by case-insensitive path suffix. A null or empty module list, or an empty path,
        /// never matches.
        /// </summary>
        private static bool ContainsInExcludeKnownModule(string fullPath)
        {
            if (ConfValue.s_excludeWellknownModule != null && ConfValue.s_excludeWellknownModule.Length > 0 &&
                !string.IsNullOrEmpty(fullPath))
            {
                foreach (string module in ConfValue.s_excludeWellknownModule)
                {
                    if (fullPath.EndsWith(module, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Arrays of different length are unequal. Otherwise the result is true only if every byte
        /// matches at the same position.
        /// </summary>
        public static bool BlocksAreEqual(byte[] a, byte[] b)
        {
            if (a.Length != b.Length)
            {
                return false;
            }

            for (int i = 0; i < a.Length; ++i)
            {
                if (a[i] != b[i])
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The type's runtime handle is passed as a raw long, so the answer depends entirely on the
        /// profiler's own record for that AppDomain.
        /// </summary>
        public static bool IsTypeLoaded(long appDomainID, Type type)
        {
            long typeHandle = type.TypeHandle.Value.ToInt64();
            return ProfilerInterop.IsLoadedClass(appDomainID, typeHandle);
        }

        /// <summary>
        /// For example, indexes [0,2] give " {1,3}", with a leading space so the result can be
        /// appended straight after the method text. A null or empty INTS gives an empty string.
        /// </summary>
        internal static String toParamConfigText(INTS parameterIndex)
        {
            if (parameterIndex == null || parameterIndex.Length == 0)
            {
                return String.Empty;
            }
            StringBuilder sb = new StringBuilder(" {");
            for (int i = 0; i < parameterIndex.Length; i++)
            {
                if (i > 0)
                {
                    sb.Append(",");
                }
                sb.Append(parameterIndex.get(i) + 1);    // 戻すときに-1するので、ここでは+1している
            }
            sb.Append("}");
            return sb.ToString();
        }

        /// <summary>
        /// Returns the text before the last '.' that precedes the first '('. For example,
        /// "Ns.C.M(System.String)" gives "Ns.C", because the dot inside the parameters is never
        /// searched. "A.B.C" without '(' gives "A.B", and text with no dot gives "".
        /// </summary>
        internal static String ExtractClassName(String fullMethodDescription)
        {
            if (String.IsNullOrEmpty(fullMethodDescription))
            {
                return "";
            }

            int bracketIndex = fullMethodDescription.IndexOf('(');
            if (bracketIndex == -1)
            {
                bracketIndex = fullMethodDescription.Length - 1;
            }
            int classNameIndex = fullMethodDescription.LastIndexOf('.', bracketIndex);
            if (classNameIndex != -1)
            {
                return StringExtension.substring(fullMethodDescription, 0, classNameIndex);
            }
            return "";
        }

        /// <summary>
        /// Uses the same dot as ExtractClassName and returns everything after it, so
        /// "Ns.C.M(System.String)" gives "M(System.String)". Text with no dot is returned whole.
        /// </summary>
        internal static String ExtractMethodDescription(String fullMethodDescription)
        {
            if (String.IsNullOrEmpty(fullMethodDescription))
            {
                return "";
            }

            int bracketIndex = fullMethodDescription.IndexOf('(');
            if (bracketIndex == -1)
            {
                bracketIndex = fullMethodDescription.Length - 1;
            }
            int methodNameIndex = fullMethodDescription.LastIndexOf('.', bracketIndex);
            if (methodNameIndex != -1)
            {
                return StringExtension.substring(fullMethodDescription, methodNameIndex + 1);
            }
            return fullMethodDescription;
        }
    }
}
