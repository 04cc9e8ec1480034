/*
 * Handles the agent's configuration commands. Incoming packets are decoded into TLIST/TMAP values.
 * Each setting is applied either to the running instance only, through
 * AppConfig.MergeInstanceConfig, or to the server ConfValue, which is then saved. After a
 * successful save, QueueRejit compares the method profile set from before the change with the one
 * after it and schedules ApplyRejit. ApplyRejit walks every loaded assembly and asks the profiler
 * to re-JIT the methods whose profiling status changed. The class-wide _hasPendingOptions flag
 * records settings that take effect only after a restart.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

using System.Xml.Serialization;
using System.IO;

using lorroren.control;
using lorroren.core;
using lorroren.lang;
using lorroren.extension;
using lorroren.net;
using lorroren.Base;
using lorroren.runtime.handler;
using lorroren.runtime.tracer;
using lorroren.runtime.tracer.adapter;
using lorroren.runtime.tracer.service;
using lorroren.tracer;

namespace lorroren.command.handler
{
    public class AgentConfig
    {

        /// <summary>
        /// Only ProcessAdvancedConfig sets this, and only to true, when a restart-only setting
        /// changed and re-JIT cannot apply it. Nothing in this class clears it again.
        /// </summary>
        private static bool _hasPendingOptions = false;

        public static bool HasPendingOptions
        {
            get { return AgentConfig._hasPendingOptions; }
        }


        /// <summary>
        /// The pending and non-pending variants of each extraction setter run the same code. Both
        /// rewrite the two server config keys named here and then append OK to the response.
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
        /// The response gets the report list written by ProcessAdvancedConfig, followed by OK. If
        /// no session is open, ProcessAdvancedConfig writes nothing, so only OK is sent.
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
        public void getAgentOwnConfig(MemoryStream resultStream, InputPacketData a)
        {
            // Returns only the locally stored config, unlike getAppliedConfig, which asks for the
            // merged view.
            StreamTMAP map = new StreamTMAP();
            AppConfig.RetrieveLocalConfig(map);
            map.WriteBytes(resultStream);

        }

        public void getAppliedConfig(MemoryStream resultStream, InputPacketData a)
        {
            StreamTMAP map = new StreamTMAP();
            try
            {
                AppConfig.RetrieveMergeConfig(map);
            }
            catch (Exception e)
            {
                Logger.error("CM120", "[getAppliedConfig] " + e.ToString(), false);
            }
            map.WriteBytes(resultStream);
        }

        internal static void extractionSetting(string paramKey, string returnKey, InputPacketData packet)
        {
            MemoryStreamReader reader = packet.GetReadStream();
            extractionSetting(paramKey, returnKey, reader);
        }

        /// <summary>
        /// Reads one TLIST of method entries from the packet. Only entries with languageType 2 are
        /// kept, each turned into a line of the form "Class Method {n,...}". The lines are stored
        /// under the two given server keys, and the config is saved and re-JIT queued when either
        /// key changed.
        /// </summary>
        internal static void extractionSetting(string paramKey, string returnKey, MemoryStreamReader param)
        {
            TLIST list = (TLIST)TYPE.next(param);
            ConfValue config = AppConfig.Server;
            bool dirty = false;

            // The profile set is taken before either key is written, so QueueRejit compares the
            // state before this call with the state after it.
            ProfileSet oldprofile = config.GetMethodProfileSet();
            List<string> paramTargetText = new List<string>();
            List<string> returnTargetText = new List<string>();

            
            for (int n = 0; n < list.size();n++ )
            {

                TMAP entry = (TMAP)list.get_Renamed(n);
                byte languageType = entry.byteValue("languageType");
                string fullMethodDescription = entry.stringValue("fullMethodDescription");
                string classname = ExtractClassName(fullMethodDescription);
                string methodDescription = ExtractMethodDescription(fullMethodDescription);
                bool useReturnForExtraction = entry.boolValue("useReturnForExtraction");
                INTS parameterIndexForExtraction = (INTS)entry.get("parameterIndexForExtraction");

                // Entries with any other languageType are skipped entirely and never reach either
                // list.
                bool yes1 = languageType == 2;
                if (yes1)
                {
                    // For example, "Ns.Cls.Run(int)" with indices [0,2] yields a line made of the
                    // class part, a space, the method part and " {1,3}".
                    var text = classname + " " + methodDescription + toParamConfigText(parameterIndexForExtraction);
                    // Entries with useReturnForExtraction go into paramTargetText, and that list
                    // is written under returnKey further down. Other entries go into
                    // returnTargetText, which ends up under paramKey.
                    if (useReturnForExtraction)
                    {
                        paramTargetText.Add(text);
                    }
                    else
                    {
                        returnTargetText.Add(text);
                    }
                }
            }

            STRINGS values = new STRINGS(returnTargetText.ToArray());
            // An empty list still produces an empty STRINGS value, so sending no matching entries
            // clears the key.
            bool setConfigIsOk = config.SetValueAsTYPE(paramKey, values);
            if (setConfigIsOk)
            {
                dirty = true;
            }

            values = new STRINGS(paramTargetText.ToArray());
            setConfigIsOk = config.SetValueAsTYPE(returnKey, values);
            if (setConfigIsOk)
            {
                dirty = true;
            }

            // dirty stays false when SetValueAsTYPE reports no change for either key, and then
            // nothing is saved or re-JIT queued.
            if (dirty)
            {
                bool result = false;
                config.Save(AppConfig.getConfigFileName(ConfFileType.Server, 0), out result);
                if (result)
                {
                    // Re-JIT is attempted only when the save reports success through its out
                    // parameter.
                    QueueRejit(oldprofile, config);
                }
            }
        }

        public void setAdvancedConfig(MemoryStream resultStream, InputPacketData packet)
        {
            // ProcessAdvancedConfig is entered under AppConfig.LockClass here. SetMethodProfileSet
            // calls it without taking that lock.
            lock (AppConfig.LockClass)
            {
                MemoryStreamReader reader = packet.GetReadStream();
                TMAP map = (TMAP)TYPE.next(reader);
                ProcessAdvancedConfig(resultStream, map, false);
            }
        }

        public static Dictionary<string, List<string>> GetMethodProfileSet()
        {
            ConfValue server_conf = AppConfig.Server;
            ProfileSet methodProfileSet = server_conf.GetMethodProfileSet();
            return methodProfileSet.ToDictionary();
        }

        /// <summary>
        /// Applies a profile set passed in as a dictionary without saving it to the config file,
        /// and returns the profile set as it was before. Each list becomes a STRINGS value under
        /// its key. The report written into the local stream is discarded.
        /// </summary>
        public static Dictionary<string, List<string>> SetMethodProfileSet(Dictionary<string, List<string>> items)
        {
            MemoryStream resultStream = new MemoryStream();
            TMAP map = new TMAP();
            ConfValue server_conf = AppConfig.Server;
            ProfileSet oldProfile = server_conf.GetMethodProfileSet();
            foreach (string key in items.Keys)
            {
                map.put(key, new STRINGS(items[key].ToArray()));
            }
            ProcessAdvancedConfig(resultStream, map, true);
            // The map is kept even when ProcessAdvancedConfig returned early because no session
            // was open. A later server-driven call then merges it in and saves it.
            _notSavedProfileInfo = map;
            return oldProfile.ToDictionary();
        }

        /// <summary>
        /// Holds the last map given to SetMethodProfileSet. It is never reset to null in this
        /// class, so its entries keep being merged into every later saving call.
        /// </summary>
        static TMAP _notSavedProfileInfo = null;

        /// <summary>
        /// Copies the unsaved profile entries into the incoming map. Any incoming value for the
        /// same key is kept.
        /// </summary>
        internal static void MergeMemoryProfileSet(TMAP map)
        {
            if (_notSavedProfileInfo == null)
            {
                return;
            }
            System.Collections.IEnumerator iter = _notSavedProfileInfo.keys();
            while (iter.MoveNext())
            {
                string key = iter.Current as string;
                TYPE val = _notSavedProfileInfo.get(key);
                if (map.get(key) == null)
                    map.put(key, val);
            }

        }

        /// <summary>
        /// Applies each key of the map. The first Preprocess method that claims a key handles it,
        /// and any remaining key is written to the server ConfValue unless the ignore list names
        /// it. A list of keys that need a restart is written to resultStream. With skipSave true,
        /// the config is not written to disk, but re-JIT is still queued when it is dirty.
        /// </summary>
        internal static void ProcessAdvancedConfig(MemoryStream resultStream, TMAP map, bool skipSave)
        {
            // Without an open session nothing is applied and nothing is written to resultStream,
            // so the caller's stream stays empty.
            if (NetManager.Instance.NetworkState != NetworkState.SessionOpened)
            {
                return;
            }
            bool isEnableRejit = ProfilerInterop.IsRejitEnabled();
            //Rejit

            if (! skipSave)
            {
               // Unsaved keys from SetMethodProfileSet fill only gaps, so a value that came with
               // this map wins for the same key.
               MergeMemoryProfileSet(map);
            }
           
            System.Collections.IEnumerator iter = map.keys();
            StreamTLIST reportList = new StreamTLIST();
            ConfValue server_conf = AppConfig.Server;
            // This snapshot is taken before any key is written. QueueRejit diffs against it.
            ProfileSet methodProfileSet = server_conf.GetMethodProfileSet();
            bool dirty = false;
            StringBuilder changeLog = new StringBuilder();
            try
            {
                while (iter.MoveNext())
                {
                    string key = iter.Current as string;
                    TYPE val = map.get(key);

                    // The order of these checks matters, because a key claimed by an earlier
                    // method is never seen by the later ones or by the server config.
                    if (PreprocessPlcSettings(key, val)) continue;

                    if (PreprocessEtwListener(key, val)) continue;

                    if (PreprocessResourceModificationCheck(key, val)) continue;

                    if (PreprocessAdapter(key, val)) continue;

                    if (PreprocessAgentText(key, val)) continue;

                    if (PreprocessUrlRegex(key, val)) continue;

                    if (PreprocessIpFilter(key, val)) continue;

                    if (PreprocessIpBlockAllow(key, val)) continue;

                    if (PreprocessInstanceState(key, val)) //저장하지 않고 instance에만 적용시키능 설정 처리
                    {
                        // Only settings applied per instance are logged, as "key: value", or "key:
                        // " when the value is null.
                        changeLog.AppendLine(key + ": " + (val != null ? val.ToString() : ""));
                        continue;
                    }

                    // Read before the write below, so the restart check can compare the old value
                    // with the new one.
                    object originalValue = server_conf.GetValue(key);


                    // Keys on the ignore list are skipped for storage, but they still go through
                    // the restart check below.
                    if (!AgentConfigIgnoreDef.hasName(key) && server_conf.SetValueAsTYPE(key, val))
                    {
                        dirty = true;
                    }

                    if (AgentConfigRestartDef.hasName(key)) //재시작 해야하는 설정 체크
                    {
                        // The new value is run through a fresh ConfValue, so it is compared in the
                        // same parsed form that GetValue returns for the original.
                        ConfValue temp = new ConfValue(ConfFileType.Server);
                        temp.SetValueAsTYPE(key, map.get(key));
                        object tempValue = temp.GetValue(key);
                        if (!ConfValue.IsSameConfigValue(originalValue, tempValue))
                        {
                            // Rejit 불가능 Case (Ex: 플랫폼 업데이트) 또는 Rejit 대상 설정값인 경우 Rejit 시도 생략
                            if (!isEnableRejit
                                || AgentConfigDBProviderDef.hasName(key)
                                ) 
                            {
                                // Reported only when the value really differs and re-JIT is
                                // disabled or the key is a DB provider setting. Otherwise a change
                                // is expected to be picked up by re-JIT after the save.
                                _hasPendingOptions = true;
                                reportList.Append(key);
                            }
                        }
                    }
                }
                if (!dirty)
                {
                    // Even when no key changed here, a config already marked dirty by earlier
                    // calls is still saved.
                    dirty = server_conf.IsDirty;
                }
                if (dirty)
                {
                    if (skipSave == false)
                    {
                        // The save's out value overwrites dirty, so a failed save suppresses
                        // re-JIT. With skipSave true, dirty stays true and re-JIT is queued
                        // without saving.
                        server_conf.Save(AppConfig.getConfigFileName(ConfFileType.Server, 0), out dirty);
                    }
                    if (dirty)
                    {
                        QueueRejit(methodProfileSet, server_conf);
                    }
                }

                string changeLogText = changeLog.ToString();
                // The change log is written only when change logging is enabled and some
                // per-instance key was applied.
                if (ConfValue.s_enable_log_change_option && !String.IsNullOrEmpty(changeLogText))
                {
                    Logger.info("CM120", "[ChangeLog] " + changeLog.ToString(), false);
                }
            }
            catch (Exception ex)
            {
                Logger.error("CM120", ex.ToString(), true);
            }

            reportList.WriteBytes(resultStream);
        }

        /// <summary>
        /// Tells the profiler about the changed config first, then diffs the old profile set
        /// against the refreshed one. ApplyRejit is scheduled only when the diff returns a change
        /// set.
        /// </summary>
        private static void QueueRejit(ProfileSet oldProfile, ConfValue serverConf)
        {
            bool isEnableRejit = ProfilerInterop.IsRejitEnabled();
            // When re-JIT is unavailable, the config is saved but nothing is re-instrumented until
            // a restart.
            if (!isEnableRejit)
            {
                Logger.info("Diag", "Rejit-Not-Enabled", false);
                return;
            }
            string strConf = serverConf.ChangedConfToString().ToString();
            ProfilerInterop.RefreshProfileSet(strConf);
            ProfileSet newProfile = serverConf.GetMethodProfileSet();
            var change = oldProfile.GetChangeSet(newProfile);
            if (change != null)
            {
                ScheduleEventHandler.Instance.addEvent(new ScheduleProcedure(ApplyRejit));
            }
        }

        /// <summary>
        /// Handles request-limit and reject settings at instance level. Returns true when the key
        /// is consumed. For request_reject_type it returns the merge result instead, so a false
        /// merge lets that key fall through to the server config.
        /// </summary>
        internal static bool PreprocessPlcSettings(string key, TYPE type)
        {
            switch (key)
            {
                case "limit_number_of_active_service":
                    // -1 is passed as the fallback value for the conversion.
                    PlcUtil.LimitNumberOfActiveService = type.ToInt32(-1);
                    return true;
                case "high_priority_url_for_plc_group":
                case "low_priority_url_for_plc_group":
                    PlcUtil.SetPLCSetting(key, type.ToStringArray());
                    return true;
                    case "request_reject_message":
                case "request_reject_redirect_url":
                    AppConfig.MergeInstanceConfig(key, type);
                    return true;
                case "request_reject_type":
                    // A request_reject_type value that is not a STRINGS is consumed without being
                    // applied.
                    if (type is STRINGS)
                    {
                        // "redirect", in any letter case, maps to "1". Any other text maps to "0".
                        if (String.Equals(type.StringValue, "redirect", StringComparison.OrdinalIgnoreCase))
                        {
                            return AppConfig.MergeInstanceConfig("request_reject_type", new STRING("1"));
                        }
                        return AppConfig.MergeInstanceConfig("request_reject_type", new STRING("0"));
                    }
                    return true;
            }
            return false;
        }

        /// <summary>
        /// All listed keys are consumed. Only the file-extension key triggers ResourceHistory to
        /// reload, and only when the merge reports a change.
        /// </summary>
        internal static bool PreprocessResourceModificationCheck(string key, TYPE type)
        {
            switch (key)
            {
                case "resource_modification_check_file_extension":
                    if (AppConfig.MergeInstanceConfig(key, type))
                    {
                        ResourceHistory.ApplyNewConfiguration();
                    }
                    return true;
                case "resource_modification_check_directory": //무시(MethodAutoProfileSetLoader.Update에서 처리)
                case "enable_resource_modification_directory_by_hotdeploy"://무시(MethodAutoProfileSetLoader.cs 에서 처리)
                case "not_stored_modification_check_directory": //무시(MethodAutoProfileSetLoader)
                    return true;
                case "enable_resource_modification_directory_unit_trace":
                case "resource_modification_check_directory_depth_limit":
                case "resource_modification_check_exclude_directory":
                    AppConfig.MergeInstanceConfig(key, type);
                    return true;
                // These two keys are consumed and applied nowhere in this method.
                case "resource_modification_check_directory_cache_file":
                    return true;
                case "resource_modification_directory_check_interval":
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Any of the three adapter keys schedules a delayed ProfileAdapter.Refresh, with a delay
        /// argument of 5, but only when the merge reports a change.
        /// </summary>
        internal static bool PreprocessAdapter(string key, TYPE type)
        {
            switch (key)
            {
                case "adapter_revision":
                case "adapter_http_service":
                case "adapter_service":
                    if (AppConfig.MergeInstanceConfig(key, type))
                    {
                        ScheduleEventHandler.Instance.addDelayEvent(new ScheduleProcedure(ProfileAdapter.Refresh), 5);
                    }
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Each IP list reloads its own cache only on an actual change. The other repetitive-call
        /// keys are merged with no reload.
        /// </summary>
        internal static bool PreprocessIpBlockAllow(string key, TYPE type)
        {
            switch (key)
            {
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

        /// <summary>
        /// Each size limit reloads only its matching AgentText table, and only when the merge
        /// reports a change.
        /// </summary>
        internal static bool PreprocessAgentText(string key, TYPE type)
        {
            switch (key)
            {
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
            switch (key)
            {
                case "replace_url_regex":
                    if (AppConfig.MergeInstanceConfig(key, type))
                    {
                        UrlReplacer.Refresh();
                    }
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The IP filter is rebuilt only when the merge reports a change.
        /// </summary>
        internal static bool PreprocessIpFilter(string key, TYPE type)
        {
            switch (key)
            {
                case "ip_filter":
                    if (AppConfig.MergeInstanceConfig(key, type))
                    {
                        AppConfig.Instance.IPFilterRefresh();
                    }
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Catches every remaining key listed as per-instance. It runs after the specific handlers,
        /// so a key they already claimed never reaches here.
        /// </summary>
        internal static bool PreprocessInstanceState(string key, TYPE type)
        {
            if (AgentConfigPerInstanceDef.hasName(key))
            {
                AppConfig.MergeInstanceConfig(key, type);
                return true;
            }
            return false;
        }

        private static bool PreprocessEtwListener(string key, TYPE type)
        {
            switch (key)
            {
                case "enable_dotnet_core_event_trace":
                    AppConfig.MergeInstanceConfig(key, type);
                    // The listener is re-created on every call with this key, whether or not the
                    // value changed.
                    ClrEtwEventListener.CreateInstance();
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Runs from the scheduler. It times the re-JIT pass and swallows all exceptions, so a
        /// failure is not logged at all.
        /// </summary>
        internal static void ApplyRejit()
        {
            try
            {
                Logger.info("Diag", "[start] Rejit-request", false);
                DateTime start = System.DateTime.Now;
                ProcessRejitRequest();
                long elapsedMilliseconds = (long)(DateTime.Now - start).TotalMilliseconds;
                Logger.info("Diag", string.Format("[end] Rejit-request: {0}ms", elapsedMilliseconds), false);
            }
            catch { }
        }
        /// <summary>
        /// Gathers the methods of classes already loaded whose profiling status changed, and
        /// submits them to the profiler in one call. functionIDs and metaTokens are filled in step,
        /// so the same index refers to the same method.
        /// </summary>
        private static void ProcessRejitRequest()
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                //rejit only implemented on windows.
                return;
            }

            long appDomainID = ProfilerInterop.GetAppDomainID();
            List<long> functionIDs = new List<long>();
            List<int> metaTokens = new List<int>();
            int removalMethodCount = 0;

            List<int> invalidAssemblyHashes = new List<int>();
            using (MetaDataDispenserExClass scopeInstance = new MetaDataDispenserExClass())
            {
                // If the metadata dispenser failed to initialize, no re-JIT request is sent.
                if (!scopeInstance.IsInitialized)
                {
                    return;
                }
                bool logTest = ConfValue.LogTest("Rejit.Modified");
                try
                {
                    // Interface ID passed to OpenScope for each assembly's metadata.
                    Guid streamReaderIID = new Guid(@"7DAC8207-D3AE-4c75-9B67-92801A497D44");
                    foreach (var item in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        if (item.ManifestModule.Name == "<In Memory Module>")
                        {
                            continue;
                        }
                        // In-memory modules and assemblies whose public key is on the no-intercept
                        // list are skipped.
                        bool isRejitAssembly = CanRejitAssembly(item);
                        if (!isRejitAssembly)
                        {
                            continue;
                        }
                        // For assemblies that LoadedClass.IsAptcaAssembly flags, value types are
                        // skipped below.
                        bool isValueTypeCouldBeHasOverrideError = LoadedClass.IsAptcaAssembly(item);
                        object scope;
                        string assemblyLocation = item.Location;

                        // An assembly whose metadata scope cannot be opened is skipped without a
                        // log.
                        if (scopeInstance.OpenScope(assemblyLocation, 0, ref streamReaderIID, out scope))
                        {
                            try
                            {
                                foreach (var module in item.GetLoadedModules(false))
                                {
                                    foreach (var type in GetLoadableTypes(module))
                                    {
                                        // Types the profiler has not seen loaded are skipped,
                                        // because their methods have no function ID to re-JIT.
                                        var classLoaded = IsTypeLoaded(appDomainID, type);
                                        if (!classLoaded)
                                        {
                                            continue;
                                        }

                                        if (isValueTypeCouldBeHasOverrideError && type.IsValueType)
                                        {
                                            continue;
                                        }

                                        foreach (var method in type.GetMethods(BindingFlags.NonPublic 
                                            | BindingFlags.Public 
                                            | BindingFlags.Static 
                                            | BindingFlags.Instance 
                                            | BindingFlags.DeclaredOnly ))
                                        {
                                            long handle = method.MethodHandle.Value.ToInt64();

                                            // The profiler compares each method handle against the
                                            // current profile set. The method is queued only when
                                            // the token is found and the method was added, had its
                                            // token changed, or is no longer in the set.
                                            bool ok = ProfilerInterop.TryGetFunctionInfo(scope, handle, out var functionId, out var tokenFound, out var metaTokenChanged, out var includedAtProfileSet, out var notInProfileSet);

                                            if (ok)
                                            {
                                                if (tokenFound)
                                                {
                                                    if (includedAtProfileSet)
                                                    {
                                                        functionIDs.Add(functionId);
                                                        metaTokens.Add(method.MetadataToken);
                                                        if (logTest)
                                                        {
                                                            string methodSig = string.Format("{0}.{1}", type.FullName, method.Name);
                                                            Logger.info("ANF001", "Rejit-added: " + methodSig, false);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (metaTokenChanged)
                                                        {
                                                            if (logTest)
                                                            {
                                                                string methodSig = string.Format("{0}.{1}", type.FullName, method.Name);
                                                                Logger.info("ANF001", "Rejit-changed: " + methodSig, false);
                                                            }
                                                            functionIDs.Add(functionId);
                                                            metaTokens.Add(method.MetadataToken);
                                                        }
                                                        else
                                                        {
                                                            if (notInProfileSet)
                                                            {
                                                                if (logTest)
                                                                {
                                                                    string methodSig = string.Format("{0}.{1}", type.FullName, method.Name);
                                                                    Logger.info("ANF001", "Rejit-removed: " + methodSig, false);
                                                                }
                                                                // Removals are also queued, so they get re-JIT as
                                                                // well, and the count feeds the Revert figure in the
                                                                // debug log.
                                                                removalMethodCount++;
                                                                functionIDs.Add(functionId);
                                                                metaTokens.Add(method.MetadataToken);
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                            finally
                            {
                                // The COM scope is released per assembly, even when walking its
                                // types throws.
                                if (scope != null)
                                {
                                    Marshal.ReleaseComObject(scope);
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
                // New is the queued total minus removals. For example, 5 queued with 2 removals
                // logs "New = 3, Revert = 2".
                Logger.info("ANF001", string.Format("Rejit - New = {0}, Revert = {1}", functionIDs.Count - removalMethodCount, removalMethodCount), false);
            }
            // An exception caught above ends the walk early, but methods gathered up to that point
            // are still submitted.
            if (functionIDs.Count > 0)
            {
                ProfilerInterop.RequestRejitArray(functionIDs, metaTokens);
            }
        }

        /// <summary>
        /// Returns false for in-memory modules and for assemblies whose public key is on the
        /// no-intercept list. It returns true for assemblies without a public key and for paths
        /// matching the exclude list, which skip the key check.
        /// </summary>
        internal static bool CanRejitAssembly(System.Reflection.Assembly asm)
        {
            if (asm.ManifestModule.Name == "<In Memory Module>")
            {
                return false;
            }
            System.Reflection.AssemblyName assemblyName = asm.GetName();
            if (ContainsInExcludeKnownModule(asm.Location))
            {
                return true;
            }
            byte[] keyToken = null;
            if (assemblyName != null)
            {
                keyToken = assemblyName.GetPublicKey();
            }
            if (keyToken == null)
            {
                return true;
            }
            // The key is hashed by summing its bytes, for example {1,2,3} gives 6. Because
            // different keys can share a sum, the full bytes are compared before returning false.
            int hash = 0;
            for (int n = 0; n < keyToken.Length; n++)
            {
                hash += keyToken[n];
            }
            if (InterceptionIndirect.NoIntercept.ContainsKey(hash) && BlocksAreEqual(keyToken, InterceptionIndirect.NoIntercept[hash]))
            {
                return false;
            }
            return true;
        }

        private static bool ContainsInExcludeKnownModule(string fullPath)
        {
            // A null or empty exclude list, or an empty path, never matches.
            if (ConfValue.s_excludeWellknownModule == null
                || ConfValue.s_excludeWellknownModule.Length == 0 || string.IsNullOrEmpty(fullPath))
            {
                return false;
            }
            foreach (string item in ConfValue.s_excludeWellknownModule)
            {
                // The match is a case-insensitive suffix test on the full path.
                if (fullPath.EndsWith(item, System.StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Both arrays must be non-null. The lengths are compared first, then the bytes one by one.
        /// </summary>
        public static bool BlocksAreEqual(byte[] a, byte[] b)
        {
            if (a.Length != b.Length)
            {
                return false;
            }
            for (int n = 0; n < a.Length; n++)
            {
                if (a[n] != b[n])
                {
                    return false;
                }
            }
            return true;
        }

        public static bool IsTypeLoaded(long appDomainID, Type type)
        {
            // The runtime type handle is passed as the class ID for the profiler lookup.
            long typeHandle = type.TypeHandle.Value.ToInt64();
            return ProfilerInterop.IsLoadedClass(appDomainID, typeHandle);
        }

        private static Type[] GetLoadableTypes(Module module)
        {
            try
            {
                return module.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // When some types fail to load, the types that did load are still returned, so one
                // bad type does not hide a whole module.
                return Array.FindAll(e.Types, t => t != null);
            }
        }

        /// <summary>
        /// Turns zero-based parameter indices into a 1-based list. For example, [0,2] gives "
        /// {1,3}", and null or empty gives "".
        /// </summary>
        internal static string toParamConfigText(INTS parameterIndex)
        {
            if (parameterIndex == null || parameterIndex.Length == 0)
            {
                return string.Empty;
            }
            StringBuilder sb = new StringBuilder(" {");
            for (int n = 0; n < parameterIndex.Length; n++)
            {
                if (n > 0)
                {
                    sb.Append(",");
                }
                // The 1-based shift matters, because this text is stored in the config and read
                // back from there.
                sb.Append(parameterIndex.get(n) + 1);
            }
            sb.Append("}");
            return sb.ToString();
        }

        /// <summary>
        /// The class name is the text before the last '.' that comes before the first '('. If there
        /// is no '(', the search starts from the last character. The result is "" when no dot is
        /// found.
        /// </summary>
        internal static string ExtractClassName(string fullMethodDescription)
        {
            if (string.IsNullOrEmpty(fullMethodDescription))
            {
                return "";
            }
            int signatureBeginIndex = fullMethodDescription.IndexOf('(');
            if (signatureBeginIndex == -1)
            {
                // Without a '(', LastIndexOf searches from the final character, so "Ns.Cls.Run"
                // splits at index 6.
                signatureBeginIndex = fullMethodDescription.Length - 1;
            }
            // For "Ns.Cls.Run(int)", '(' is at 10 and the last '.' before it is at 6, which
            // separates "Ns.Cls" from "Run(int)".
            int seperationIndex = fullMethodDescription.LastIndexOf('.', signatureBeginIndex);
            if (seperationIndex != -1)
            {
                return fullMethodDescription.substring(0, seperationIndex);
            }
            return "";
        }

        /// <summary>
        /// This is the counterpart of ExtractClassName. It splits at the same dot, so the two
        /// results always join back into the input with one '.' removed.
        /// </summary>
        internal static string ExtractMethodDescription(string fullMethodDescription)
        {
            if (string.IsNullOrEmpty(fullMethodDescription))
            {
                return "";
            }
            int signatureBeginIndex = fullMethodDescription.IndexOf('(');
            if (signatureBeginIndex == -1)
            {
                signatureBeginIndex = fullMethodDescription.Length - 1;
            }
            int seperationIndex = fullMethodDescription.LastIndexOf('.', signatureBeginIndex);
            if (seperationIndex != -1)
            {
                return fullMethodDescription.substring(seperationIndex + 1);
            }

            // With no dot, the whole input is treated as the method part, and ExtractClassName
            // returns "" for the same input.
            return fullMethodDescription;
        }
    }


}
