/*
 * Handles configuration commands from the management side. It reports local and merged agent
 * configuration, writes method-extraction hints and advanced options into the server
 * configuration, and turns the resulting profile changes into rejit requests for the running
 * profiler. Incoming option maps go through ProcessAdvancedConfig, where a chain of Preprocess
 * methods claims keys that belong to instance configuration or live subsystems, and only the
 * remaining keys are stored in server.conf. After a save, QueueRejit compares the old and new
 * method profile sets and, when they differ, schedules ApplyRejit, which walks loaded assemblies
 * and sends the affected methods to the profiler. Static fields hold the pending-restart flag and
 * the last unsaved profile request, shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Text;
using aries.control;
using aries.extension;
using aries.net;
using aries.lang;
using aries.Base;
using aries.util;
using aries.runtime.tracer;
using aries.runtime.tracer.adapter;
using aries.runtime.tracer.service;

namespace aries.command.handler
{
    /**
	 * AgentConfig 時用のハンドラクラス集
	 */
    public class AgentConfig
    {
        /// <summary>
        /// Set to true when a changed key needs a restart that rejit cannot cover; nothing in this
        /// class sets it back to false, so once raised it stays raised.
        /// </summary>
        private static bool _hasPendingOptions;
        /// <summary>
        /// Holds the last request built by SetMethodProfileSet, which is applied without saving;
        /// later saving requests borrow its keys through MergeMemoryProfileSet. It stays null until
        /// SetMethodProfileSet first runs.
        /// </summary>
        private static TMAP _notSavedProfileInfo;

        public static bool HasPendingOptions
        {
            get { return _hasPendingOptions; }
        }

        /// <summary>
        /// Writes C# GUID-extraction hints to service_guid_param and service_guid_return, then
        /// appends OK; any read or cast failure in extractionSetting propagates, so OK is written
        /// only on success.
        /// </summary>
        internal void setApplyPendingTargetGuidExtractionSetting(MemoryStream resultStream, InputPacketData packet)
        {
            extractionSetting("service_guid_param", "service_guid_return", packet);
            resultStream.WriteOK();
        }

        /// <summary>
        /// Same flow as the GUID variant but for the user-ID keys service_user_param and
        /// service_user_return.
        /// </summary>
        internal void setApplyPendingTargetUserIdExtractionSetting(MemoryStream resultStream, InputPacketData packet)
        {
            extractionSetting("service_user_param", "service_user_return", packet);
            resultStream.WriteOK();
        }

        /// <summary>
        /// Runs the advanced-option update and then appends OK, so the response carries the list of
        /// keys that need a restart followed by OK. When no management session is open,
        /// ProcessAdvancedConfig writes nothing and only OK is sent.
        /// </summary>
        internal void setPendingAdvancedAgentOptions(MemoryStream resultStream, InputPacketData packet)
        {
            this.setAdvancedConfig(resultStream, packet);
            resultStream.WriteOK();
        }


        // v4.4
        public void setTargetGuidExtractionSetting(MemoryStream resultStream, InputPacketData packet)
        {
            // Identical to the internal pending variant above; both write the same two keys.
            extractionSetting("service_guid_param", "service_guid_return", packet);
            resultStream.WriteOK();
        }

        public void setTargetUserIdExtractionSetting(MemoryStream resultStream, InputPacketData packet)
        {
            extractionSetting("service_user_param", "service_user_return", packet);
            resultStream.WriteOK();
        }


        /**
		 * Agent所持のConfig情報を取得する。
		 * 
		 * @param resultStream
		 *            最終的に返却すべきデータ、取得した情報を格納する
		 */
        // エージェントのプロパティを取得
        public void getAgentOwnConfig(MemoryStream resultStream, InputPacketData a)
        {
            StreamTMAP m = new StreamTMAP();

            // Only the agent's local configuration is collected here, unlike getAppliedConfig,
            // which returns the merged view.
            AppConfig.RetrieveLocalConfig(m);
            m.WriteBytes(resultStream);
        }

        /// <summary>
        /// Collector より送付のあった Command を受け検査し起動しているエージェントのコンフィグ情報を返す。
        /// </summary>
        /// <param name="resultStream"></param>
        /// <param name="a"></param>
        public void getAppliedConfig(MemoryStream resultStream, InputPacketData a)
        {
            StreamTMAP m = new StreamTMAP();
            try
            {
                AppConfig.RetrieveMergeConfig(m);
            }
            catch (Exception e)
            {
                // A failure while merging is only logged; the map, possibly partly filled, is
                // still written so the caller always gets a reply.
                Logger.error("CM120", "[getAppliedConfig] " + e.ToString(), false);
            }
            m.WriteBytes(resultStream);
        }

        internal static void extractionSetting(string paramKey, string returnKey, InputPacketData packet)
        {
            MemoryStreamReader reader = packet.GetReadStream();
            extractionSetting(paramKey, returnKey, reader);
        }

        internal static void extractionSetting(string paramKey, string returnKey, MemoryStreamReader param)
        {
            // The body must start with a list of maps, one per method; the casts throw if it does
            // not, and nothing is caught in this method.
            TLIST ls = (TLIST)TYPE.next(param);
            ConfValue cinfo = AppConfig.Server;
            bool changed = false;

            // Captured before either key changes, so QueueRejit can compare the profile set before
            // and after the save.
            ProfileSet oldProfile = cinfo.GetMethodProfileSet();
            List<String> rettypesb = new List<String>();
            List<String> paramssb = new List<String>();
            for (int i = 0; i < ls.size(); i++)
            {
                TMAP map = (TMAP)ls.get_Renamed(i);

                // Each map names the target method, whether its return value (true) or its
                // parameters (false) carry the value to extract, and the parameter indexes to use.
                byte languageType = (byte)map.byteValue("languageType");
                String desc = (String)map.stringValue("fullMethodDescription");
                String cname = ExtractClassName(desc);
                String mdesc = ExtractMethodDescription(desc);
                bool useRetCallback = map.boolValue("useReturnForExtraction");
                INTS paramCallbackTarget = (INTS)map.get("parameterIndexForExtraction");

                // Only C# entries (language type 2) become hints; entries for other languages are
                // skipped silently.
                if (languageType == 2) // LanguageType.C_SHARP
                {
                    // The hint is the class name, a space, the method part, then the one-based
                    // index list; for class Ns.Cls with indexes [0, 2] it is "Ns.Cls " followed by
                    // the method part and " {1,3}".
                    String methodHint = cname + " " + mdesc + toParamConfigText(paramCallbackTarget);
                    if (useRetCallback)
                    {
                        rettypesb.Add(methodHint);
                    }
                    else
                    {
                        paramssb.Add(methodHint);
                    }
                }
            }
            // Both keys are always written, so an entry missing from this request is dropped and
            // an empty list replaces any earlier value. SetValueAsTYPE reports whether the stored
            // value changed.
            STRINGS currentSetting = new STRINGS(paramssb.ToArray());
            if (cinfo.SetValueAsTYPE(paramKey, currentSetting))
            {
                changed = true;
            }
            currentSetting = new STRINGS(rettypesb.ToArray());
            if (cinfo.SetValueAsTYPE(returnKey, currentSetting))
            {
                changed = true;
            }
            // The file is saved only if one of the keys changed, and rejit is queued only if the
            // save reports that the file was written.
            if (changed)
            {
                bool fileSaved;
                cinfo.Save(AppConfig.getConfigFileName(ConfFileType.Server, 0), out fileSaved);
                if (fileSaved)
                {
                    QueueRejit(oldProfile, cinfo);
                }
            }
        }

        // v4.4 Now it directly saves server.conf 
        public void setAdvancedConfig(MemoryStream resultStream, InputPacketData packet)
        {
            // Holds AppConfig.LockClass for the whole update, so concurrent commands cannot
            // interleave their reads and writes of the server configuration.
            lock (AppConfig.LockClass)
            {
                MemoryStreamReader reader = packet.GetReadStream();
                TMAP request = (TMAP)TYPE.next(reader);
                // skipSave is false here: unsaved profile values are merged in, and server.conf is
                // written if anything changed.
                ProcessAdvancedConfig(resultStream, request, false);
            }
        }

        // v4.4 Profilesettingをprofile_ProfileSetに伝える。
        public static Dictionary<string, List<String>> GetMethodProfileSet()
        {
            ConfValue cinfo = AppConfig.Server;
            ProfileSet profiles = cinfo.GetMethodProfileSet();
            return profiles.ToDictionary();
        }

        // v4.4 Managementから呼ばれる。セットする。

        /// <summary>
        /// メソッドプロファイルの設定を反映する。
        /// </summary>
        public static Dictionary<string, List<string>> SetMethodProfileSet(Dictionary<string, List<string>> items)
        {
            // The restart list that ProcessAdvancedConfig writes goes into this local stream and
            // is discarded.
            MemoryStream resultStream = new MemoryStream();
            TMAP request = new TMAP();
            ConfValue cinfo = AppConfig.Server;
            // Read before the request is applied; this is the set returned to the caller.
            ProfileSet profiles = cinfo.GetMethodProfileSet();

            // Each list of strings becomes a STRINGS value under the same key.
            foreach (string key in items.Keys)
            {
                request.put(key, new STRINGS(items[key].ToArray()));
            }
            // skipSave is true here: the changes reach the in-memory server configuration and may
            // trigger rejit, but server.conf is not written.
            ProcessAdvancedConfig(resultStream, request, true);
            // Kept so that later saving requests can carry these values into the file. Each call
            // replaces the previous request, and the request is stored even when
            // ProcessAdvancedConfig returned early for lack of a session.
            _notSavedProfileInfo = request;
            return profiles.ToDictionary();
        }

        internal static void MergeMemoryProfileSet(TMAP map)
        {
            // Nothing has been applied through SetMethodProfileSet yet, so there is nothing to
            // merge.
            if (_notSavedProfileInfo == null)
            {
                return;
            }

            System.Collections.IEnumerator iterator = _notSavedProfileInfo.keys();
            while (iterator.MoveNext())
            {
                string key = iterator.Current as string;
                TYPE val = _notSavedProfileInfo.get(key);
                // Unsaved profile values fill only keys missing from the incoming request, so the
                // client's values win over the memory settings.
                if (map.get(key) == null)
                {
                    map.put(key, val);
                }
            }
        }

        /// <summary>
        /// 高度な設定オプションの差分を読み込み、対応する処理を実行する。
        /// </summary>
        /// <param name="resultStream"></param>
        /// <param name="map"></param>
        /// <param name="skipSave"></param>
        internal static void ProcessAdvancedConfig(MemoryStream resultStream, TMAP map, bool skipSave)
        {
            // On this early return nothing is written to resultStream, so callers receive no
            // restart list.
            if (NetManager.Instance.NetworkState != NetworkState.SessionOpened)
            {
                /**
				 * ## Commandは（基本的に）Managementサーバとのセッションが確立した状態で処理する必要がある。
				 */
                // セッションを持たない場合には無視して早期リターンする。
                return;
            }

            // Read once; it decides whether a change to a restart key can be left to rejit instead
            // of a restart.
            bool rejitEnabled = ProfilerInterop.IsRejitEnabled();

            // Only the saving path merges the unsaved profile request, so the file receives both
            // the new keys and earlier in-memory profile values.
            if (!skipSave)
            {
                MergeMemoryProfileSet(map);
            }
            System.Collections.IEnumerator keys = map.keys();
            // Collects the keys whose change takes effect only after a restart; it is written to
            // resultStream even if the loop throws.
            StreamTLIST needrestart = new StreamTLIST();
            ConfValue config = AppConfig.Server;
            // Snapshot of the profile set before any key is applied, for QueueRejit.
            ProfileSet oldProfile = config.GetMethodProfileSet();
            bool changed = false;
            try
            {
                string key;
                StringBuilder configChangeLog = new StringBuilder();

                while (keys.MoveNext())
                {
                    key = keys.Current as string;
                    TYPE type = map.get(key);

                    // The Preprocess checks run in this order and the first one that returns true
                    // claims the key. A claimed key is not stored in server.conf and not checked
                    // for restart, and only per-instance keys are written to the change log.
                    if (PreprocessPlcSettings(key, type))
                    {
                        continue;
                    }
                    if (PreprocessEtwListener(key, type))
                    {
                        continue;
                    }
                    if (PreprocessResourceModificationCheck(key, type))
                    {
                        continue;
                    }
                    if (PreprocessAdapter(key, type))
                    {
                        continue;
                    }

                    if (PreprocessAgentText(key, type))
                    {
                        continue;
                    }
                    if (PreprocessUrlRegex(key, type))
                    {
                        continue;
                    }

                    if (PreprocessIpFilter(key, type))
                    {
                        continue;
                    }

                    if (PreprocessIpBlockAllow(key, type))
                    {
                        continue;
                    }

                    // インスタンス単位の設定は server.conf に保存せずインスタンス設定へマージする
                    if (PreprocessInstanceState(key, type))
                    {
                        // Only per-instance keys enter the change log; a key with a null value is
                        // logged as the key name followed by ": ".
                        configChangeLog.AppendLine(key + ": " + (type != null ? type.ToString() : ""));
                        continue;
                    }

                    // The old value must be read before SetValueAsTYPE below; otherwise the
                    // restart check would compare the new value with itself.
                    Object oldval = config.GetValue(key);
                    // Keys listed in AgentConfigIgnoreDef are not stored, yet they still go
                    // through the restart check below.
                    if (!AgentConfigIgnoreDef.hasName(key))
                    {
                        if (config.SetValueAsTYPE(key, type))
                        {
                            changed = true;
                        }
                    }
                    // 再起動が必要な設定の変更を検出
                    if (AgentConfigRestartDef.hasName(key))
                    {
                        // A fresh server ConfValue converts the incoming TYPE the same way the
                        // stored value was converted, so IsSameConfigValue compares like with
                        // like.
                        ConfValue newVal = new ConfValue(ConfFileType.Server);
                        newVal.SetValueAsTYPE(key, map.get(key));
                        Object newval = newVal.GetValue(key);
                        if (!ConfValue.IsSameConfigValue(oldval, newval))
                        {
                            // With rejit enabled, a restart is reported only for database provider
                            // keys; without rejit, every changed restart key is reported and
                            // raises HasPendingOptions.
                            if (!rejitEnabled || AgentConfigDBProviderDef.hasName(key))
                            {
                                _hasPendingOptions = true;
                                needrestart.Append(key);
                            }
                        }
                    }
                }
                // Even when no key changed its value, a configuration already marked dirty still
                // triggers the save.
                if (!changed)
                {
                    changed = config.IsDirty;
                }
                if (changed)
                {
                    // Starts as true so that, when skipSave is set, rejit is queued as if the save
                    // had succeeded.
                    bool fileSaved = true;
                    if (!skipSave)
                    {
                        config.Save(AppConfig.getConfigFileName(ConfFileType.Server, 0), out fileSaved);
                    }
                    if (fileSaved)
                    {
                        QueueRejit(oldProfile, config);
                    }
                }
                string configChangeLogText = configChangeLog.ToString();
                // The change log is written only when s_enable_log_change_option is on and at
                // least one per-instance key was logged.
                if (ConfValue.s_enable_log_change_option && !string.IsNullOrEmpty(configChangeLogText))
                {
                    Logger.info("CM120", "[ChangeLog] " + configChangeLog.ToString(), false);
                }
            }
            catch (Exception e)
            {
                // Any exception stops the key loop. Keys handled before it keep their effect, and
                // the restart list gathered so far is still written below.
                Logger.error("CM120", e.ToString(), true);
            }
            needrestart.WriteBytes(resultStream);
        }

        /// <summary>
        /// When rejit is off, only a diagnostic line is logged and the profiler is not told about
        /// the change.
        /// </summary>
        private static void QueueRejit(ProfileSet oldProfile, ConfValue serverConf)
        {
            bool enabled = ProfilerInterop.IsRejitEnabled();
            if (!enabled)
            {
                Logger.info("Diag", "Rejit-Not-Enabled", false);
                return;
            }
            // The profiler is given the changed configuration text first; the new profile set is
            // read afterwards and compared with the snapshot taken before the update.
            string newRejitTarget = serverConf.ChangedConfToString().ToString();
            ProfilerInterop.RefreshProfileSet(newRejitTarget);
            ProfileSet newProfile = serverConf.GetMethodProfileSet();
            ProfileSet changeSet = oldProfile.GetChangeSet(newProfile);
            // A null change set means the profile set is unchanged and no rejit pass is scheduled;
            // otherwise ApplyRejit is handed to the schedule handler rather than called here.
            if (changeSet != null)
            {
                Base.ScheduleEventHandler.Instance.addEvent(new Base.ScheduleProcedure(ApplyRejit));
            }
        }

        /// <summary>
        /// Returns true when the key belongs to request limiting and has been handled, so the
        /// caller does not store it in server.conf.
        /// </summary>
        internal static bool PreprocessPlcSettings(string key, TYPE type)
        {
            switch (key)
            {
                case "limit_number_of_active_service":
                    // The value is applied directly to PlcUtil and is not merged into any
                    // configuration.
                    PlcUtil.LimitNumberOfActiveService = type.ToInt32(-1);
                    return true;
                case "high_priority_url_for_plc_group":
                case "low_priority_url_for_plc_group":
                    // Both URL lists are handed to PlcUtil as string arrays.
                    PlcUtil.SetPLCSetting(key, type.ToStringArray());
                    return true;
                case "request_reject_message":
                case "request_reject_redirect_url":
                    AppConfig.MergeInstanceConfig(key, type);
                    return true;
                case "request_reject_type":
                    // A value that is not STRINGS is claimed and discarded, leaving the stored
                    // reject type unchanged.
                    if (!(type is STRINGS))
                    {
                        return true;
                    }
                    // "redirect" in any letter case maps to "1", and every other string maps to
                    // "0". Unlike the other cases, the merge result is returned, so if
                    // MergeInstanceConfig returns false the key falls through to the later checks
                    // and may be stored in server.conf.
                    if (string.Equals(type.StringValue, "redirect", StringComparison.OrdinalIgnoreCase))
                    {
                        // 個別型へのリダイレクト。
                        return AppConfig.MergeInstanceConfig("request_reject_type", new STRING("1"));
                    }
                    else
                    {
                        // 未知の値ならノーマルリジェクトとして処理
                        return AppConfig.MergeInstanceConfig("request_reject_type", new STRING("0"));
                    }
            }
            return false;
        }

        /// <summary>
        /// Only a changed file-extension list triggers ResourceHistory.ApplyNewConfiguration; the
        /// next three keys are merged into instance configuration without a reload.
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

                case "enable_resource_modification_directory_unit_trace":
                case "resource_modification_check_directory_depth_limit":
                case "resource_modification_check_exclude_directory":
                    AppConfig.MergeInstanceConfig(key, type);
                    return true;

                // These keys are claimed but neither merged nor stored, so a request cannot change
                // them.
                case "resource_modification_directory_check_interval":
                case "resource_modification_check_directory":
                case "enable_resource_modification_directory_by_hotdeploy":
                case "not_stored_modification_check_directory":
                    return true;

                case "resource_modification_check_directory_cache_file":
                    // ディレクトリ情報の永続化ファイルはマージしない。
                    return true;
            }
            return false;
        }
        internal static bool PreprocessAdapter(string key, TYPE type)
        {
            // Any of the three adapter keys is merged into instance configuration. A refresh of
            // ProfileAdapter is scheduled only when the merge reports a change, with a delay of 5
            // passed to addDelayEvent.
            if (key == "adapter_revision" || key == "adapter_http_service" || key == "adapter_service")
            {
                if (AppConfig.MergeInstanceConfig(key, type))
                {
                    // 5秒くらい見ておく。
                    Base.ScheduleEventHandler.Instance.addDelayEvent(new Base.ScheduleProcedure(ProfileAdapter.Refresh), 5);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// The two address lists reload their RepetitiveCallObserver caches only when the merge
        /// reports a change; the other repetitive-call keys are merged without a reload.
        /// </summary>
        internal static bool PreprocessIpBlockAllow(string key, TYPE type)
        {
            switch (key)
            {
                case "repetitive_call_allowed_ip_address":
                    if (AppConfig.MergeInstanceConfig(key, type))
                    {
                        aries.tracer.RepetitiveCallObserver.Instance.reloadAllowedIpAddressesCache();
                    }
                    return true;

                case "repetitive_call_blocked_ip_address":
                    if (AppConfig.MergeInstanceConfig(key, type))
                    {
                        aries.tracer.RepetitiveCallObserver.Instance.reloadBlockedIpAddressesCache();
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
        /// Each text-count key reloads only its own AgentText table, and only when the merged value
        /// changed.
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

        /// <summary>
        /// replace_url_regex is merged, and UrlReplacer is refreshed only on a change.
        /// </summary>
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


        /// <summary>
        /// ip_filter is merged, and the IP filter is rebuilt only on a change.
        /// </summary>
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

        /// <summary>
        /// Catch-all for keys listed in AgentConfigPerInstanceDef; it runs after the specific
        /// checks so that those keep their reload side effects.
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
            return false;
        }

        /// <summary>
        /// Runs one rejit pass and logs its duration in milliseconds; every exception is swallowed,
        /// so a failure cannot escape to the schedule handler that runs it.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        internal static void ApplyRejit()
        {

            try
            {
                Logger.info("Diag", "[start] Rejit-request", false);
                System.DateTime start = System.DateTime.Now;
                ProcessRejitRequest();
                long processTime = (long)(System.DateTime.Now - start).TotalMilliseconds;
                Logger.info("Diag", string.Format("[end] Rejit-request: {0}ms", processTime), false);
            }
            catch { }
        }

        /// <summary>
        /// For every loaded type of every eligible assembly, collects the profiled methods that the
        /// profiler marks as added, changed or to be reverted, and sends them in one
        /// RequestRejitArray call.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        private static void ProcessRejitRequest()
        {
            long appDomainID = ProfilerInterop.GetAppDomainID();

            // functionIDs and tokens are parallel lists: index i of each describes the same
            // method, so they are always appended together.
            List<long> functionIDs = new List<long>();
            List<int> tokens = new List<int>();

            int rejitRemoveTargetCount = 0;
            using (MetaDataDispenserExClass df = new MetaDataDispenserExClass())
            {
                // If the metadata dispenser cannot start, the pass ends without any rejit request.
                if (!df.IsInitialized)
                {
                    return;
                }
                // When the Rejit.Modified log test is on, each added, changed or removed method is
                // logged by its full name.
                bool dumpChange = ConfValue.LogTest("Rejit.Modified");

                try
                {
                    // Passed by reference to OpenScope as the interface identifier for the opened
                    // metadata scope.
                    Guid CLSID_CLR_v2_MetaDataImport = new Guid("7DAC8207-D3AE-4c75-9B67-92801A497D44");
                    Assembly[] loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();
                    foreach (Assembly asm in loadedAssemblies)
                    {
                        // Dynamic assemblies have no file on disk to open a metadata scope from,
                        // so they are skipped.
                        if (asm.IsDynamic)
                        {
                            continue;
                        }
                        if (CanRejitAssembly(asm))
                        {
                            // For APTCA assemblies, value types are skipped below.
                            bool aptcaAssembly = LoadedClass.IsAptcaAssembly(asm);
                            object emitter;
                            if (df.OpenScope(asm.Location, 0, ref CLSID_CLR_v2_MetaDataImport, out emitter))
                            {
                                try
                                {
                                    // GetLoadedModules(false) leaves out resource modules, and
                                    // only modules already loaded are scanned.
                                    foreach (Module module in asm.GetLoadedModules(false))
                                    {
                                        foreach (Type type in module.GetTypes())
                                        {
                                            // Types the profiler has not seen loaded in this
                                            // AppDomain are skipped.
                                            bool loadedType = IsTypeLoaded(appDomainID, type);
                                            if (loadedType)
                                            {
                                                if (!aptcaAssembly || !type.IsValueType)
                                                {
                                                    // DeclaredOnly keeps inherited methods out, so each
                                                    // method is checked only on the type that declares
                                                    // it; GetMethods does not return constructors.
                                                    foreach (MethodInfo method in type.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
                                                    {
                                                        // The runtime method handle lets TryGetFunctionInfo
                                                        // find the profiler's function record; the ID sent
                                                        // for rejit is the odefFuncId it returns.
                                                        long fptr = method.MethodHandle.Value.ToInt64();
                                                        bool success;
                                                        long odefFuncId;
                                                        bool profiled;
                                                        bool modified;
                                                        bool addedRejitTarget;
                                                        bool revertRejitTarget;
                                                        success = ProfilerInterop.TryGetFunctionInfo(emitter,
                                                            fptr, out odefFuncId, out profiled, out modified,
                                                            out addedRejitTarget, out revertRejitTarget);
                                                        // Flags are checked in the order added, modified,
                                                        // revert, so a method gets at most one entry per
                                                        // pass.
                                                        if (success)
                                                        {
                                                            // プロファイル対象のメソッドについて、追加・変更・削除をRejit対象とする。
                                                            if (profiled)
                                                            {
                                                                if (addedRejitTarget)       // 今回新たに追加
                                                                {
                                                                    // mark as rejit target.
                                                                    functionIDs.Add(odefFuncId);
                                                                    tokens.Add(method.MetadataToken);
                                                                    if (dumpChange)
                                                                    {
                                                                        string m = string.Format("{0}.{1}", type.FullName, method.Name);
                                                                        Logger.info("ANF001", "Rejit-added: " + m, false);
                                                                    }
                                                                }
                                                                else if (modified)          // 設定が変更された
                                                                {
                                                                    if (dumpChange)
                                                                    {
                                                                        string m = string.Format("{0}.{1}", type.FullName, method.Name);
                                                                        Logger.info("ANF001", "Rejit-changed: " + m, false);
                                                                    }
                                                                    // 設定が変更になったプロファイル対象メソッドはリジット
                                                                    functionIDs.Add(odefFuncId);
                                                                    tokens.Add(method.MetadataToken);
                                                                }
                                                                // Rejit対象から外れたものについて Revert 指示を送る。
                                                                else if (revertRejitTarget)
                                                                {
                                                                    // Remove the rejit attribution.
                                                                    if (dumpChange)
                                                                    {
                                                                        string m = string.Format("{0}.{1}", type.FullName, method.Name);
                                                                        Logger.info("ANF001", "Rejit-removed: " + m, false);
                                                                    }
                                                                    // Counted separately so the debug log can split the
                                                                    // total; reverted methods still travel in the same
                                                                    // two lists.
                                                                    rejitRemoveTargetCount++;
                                                                    functionIDs.Add(odefFuncId);
                                                                    tokens.Add(method.MetadataToken);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        } //foreach

                                    }// foreach loaded module
                                }
                                catch
                                {
                                    // skip this assembly and continue with the others.
                                }
                                finally
                                {
                                    // The COM metadata object is released whether or not scanning
                                    // this assembly failed.
                                    if (emitter != null)
                                    {
                                        Marshal.ReleaseComObject(emitter);
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {
                    // ignore.
                }
            }

            if (ConfValue.s_debug)
            {
                // New is the total minus reverts: 5 collected IDs with 2 reverts logs New = 3,
                // Revert = 2.
                Logger.info("ANF001", string.Format("Rejit - New = {0}, Revert = {1}", functionIDs.Count - rejitRemoveTargetCount, rejitRemoveTargetCount), false);
            }

            // An empty pass sends nothing to the profiler.
            if (functionIDs.Count != 0)
            {
                ProfilerInterop.RequestRejitArray(functionIDs, tokens);
            }
        }

        /// <summary>
        /// Dynamic assemblies are never rejitted. Assemblies whose path matches
        /// s_excludeWellknownModule are always allowed, as are those without a public key.
        /// Strong-named assemblies are allowed unless their key is listed in
        /// InterceptionIndirect.NoIntercept.
        /// </summary>
        internal static bool CanRejitAssembly(Assembly asm)
        {
            if (asm.IsDynamic)
            {
                return false;
            }

            AssemblyName asmName = asm.GetName();
            // This path test comes before the public-key test, so a listed module returns true
            // whatever its key.
            if (ContainsInExcludeKnownModule(asm.Location))
            {
                return true;
            }

            byte[] testBlob = null;
            if (asmName != null)
            {
                testBlob = asmName.GetPublicKey();
            }

            if (testBlob == null)
            {
                return true;
            }

            // 公開鍵のバイト合計をキーとして、除外対象の公開鍵とバイナリ比較する。
            int key = 0;
            // The byte sum, for example 6 for key bytes 1, 2 and 3, only selects a candidate;
            // BlocksAreEqual then compares every byte, so a different key with the same sum is not
            // excluded.
            for (int i = 0; i < testBlob.Length; i++)
            {
                key += testBlob[i];
            }

            if (InterceptionIndirect.NoIntercept.ContainsKey(key) && BlocksAreEqual(testBlob, InterceptionIndirect.NoIntercept[key]))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true when fullPath ends with any listed entry, ignoring case, so a path ending
        /// in \lib\abc.dll matches the entry ABC.DLL. A null or empty list or path never matches.
        /// </summary>
        private static bool ContainsInExcludeKnownModule(string fullPath)
        {
            if (ConfValue.s_excludeWellknownModule==null)
            {
                return false;
            }

            if (ConfValue.s_excludeWellknownModule.Length == 0 || string.IsNullOrEmpty(fullPath))
            {
                return false;
            }

            foreach (string w in ConfValue.s_excludeWellknownModule)
            {
                if (fullPath.EndsWith(w, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Compares two non-null arrays byte by byte; a length difference returns false at once.
        /// </summary>
        public static bool BlocksAreEqual(byte[] a, byte[] b)
        {
            if (a.Length != b.Length)
            {
                return false;
            }

            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 起動中のプロファイラーに「クラスが読まれた」と知らされているか判定します。
        /// </summary>
        /// <param name="appDomainID">AppDomainのID。</param>
        /// <param name="type">判定するクラス。</param>
        /// <returns>そのアプリケーションドメイン内で該当クラスがロード済みならtrue。</returns>
        [System.Security.SecuritySafeCritical]
        public static bool IsTypeLoaded(long appDomainID, Type type)
        {
            // The numeric value of the type handle is the class ID the profiler is asked about.
            long mth = type.TypeHandle.Value.ToInt64();
            return ProfilerInterop.IsLoadedClass(appDomainID, mth);
        }

        /// <summary>
        /// Turns zero-based parameter indexes into the one-based text appended to a method hint, so
        /// [0, 2] becomes " {1,3}" with a leading space. A null or empty list gives an empty
        /// string, and the hint then has no index part.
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
                sb.Append((parameterIndex.get(i) + 1));
            }
            sb.Append("}");
            return sb.ToString();
        }

        internal static String ExtractClassName(String fullMethodDescription)
        {
            if (string.IsNullOrEmpty(fullMethodDescription))
            {
                return "";
            }
            // The last dot before the first '(' separates class from method, so dots inside the
            // parameter list are ignored. For "Ns.Cls.Run(a.B)" the '(' is at 10 and the split dot
            // is at 6, so the class part is "Ns.Cls".
            int pidx = fullMethodDescription.IndexOf('(');
            // Without a '(' the search starts at the last character, so the last dot in the whole
            // string is used.
            if (pidx == -1)
            {
                pidx = fullMethodDescription.Length - 1;
            }
            int sep = fullMethodDescription.LastIndexOf('.', pidx);
            if (sep != -1)
            {
                return fullMethodDescription.substring(0, sep);
            }
            // A description without a dot has no class part and yields an empty string.
            return "";
        }

        /// <summary>
        /// Uses the same split point as ExtractClassName. Null or empty input gives an empty
        /// string, and input without a dot is returned unchanged.
        /// </summary>
        internal static string ExtractMethodDescription(String fullMethodDescription)
        {
            if (String.IsNullOrEmpty(fullMethodDescription))
            {
                return "";
            }
            int pidx = fullMethodDescription.IndexOf('(');
            if (pidx == -1)
            {
                pidx = fullMethodDescription.Length - 1;
            }
            int sep = fullMethodDescription.LastIndexOf('.', pidx);
            if (sep != -1)
            {
                return fullMethodDescription.substring(sep + 1, -1);
            }
            return fullMethodDescription;
        }
    }
}
