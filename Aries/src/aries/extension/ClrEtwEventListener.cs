/*
 * Listens in-process to the CLR runtime event source and keeps the latest GC heap sizes for
 * polling. CreateInstance builds one static listener when the config flag is on and the runtime is
 * 2.2 or later. The constructor hooks EventSourceCreated, which enables the runtime source at
 * Informational level for the GC keyword. When that source then runs its Enable command,
 * FilterEventId reads the source's event table by reflection and disables every event that carries
 * the keyword but is not in the id list. OnEventWritten copies the four heap sizes from each
 * GCHeapStats_V1 payload into _currentGcStats, and GetGCStats reports that snapshot in megabytes.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Diagnostics.Tracing;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

using aries.control;

namespace aries.@extension;

/// <summary>
/// .NET Core 어플리케이션의 EventSource를 구독(Subscribe)해서 이벤트를 가로채는 EventListener 구현 함.
/// EventListener(EventSource)을 구독 시 이벤트키워드 및 이벤트ID를 지정함.
/// </summary>
public class ClrEtwEventListener : EventListener
{
    /// <summary>
    /// Kept when the runtime source appears, so the command handler can inspect the same source
    /// later.
    /// </summary>
    private EventSource _eventSource;
    /// <summary>
    /// Keyword bitmask an event must fully contain to be kept or read, in both FilterEventId and
    /// OnEventWritten.
    /// </summary>
    private long _filterKeyword;
    /// <summary>
    /// Event ids to keep under the keyword; when null, no event is disabled.
    /// </summary>
    private int[] _filterEventId;
    /// <summary>
    /// A value type, so it reads as all zeros until the first heap stats event arrives; each event
    /// replaces the whole snapshot.
    /// </summary>
    private GCStats _currentGcStats;
    /// <summary>
    /// Payload positions of the four sizes, cached only once all four have been found.
    /// </summary>
    private GCHeapStatsEventNamesIndex _indexCache;

    // GC & Heap 관련 통계치 정보 출력
    private static ClrEtwEventListener _instance;

    /// <summary>
    /// Fills slots 0 to 3 with gen0, gen1, gen2 and large object heap sizes in megabytes; for
    /// example, 52428800 bytes becomes 50. Nothing is written when no listener exists. A short or
    /// null array throws, the exception is swallowed, and any slots already written keep their
    /// values.
    /// </summary>
    public static void GetGCStats(float[] _gcDetails)
    {
        try
        {
            if (_instance == null) { return; }

            var ret = _instance?._currentGcStats;
            if (ret == null) { return; }

            _gcDetails[0] = ret.Value.GenerationSize0 / 1024f / 1024f;
            _gcDetails[1] = ret.Value.GenerationSize1 / 1024f / 1024f;
            _gcDetails[2] = ret.Value.GenerationSize2 / 1024f / 1024f;
            _gcDetails[3] = ret.Value.LargeObjectHeapSize / 1024f / 1024f;
        }
        catch { }
    }

    /// <summary>
    /// ClrEtwEventListener의 instance 를 생성함. 
    /// singleton 객체로 환경 설정정보에 따라 초기화 여부를 지정함.
    /// EventLisntener(EventSource) 구독을 통해 CLR 이벤트를 취득함,
    /// 등록된 이벤트에 대한 처리 루틴은 출력 루틴/통계 수식 계산으로 .NET Core 실행 상태 정보를 체크하는 기능에 활용함.
    /// 
    /// GC 통계 정보를 위한 Event 구독 설정값 참조 링크:
    /// https://github.com/dotnet/core/blob/master/samples/dotnet-counters-ci.csv
    /// 
    /// 예)
    ///      (allocrate) "name": "Microsoft-Windows-DotNETRuntime",
    ///          "keywords": "GCAllocationTickKeyword"
    ///      (gen0size) "name": "Microsoft-Windows-DotNETRuntime",
    ///          "keywords": "GCEventKeyword",
    ///          "events": "GCHeapStats_V1"
    /// </summary>
    public static void CreateInstance()
    {
        // Turning the flag off disposes an existing listener, so calling this again after a config
        // change switches tracing on or off.
        if (!ConfValue.s_enable_dotnet_core_event_trace)
        {
            if (_instance != null)
            {
                _instance.Dispose();
                _instance = null;
            }

            return;
        }

        // While tracing is enabled, repeated calls keep the first listener.
        if (_instance != null) { return; }

        if (Environment.Version.Major < 2) { return; }
        if (Environment.Version.Major == 2 && Environment.Version.Minor < 2) { return; }

        _instance = new ClrEtwEventListener(DotnetRuntimeKeyword.GCKEYWORD, new PrimitiveEnum[] { GCEvent.GCHeapStats_V1 });
    }

    #region Constructor/Destructor
    private ClrEtwEventListener(DotnetRuntimeKeyword filterKeyword, PrimitiveEnum[] filterEventId = null)
    {
        _filterKeyword = (int)filterKeyword;
        if (filterEventId != null)
        {
            _filterEventId = filterEventId?.Select(elem => (int)elem).ToArray();
        }

        // Filtering depends on this chain: source created, then events enabled, then the Enable
        // command triggers FilterEventId.
        EventSourceCreated += ClrEtwEventListener_EventSourceCreated;
    }

    private void ClrEtwEventListener_EventSourceCreated(object sender, EventSourceCreatedEventArgs e)
    {
        try
        {
            if (e.EventSource.Name == "Microsoft-Windows-DotNETRuntime")
            {
                _eventSource = e.EventSource;
                // Subscribed before EnableEvents so that the Enable command it triggers reaches
                // the handler and the id filter runs.
                e.EventSource.EventCommandExecuted += ClrEtwEventListener_EventCommandExecuted;
                // Levels: Always(0), Critical(1), Error(2), Warning(3), Informational(4), Verbose(5).
                EnableEvents(e.EventSource, EventLevel.Informational, (EventKeywords)_filterKeyword);
            }
        }
        catch { }
    }

    private void ClrEtwEventListener_EventCommandExecuted(object sender, EventCommandEventArgs e)
    {
        try
        {
            // Only Enable commands trigger filtering; other commands leave the current event set
            // unchanged.
            if (e.Command == EventCommand.Enable)
            {
                if (_eventSource != null)
                {
                    FilterEventId(_eventSource, e);
                }
            }
        }
        catch { }
    }

    private void FilterEventId(EventSource eventSource, EventCommandEventArgs e)
    {
        Type type = eventSource.GetType();

        // Depends on a non-public EventSource field; if it is absent or not enumerable, the method
        // returns and every event under the keyword stays enabled.
        FieldInfo field = type.GetField("m_eventData", BindingFlags.NonPublic | BindingFlags.Instance);
        if (field == null) { return; }

        object obj = field.GetValue(eventSource);
        if (!(obj is IEnumerable)) { return; }

        IEnumerable objArray = (IEnumerable)obj;
        foreach (var objItem in objArray)
        {
            var descriptor = GetDescriptor(objItem);
            if (descriptor != null)
            {
                (var keywords, var eventId) = GetKeywordAndEventId(descriptor);
                // An event matches only if it has every filter bit: with filter 0x1, keywords 0x11
                // match and 0x10 do not. Events without the keyword are left as they are.
                if (((int)keywords & _filterKeyword) == _filterKeyword)
                {
                    if (_filterEventId != null && !_filterEventId.Contains((int)eventId))
                    {
                        e.DisableEvent((int)eventId);
                    }
                }
            }
        }
    }


    /// <summary>
    /// When either property is missing, (0, 0) is returned, which fails the keyword test for any
    /// nonzero filter, so the event is skipped.
    /// </summary>
    private (long, int) GetKeywordAndEventId(object descriptor)
    {
        var keywords = GetPropertyReflect(descriptor, "Keywords");
        var eventId = GetPropertyReflect(descriptor, "EventId");
        if (keywords == null || eventId == null)
        {
            return ((long)0, 0);
        }

        return ((long)keywords, (int)eventId);
    }

    private object GetDescriptor(object objItem)
    {
        return GetFieldReflect(objItem, "Descriptor");
    }

    /// <summary>
    /// Reads public instance members only and returns null when the member does not exist.
    /// </summary>
    private object GetPropertyReflect(object obj, string propertyName)
    {
        Type type = obj.GetType();
        System.Reflection.PropertyInfo pi = type.GetProperty(propertyName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
        if (pi != null)
        {
            return pi.GetValue(obj);
        }

        return null;
    }

    private object GetFieldReflect(object obj, string fieldName)
    {
        Type type = obj.GetType();
        var fi = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.Public);
        if (fi != null)
        {
            return fi.GetValue(obj);
        }

        return null;
    }
    #endregion

    #region EventListener method override
    ///<summary>
    /// The EventSource.Write()(or EventSource.WriteEvent())
    /// 호출되면 구현 클래스의 이벤트 처리 루틴을 호출함. 
    /// 이벤트 adin/disabled 모드는 EventLisntener(EventSource) 구독시 설정해야 함
    ///</summary>
    protected override void OnEventWritten(EventWrittenEventArgs eventData)
    {
        try
        {
            // Events without every filter bit are ignored before any payload is read.
            if (((int)(long)eventData.Keywords & _filterKeyword) == _filterKeyword)
            {
                var gcStats = default(GCStats);

                if (eventData.EventId == (int)GCEvent.GCHeapStats_V1)
                {
                    var indexCache = GetIndexCache(eventData);
                    if (indexCache != null)
                    {
                        // Each payload value is unboxed as ulong; any other boxed type throws, and
                        // the catch drops that event without touching the snapshot.
                        gcStats.GenerationSize0 = (ulong)eventData.Payload[indexCache.GenerationSize0];
                        gcStats.GenerationSize1 = (ulong)eventData.Payload[indexCache.GenerationSize1];
                        gcStats.GenerationSize2 = (ulong)eventData.Payload[indexCache.GenerationSize2];
                        gcStats.LargeObjectHeapSize = (ulong)eventData.Payload[indexCache.GenerationSize3];

                        _currentGcStats = gcStats;
                    }
                }
            }
        }
        catch { }
    }

    /// <summary>
    /// Indices are looked up by payload name on the first event. If any one is missing, null is
    /// returned and the lookup is retried on the next event.
    /// </summary>
    private GCHeapStatsEventNamesIndex GetIndexCache(EventWrittenEventArgs eventData)
    {
        if (_indexCache == null)
        {
            GCHeapStatsEventNamesIndex index = new GCHeapStatsEventNamesIndex();
            index.GenerationSize0 = eventData.PayloadNames.IndexOf(GCHeapStatsEventNames.GenerationSize0);
            index.GenerationSize1 = eventData.PayloadNames.IndexOf(GCHeapStatsEventNames.GenerationSize1);
            index.GenerationSize2 = eventData.PayloadNames.IndexOf(GCHeapStatsEventNames.GenerationSize2);
            index.GenerationSize3 = eventData.PayloadNames.IndexOf(GCHeapStatsEventNames.GenerationSize3);

            if (index.HasAllIndex())
            {
                _indexCache = index;
            }
        }

        return _indexCache;
    }
    #endregion
}
