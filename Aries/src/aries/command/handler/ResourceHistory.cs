/*
 * Watches the site directory for file activity and, once changes settle, walks the directory tree
 * to find folders whose total file size differs from the last run, then sends deploy and resource
 * records for them. Opening a session points the watcher at the site path and enables it, and
 * watcher events only stamp _lastTrigger. ChangeTrigger, called from outside, schedules
 * ListingDirectory when six quiet seconds have passed and no scan is running. ListingDirectory
 * builds the tree and size cache, then schedules SearchResourceChanges, which sends the records,
 * saves the cache and clears _inAction through ResourceChangeCompleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using aries.Base;
using aries.control;
using aries.extension;
using System.Threading;
using aries.net;
using aries.core;
using aries.runtime;
using aries.lang.record;
using System.Text;
using aries.util;

namespace aries.command.handler
{
    public class ResourceHistory
    {
        /// <summary>
        /// CompareExchange moves _inAction from StatusNotAction to StatusStartAction when a scan is
        /// scheduled; ResourceChangeCompleted or a disconnect moves it back.
        /// </summary>
        private const int StatusNotAction = 0;
        private const int StatusStartAction = 1;

        /// <summary>
        /// Resource type bytes placed in records: files typed Unregistered are not sent, and
        /// WithoutContents files are sent with null contents.
        /// </summary>
        private const byte ResourceTypeNone = 6;
        private const byte ResourceTypeUnregistered = 20;
        private const byte ResourceTypeWithoutContents = 13;

        /// <summary>
        /// 값이 1일 경우에만 이 리소스 탐색 이벤트가 시작된 것으로 본다.
        /// </summary>
        private static int _inAction = StatusNotAction;
        public static int InAction { get { return _inAction; } }

        /// <summary>
        /// Created with events off; it reports only after a session opens and sets Path, and is
        /// switched off again on disconnect.
        /// </summary>
        private static readonly FileSystemWatcher _watcher;
        /// <summary>
        /// Maps the hash code of an upper-case extension without its dot to its resource type.
        /// </summary>
        private static readonly Dictionary<Int32, byte> _extSet = new Dictionary<Int32, byte>();
        /// <summary>
        /// DateTime.MinValue means no change is pending; ChangeTrigger resets it to that value when
        /// it schedules a scan.
        /// </summary>
        private static DateTime _lastTrigger = DateTime.MinValue;
        private static int _runCount;

        public static int RunCount { get { return _runCount; } }

        /// <summary>
        /// Quiet period, in seconds, required after the last change before a scan starts.
        /// </summary>
        private static readonly int _timewaitToPlay = 6;

        static ResourceHistory()
        {
            _watcher = new FileSystemWatcher()
            {
                NotifyFilter = NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.CreationTime,
                IncludeSubdirectories = true,
                EnableRaisingEvents = false
            };
            _watcher.Created += new FileSystemEventHandler(_watcher_Created);
            _watcher.Changed += new FileSystemEventHandler(_watcher_Changed);
            _watcher.Deleted += new FileSystemEventHandler(_watcher_Deleted);
        }

        public static void Initialize()
        {
            // Only these session handlers set the watcher path and turn events on or off.
            NetManager.Instance.SessionOpened += new EventHandler(NetManagerInstance_SessionOpened);
            NetManager.Instance.Disconnected += new EventHandler(NetManagerInstance_Disconnected);
        }

        public static void ChangeTrigger()
        {
            if (ApplicationConfiguration.IsComplusApplication)
                return;

            if (ConfValue.s_enable_resource_modification_directory_unit_trace == false)
                return;

            if (_lastTrigger == DateTime.MinValue)
                return;

            // The seconds are truncated, so a change 5.9 seconds ago gives 5 and the scan waits; a
            // burst of writes keeps pushing _lastTrigger forward.
            if ((int)(DateTime.Now - _lastTrigger).TotalSeconds < _timewaitToPlay)
                return;

            // Only the caller that moves _inAction from 0 to 1 goes on; while a scan runs,
            // _lastTrigger is left set, so the pending change is picked up later.
            if (Interlocked.CompareExchange(ref _inAction, StatusStartAction, StatusNotAction) == StatusStartAction)
                return;
            // Cleared after claiming the flag, so events arriving during the scan stamp it again
            // and cause another run once this one finishes.
            _lastTrigger = DateTime.MinValue;

            ScheduleEventHandler.Instance.addEvent(new ScheduleProcedure(ListingDirectory));
        }

        private static void _watcher_Created(object sender, FileSystemEventArgs e)
        {
            // All three watcher handlers only stamp the time; the work itself waits for
            // ChangeTrigger.
            _lastTrigger = DateTime.Now;
        }

        private static void _watcher_Changed(object sender, FileSystemEventArgs e)
        {
            _lastTrigger = DateTime.Now;
        }

        private static void _watcher_Deleted(object sender, FileSystemEventArgs e)
        {
            _lastTrigger = DateTime.Now;
        }

        private static void NetManagerInstance_Disconnected(object sender, EventArgs e)
        {
            _watcher.EnableRaisingEvents = false;
            // Reset directly, so the next session can start a scan even if one was running when
            // the connection dropped.
            _inAction = StatusNotAction;
        }

        private static void NetManagerInstance_SessionOpened(object sender, EventArgs e)
        {
            try
            {
                if (!ConfValue.s_netremoting_trace && !ConfValue.s_complus_trace)
                    Logger.info("Diag", "IsNetRemoteEnabled == false");

                // Setting Path throws when the directory does not exist; the empty catch then
                // skips enabling events.
                _watcher.Path = ApplicationConfiguration.SitePath;
                // The stamp makes the first ChangeTrigger after the quiet period scan once per
                // session, even with no file activity.
                _lastTrigger = DateTime.Now;
                _watcher.EnableRaisingEvents = true;
            }
            catch { }
        }

        public static void ListingDirectory()
        {
            _runCount++;
            DirResourceChangesParam searchContext = new DirResourceChangesParam();

            try
            {
                searchContext.PrepareStarted = DateTime.Now;
                string dirApp = ApplicationConfiguration.SitePath;

                searchContext.Path = dirApp;
                searchContext.ThreadFunc = SearchResourceChanges;
                // A missing or unreadable cache gives an empty map, so every directory is then
                // marked Changed.
                searchContext.OldCacheInfo = LoadCacheFile();
                searchContext.NewCacheInfo = new Dictionary<string, long>();
                searchContext.ExcludeDirs = LoadExcludeDirs();
                searchContext.DepthLimit = ConfValue.s_resource_modification_check_directory_depth_limit;

                // The root starts at depth 0; the walk fills NewCacheInfo and sets each node's
                // Changed flag before any record is sent.
                searchContext.ResourceDirsAsTree = LoadDirInfo(searchContext, dirApp, out _, 0);
                searchContext.PrepareElapsed = DateTime.Now - searchContext.PrepareStarted;

                Environment.SetEnvironmentVariable("ARIES_RES_CHANGE", _runCount.ToString());
            }
            catch (Exception ex)
            {
                // The scan ends here so _inAction returns to 0; nothing is sent and the cache file
                // is not rewritten.
                Logger.info("REH001", "[001] " + ex.Message);
                ResourceChangeCompleted(searchContext);
                return;
            }
            // SearchResourceChanges, set as ThreadFunc, expects this object as its argument.
            ScheduleEventHandler.Instance.addEvent(searchContext);
        }

        private static void ResourceChangeCompleted(DirResourceChangesParam context)
        {
            // 시작 상태(1)로 설정되었다면 대기 상태(0)로 되돌린다.
            Interlocked.CompareExchange(ref _inAction, StatusNotAction, StatusStartAction);
            string msg = string.Format("Deploy = {0}, Resource = {1} (elapsed: {2}ms, {3}ms)",
                context.DeployCount, context.ResCount, context.PrepareElapsed.Milliseconds, context.ProcessElapsed.Milliseconds);

            Logger.info("REH001", msg, true);
        }

        private static Dictionary<string, bool> LoadExcludeDirs()
        {
            Dictionary<string, bool> excludeDir = new Dictionary<string, bool>();
            // Keys are compared with NormalizedDirPath output, so with SitePath C:\site the folder
            // C:\site\App_Data becomes \APP_DATA and matches.
            excludeDir[Path.DirectorySeparatorChar + "APP_DATA"] = true;

            string[] dirs = ConfValue.s_resource_modification_check_exclude_directory;
            if (dirs == null || dirs.Length == 0)
                return excludeDir;

            foreach (string each in dirs)
            {
                // Entries may use '/' and any case, but match only when written relative to the
                // site path as NormalizedDirPath produces it.
                string eachDir = each.Replace('/', Path.DirectorySeparatorChar);
                excludeDir[eachDir.ToUpper()] = true;
            }
            return excludeDir;
        }

        private static long GetDirectorySize(string path)
        {
            // Only files directly in path are summed; LoadSubDirInfo adds the subdirectory totals.
            long dirSize = 0;
            foreach (string file in Directory.GetFiles(path))
            {
                FileInfo fileInfo = new FileInfo(file);
                dirSize += fileInfo.Length;
            }
            return dirSize;
        }

        /// <summary>
        /// Returns the node and, through size, its own files plus all non-excluded subdirectories
        /// within the depth limit; an excluded directory gives null and size 0.
        /// </summary>
        private static ResourceDirectory LoadDirInfo(DirResourceChangesParam searchContext, string appPath, out long size, int currentDepth)
        {
            ResourceDirectory resourceDir = new ResourceDirectory()
            {
                Path = appPath,
                NormalizedPath = NormalizedDirPath(appPath),
            };

            DirectoryInfo info = new DirectoryInfo(appPath);
            resourceDir.LastModified = info.LastWriteTimeUtc.ToUniversalTime();

            size = 0;
            if (IsExcludedDirectory(searchContext, resourceDir.NormalizedPath))
                return null; // 제외 폴더는 null로 알린다.

            // 일단 무조건 Analyze해야하므로 Change로 선입견 갖기 없기.
            resourceDir.Changed = true;

            long totalDirSize;
            resourceDir.SubDirs = LoadSubDirInfo(searchContext, appPath, out totalDirSize, currentDepth + 1);
            resourceDir.Size = totalDirSize;
            size = totalDirSize;

            // 리소스 변경 탐색 대상 리스트에 포함 (* 내용 없는 폴더 제거는 X)
            if (searchContext.OldCacheInfo.ContainsKey(resourceDir.NormalizedPath))
            {
                // Only size is compared, so an edit keeping the byte count, or a change below the
                // depth limit, leaves Changed false; a deeper change usually alters every
                // ancestor's total too, marking the chain up to the root.
                long oldSize = searchContext.OldCacheInfo[resourceDir.NormalizedPath];
                resourceDir.Changed = (oldSize != size);
            }
            // Each visited, non-excluded directory is recorded, new ones included; only these
            // entries are saved for the next run.
            searchContext.NewCacheInfo[resourceDir.NormalizedPath] = size;
            return resourceDir;
        }

        private static bool IsExcludedDirectory(DirResourceChangesParam searchContext, string normalizedPath)
        {
            return searchContext.ExcludeDirs.ContainsKey(normalizedPath) && searchContext.ExcludeDirs[normalizedPath];
        }

        private static List<ResourceDirectory> LoadSubDirInfo(DirResourceChangesParam context, string path, out long totalDirSize, int currentDepth)
        {
            List<ResourceDirectory> subDirs = new List<ResourceDirectory>();
            // Taken before the depth check, so a directory at the limit still counts its direct
            // files but nothing below them.
            totalDirSize = GetDirectorySize(path);
            if (currentDepth > context.DepthLimit) // 깊이 제한을 넘으면 SubDirs 없이 현재 폴더의 파일 크기만 사용한다.
                return new List<ResourceDirectory>();

            long dirSize = 0;
            // With DepthLimit 1 the root calls this at depth 1 and loads its children; each child
            // calls it at depth 2, past the limit, so children hold only their own files and no
            // SubDirs.
            foreach (string eachDir in Directory.GetDirectories(path))
            {
                long eachDirSize;
                // The same depth is passed on; LoadDirInfo adds one when it descends.
                ResourceDirectory pathInfo = LoadDirInfo(context, eachDir, out eachDirSize, currentDepth);
                if (pathInfo == null)
                    continue; // 제외 폴더는 null임.

                dirSize += eachDirSize;
                subDirs.Add(pathInfo);
            }

            totalDirSize += dirSize;
            return subDirs;
        }

        public static void SearchResourceChanges(object obj)
        {
            DirResourceChangesParam context = obj as DirResourceChangesParam;
            // Any other argument returns here, before the finally block that resets _inAction.
            if (context == null)
                return;

            context.ProcessStarted = DateTime.Now;
            try
            {
                // 하위 폴더의 사이즈는 상위 폴더에서 사용한다는 것을 잊지 말자. (로딩은 그렇게 되야 하니까...)
                foreach (var treeUnit in context.ResourceDirsAsTree.Enumerate())
                {
                    // First pass, root first: each changed directory gets a new deploy key and a
                    // deploy event, so every deploy event precedes the resource records tagged
                    // with those keys.
                    if (treeUnit.Changed)
                    {
                        treeUnit.DeployEventKey = IdGen.nextLong();
                        SendDeployEvent(context, treeUnit);
                    }
                }

                foreach (var treeUnit in context.ResourceDirsAsTree.Enumerate())
                {
                    if (treeUnit.Changed)
                        SearchFilesInChangedDirectory(context, treeUnit);
                }

                // Saved only when both passes succeed; after an exception the old sizes remain, so
                // the same directories are compared against them again next run.
                SaveCacheFile(context);
            }
            catch (Exception ex)
            {
                Logger.info("REH001", "[002] " + ex.Message);
            }
            finally
            {
                context.ProcessElapsed = DateTime.Now - context.ProcessStarted;
                // Runs on every path past the type check, returning _inAction to 0 so
                // ChangeTrigger can schedule again.
                ResourceChangeCompleted(context);
            }
        }

        private static Dictionary<string, long> LoadCacheFile()
        {
            Dictionary<string, long> result = new Dictionary<string, long>();
            try
            {
                // The configured value replaces the extension of the configuration file path.
                string resDirCacheFile = Path.ChangeExtension(AppConfig.AriesConfig, ConfValue.s_resource_modification_check_directory_cache_file);

                if (!File.Exists(resDirCacheFile))
                    return result;

                using (FileStream fileInStream = new FileStream(resDirCacheFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (BinaryReader reader = new BinaryReader(fileInStream, Encoding.UTF8))
                {
                    Dictionary<string, long> loaded = new Dictionary<string, long>();
                    // Format: an Int32 count, then that many pairs of a length-prefixed UTF-8 path
                    // and an Int64 size, as SaveCacheFile writes them.
                    int count = reader.ReadInt32();
                    for (int i = 0; i < count; i++)
                    {
                        string key = reader.ReadString();
                        loaded[key] = reader.ReadInt64();
                    }
                    // Kept only when the whole file reads; a truncated file throws, is logged, and
                    // yields an empty map.
                    result = loaded;
                    return result;
                }
            }
            catch (Exception ex)
            {
                Logger.info("REH001", "[003] " + ex.Message);
            }

            return result;
        }

        private static void SaveCacheFile(DirResourceChangesParam context)
        {
            try
            {
                string filePath = Path.ChangeExtension(AppConfig.AriesConfig, ConfValue.s_resource_modification_check_directory_cache_file);

                if (string.IsNullOrEmpty(filePath))
                {
                    if (!EnvironmentIndirect.IsIgnoreConfigFile)
                        Logger.info("REH001", "[005] filePath == (null_or_empty)");
                    return;
                }

                // FileMode.Create replaces the old cache, so vanished or newly excluded
                // directories drop out.
                using (FileStream fileOutStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                using (BinaryWriter writer = new BinaryWriter(fileOutStream, Encoding.UTF8))
                {
                    writer.Write(context.NewCacheInfo.Count);
                    foreach (KeyValuePair<string, long> each in context.NewCacheInfo)
                    {
                        writer.Write(each.Key);
                        writer.Write(each.Value);
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.info("REH001", "[004] " + ex.Message);
            }
        }

        /// <summary>
        /// Sends records for the changed directory itself, each immediate subdirectory with a cache
        /// entry, and each direct file with a registered extension, all tagged with the directory's
        /// deploy key.
        /// </summary>
        private static void SearchFilesInChangedDirectory(DirResourceChangesParam context, ResourceDirectory resDir)
        {
            // 1) 폴더 단위 resDir를 날려보냄.
            long size = context.NewCacheInfo[resDir.NormalizedPath];
            DirectoryInfo info = new DirectoryInfo(resDir.Path);
            DateTime lastModified = info.LastWriteTimeUtc.ToUniversalTime();
            // The directory's own record carries its cached total size and is not counted in
            // ResCount.
            SendChangedResourceFiles(resDir.DeployEventKey, size, lastModified, resDir.Path, null, ResourceTypeNone);

            // 2) 서브 디렉토리 전송
            foreach (string eachDir in Directory.GetDirectories(resDir.Path))
            {
                byte resType = ResourceTypeNone;

                info = new DirectoryInfo(eachDir);
                lastModified = info.LastWriteTimeUtc.ToUniversalTime();
                string normalizedPath = NormalizedDirPath(eachDir);

                // Excluded subdirectories and those past the depth limit have no cache entry, and
                // skipping them also keeps the lookup below from throwing.
                if (IsExcludedDirectory(context, normalizedPath) || !context.NewCacheInfo.ContainsKey(normalizedPath))
                    continue;
                size = context.NewCacheInfo[normalizedPath];

                SendChangedResourceFiles(resDir.DeployEventKey, size, lastModified, eachDir, null, resType);
                context.ResCount++;
            }

            // 3) 파일 단위 전송
            foreach (string eachFile in Directory.GetFiles(resDir.Path))
            {
                string fileExt = Path.GetExtension(eachFile);
                byte resType = GetResourceType(fileExt);
                if (resType == ResourceTypeUnregistered)
                    continue;

                FileInfo fileInfo = new FileInfo(eachFile);
                string contents = string.Empty;
                try
                {
                    // A read failure leaves the empty string, so the record still goes out with
                    // size and timestamp.
                    contents = (resType != ResourceTypeWithoutContents) ? File.ReadAllText(eachFile) : null;
                }
                catch { }
                SendChangedResourceFiles(resDir.DeployEventKey, fileInfo.Length, fileInfo.LastWriteTimeUtc, eachFile, contents, resType);
                context.ResCount++;
            }
        }

        private static string NormalizedDirPath(string dirPath)
        {
            // Every occurrence of the site path is removed, not just the prefix, and upper-casing
            // makes cache and exclude keys case-insensitive.
            return dirPath.Replace(ApplicationConfiguration.SitePath, "").ToUpper();
        }

        private static void SendChangedResourceFiles(long deployKey, long size, DateTime lastModified, string path, string contents, byte resType)
        {
            // Each resource goes out alone in its own wrapper record.
            RawRecord wrapper = new RawRecord(AgentSendPriority.LOSABLE_LOW, RootRawDataType.DEPLOY_RESOURCE);
            DeployResourceRecord deployResource = new DeployResourceRecord(deployKey, path, contents, lastModified.ToJavaTimeMillis(), resType, size);
            RawRecord resRaw = RawRecord.CreateFromResourceEvent(deployResource);
            wrapper.WriteListRecord(resRaw);
            NetworkCommand.SendRawRecord(wrapper);
        }

        private static void SendDeployEvent(DirResourceChangesParam context, ResourceDirectory resDir)
        {
            long startTime = TimeUtil.currentJavaUtcTimeMillis();
            SendDeployEventRecord(resDir.DeployEventKey, startTime, resDir.Path, resDir.Size, resDir.LastModified);
            context.DeployCount = context.DeployCount + 1;
        }

        private static void SendDeployEventRecord(long key, long startTime, string dirPath, long dirSize, DateTime lastModified)
        {
            RawRecord wrapper = new RawRecord(AgentSendPriority.LOSABLE_LOW, RootRawDataType.DEPLOY_EVENT);
            RawRecord deployRecord = RawRecord.CreateFromSendEvent(key, startTime, dirPath, dirSize, lastModified);
            wrapper.WriteListRecord(deployRecord);
            NetworkCommand.SendRawRecord(wrapper);
        }
        private static byte GetResourceType(string ext)
        {
            if (string.IsNullOrEmpty(ext))
                return ResourceTypeUnregistered;
            string upperOption = ext.ToUpper();
            int hashKey = upperOption.Substring(1).GetHashCode(); // 첫 글자 '.'를 제거한다. 제거하지 않으면 키가 일치하지 않는다
            if (!_extSet.ContainsKey(hashKey))
                return ResourceTypeUnregistered;
            return _extSet[hashKey];
        }

        public static void ApplyNewConfiguration()
        {
            // A null list keeps the previous map; an empty list clears it, so no file is then
            // sent.
            if (ConfValue.s_resource_modification_check_file_extension != null)
            {
                lock (_extSet)
                {
                    _extSet.Clear();
                    foreach (string fileExtension in ConfValue.s_resource_modification_check_file_extension)
                    {
                        string upperFileExtension = fileExtension.ToUpper();
                        byte type = DeployResourceTypeDefNames.getName(upperFileExtension);
                        // Add throws on a repeated key, so an extension listed twice in any case
                        // stops the rebuild there, keeping the earlier entries.
                        _extSet.Add(upperFileExtension.GetHashCode(), type);
                    }
                }
            }
        }

        /// <summary>
        /// Carries one scan from ListingDirectory to SearchResourceChanges: the tree, exclude set,
        /// old and new size caches keyed by normalized path, counters for the log line, and
        /// timings.
        /// </summary>
        public class DirResourceChangesParam : IScheduleEventHandler
        {
            public ParameterizedThreadStart ThreadFunc { get; set; }
            public string Path;
            public int DepthLimit;
            public ResourceDirectory ResourceDirsAsTree;
            public Dictionary<string, bool> ExcludeDirs;
            public Dictionary<string, long> OldCacheInfo;
            public Dictionary<string, long> NewCacheInfo;
            public int ResCount;
            public int DeployCount;
            public DateTime PrepareStarted;
            public TimeSpan PrepareElapsed;
            public DateTime ProcessStarted;
            public TimeSpan ProcessElapsed;
        }

        /// <summary>
        /// SubDirs is non-null on every node LoadDirInfo builds, which TotalCount and Enumerate
        /// rely on.
        /// </summary>
        [Serializable]
        public class ResourceDirectory
        {
            public string Path;
            public string NormalizedPath;
            public DateTime LastModified;
            public long Size;
            public bool Changed;
            public long DeployEventKey;
            public List<ResourceDirectory> SubDirs;

            /// <summary>
            /// Counts this node and all descendants; a root with two leaf children gives 3.
            /// </summary>
            public int TotalCount()
            {
                int count = 1;
                foreach (var each in SubDirs)
                {
                    count += each.TotalCount();
                }
                return count;
            }

            // foreach는 SubDir 값의 유무에 상관없이 현재 하나의 리턴
            public IEnumerable<ResourceDirectory> Enumerate()
            {
                // Pre-order: each node is yielded before its subdirectories, so parents always
                // precede their children.
                yield return this;

                foreach (var eachSubDir in this.SubDirs)
                {
                    foreach (var each_2 in eachSubDir.Enumerate())
                        yield return each_2;
                }
            }

            public override string ToString()
            {
                return string.Format("{0}: {1} bytes, # of subdir: {2} at {3}",
                    NormalizedPath, Size, SubDirs.Count, LastModified);
            }
        }
    }
}
