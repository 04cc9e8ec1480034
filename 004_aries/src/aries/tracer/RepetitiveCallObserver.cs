/*
 * Detects clients that call the same service too often within a time window, blocks them, and can
 * reject their requests. The singleton keeps three LongKeyHashedBoundQueue caches keyed by
 * RepetitiveCallKey long values: per IP-and-service call counters, allowed IPs from configuration,
 * and blocked entries, which come from configuration or are added automatically. observe checks
 * the current ActiveObject against these caches and, when a call is blocked, marks it and raises a
 * warning event. RepetitiveCallServiceRejector asks a merged set of conditions whether to reject
 * and then writes the configured message or redirect.
 */
using aries.util;
using aries.control;
using System;
using aries.extension;
using Microsoft.AspNetCore.Http;
using aries.runtime.tracer;
using aries.Properties;
using System.Text;

namespace aries.tracer
{
  public class RepetitiveCallObserver
  {
    /// <summary>
    /// Capacity of the per IP-and-service counter cache.
    /// </summary>
    private static readonly int MAX_DETECTION_COUNT = 100000;
    private readonly LongKeyHashedBoundQueue invocationCache;
    private LongKeyHashedBoundQueue allowedIpAddresses;
    private LongKeyHashedBoundQueue blockedIpAddresses;
    private static readonly RepetitiveCallObserver _instance = new RepetitiveCallObserver();

    public static RepetitiveCallObserver Instance
    {
      get
      {
        return _instance;
      }
    }

    public RepetitiveCallObserver()
    {
      invocationCache = new LongKeyHashedBoundQueue("invocation", MAX_DETECTION_COUNT);
      allowedIpAddresses = new LongKeyHashedBoundQueue("allowedIPs", 107);
      blockedIpAddresses = new LongKeyHashedBoundQueue("blockedIPs", 107);
      reloadAllowedIpAddressesCache();
      reloadBlockedIpAddressesCache();
    }
    /// <summary>
    /// Replaces the allowed list with a fresh queue filled only from configuration, so entries
    /// removed from configuration disappear.
    /// </summary>
    public void reloadAllowedIpAddressesCache()
    {
      allowedIpAddresses = new LongKeyHashedBoundQueue("allowedIPs", 107);
      cachingInvocationMetadataUsingConfig(allowedIpAddresses, ConfValue.s_repetitive_call_allowed_ip_address);
    }
    /// <summary>
    /// Builds a new queue that keeps automatically blocked entries and re-adds the configured ones,
    /// then swaps the field; configured entries no longer in configuration are dropped, while
    /// automatic blocks survive.
    /// </summary>
    public void reloadBlockedIpAddressesCache()
    {
      LongKeyHashedBoundQueue oldBlockedIpAddresses = getCopiedQueueInclusiveOnlyAutoBlockedCall();
      cachingInvocationMetadataUsingConfig(oldBlockedIpAddresses, ConfValue.s_repetitive_call_blocked_ip_address);
      blockedIpAddresses = oldBlockedIpAddresses;
    }
    /// <summary>
    /// When observation is off, the blocked list becomes empty, dropping configured entries as well
    /// as automatic ones.
    /// </summary>
    public void clearAutomaticallyBlockedIpAddressCacheIfFeatureDisabled()
    {
      if (!ConfValue.s_enable_repetitive_call_observation)
      {
        blockedIpAddresses = new LongKeyHashedBoundQueue("blockedIPs", 107);
      }
    }
    public void enumerateBlockedCall(Action<RepetitiveCallMetadata> action)
    {
      new LongKeyHashedBoundQueue("blockedIPs", 107);
      // Passes each blocked entry's metadata to action.
      blockedIpAddresses.Foreach(delegate (LongKeyHashedBoundQueue.Entry blockedEntry)
      {
        action((RepetitiveCallMetadata)blockedEntry.value);
      });
    }
    private LongKeyHashedBoundQueue getCopiedQueueInclusiveOnlyAutoBlockedCall()
    {
      LongKeyHashedBoundQueue renewBlockedIpAddress = new LongKeyHashedBoundQueue("blockedIPs", 107);
      blockedIpAddresses.Foreach(delegate (LongKeyHashedBoundQueue.Entry blockedEntry)
      {
        RepetitiveCallMetadata oldMetadata = (RepetitiveCallMetadata)blockedEntry.value;
        if (oldMetadata.createdByConfig == false)
        {
          // Re-keyed by IP and blocking URL, the same key detectRepetitiveCall used when it added
          // the block.
          renewBlockedIpAddress.put(new RepetitiveCallKey(oldMetadata.ipAddress, oldMetadata.blockingUrl).longValue(), oldMetadata);
        }
      });
      return renewBlockedIpAddress;
    }
    private void cachingInvocationMetadataUsingConfig(LongKeyHashedBoundQueue ipAddressesInCache, string[] ipAddressesInConfig)
    {
      if (ipAddressesInConfig == null)
      {
        return;
      }
      foreach (string ipAddress in ipAddressesInConfig)
      {
        if (!string.IsNullOrEmpty(ipAddress))
        {
          // Configured entries are keyed by IP alone and carry an empty blocking URL.
          ipAddressesInCache.put(new RepetitiveCallKey(ipAddress).longValue(), createInvocationMetadata(ipAddress, true, ""));
        }
      }
    }
    /// <summary>
    /// Returns 1 when there is no current object or no repetition, 2 for an allowed entry, 3 for an
    /// unknown IP, 4 when already blocked and 5 when this call triggers a block; 4 and 5 also set
    /// status 23 and raise the warning event.
    /// </summary>
    public byte observe()
    {
      ActiveObject xo = ActiveObjectMeter.CurrentActiveObject;
      if (xo == null)
      {
        return 1;
      }

      string ipAddress = IpUtil.toString(xo.ipaddr);
      if (ipAddress.Equals("unknown"))
      {
        return 3;
      }

      RepetitiveCallKey key = new RepetitiveCallKey(ipAddress, xo.ServiceName);
      if (key.present(allowedIpAddresses, false))
      {
        return 2;
      }

      // Checked after the allowed list, so an allowed entry takes precedence over a block.
      if (key.present(blockedIpAddresses))
      {
        setActiveObjectRepetitiveCallStatusAndRaiseError(xo);
        return 4;
      }

      if (detectRepetitiveCall(ipAddress, key, xo.ServiceName))
      {
        setActiveObjectRepetitiveCallStatusAndRaiseError(xo);
        return 5;
      }

      return 1;
    }

    private void setActiveObjectRepetitiveCallStatusAndRaiseError(ActiveObject o)
    {
      setActiveObjectRepetitiveCallStatus(o);
      raiseRepetitiveCallError(o);
    }

    private bool detectRepetitiveCall(string ipAddress, RepetitiveCallKey key, string serviceName)
    {
      // Window index: epoch seconds divided by the configured window length, truncated to short;
      // only equality with the stored index is tested. Example: a 10-second window at
      // 1,000,000,000 ms gives 100000, which is stored as 34464.
      short secondTimeIndex = (short)(TimeUtil.currentJavaUtcTimeMillis() / 1000L / ConfValue.s_repetitive_call_check_second_time);
      RepetitiveCall invocation = getInvocation(ipAddress, secondTimeIndex, serviceName);
      // A new counter starts at 0, so the first call counts as 1.
      invocation.invokeCount++;

      if (isSameSecondTimeRange(secondTimeIndex, invocation))
      {
        // With a limit of 3, the third call in one window blocks; the counter is then dropped from
        // the cache.
        if (isInvokeCountOverThanConfig(invocation))
        {
          long l = key.longValue();
          blockedIpAddresses.put(l, createInvocationMetadata(ipAddress, false, serviceName));
          invocationCache.remove(l);
          return true;
        }
      }
      else
      {
        //check second time when passed is difference . do not same check
        invocation.SecondTimeIndex = secondTimeIndex;
        invocation.invokeCount = 1;
      }
      return false;
    }

    private void raiseRepetitiveCallError(ActiveObject o)
    {
      ActiveObjectErrorRaiser.profileWarningEvent(o, 1023, "url=" + o.ServiceName + ", ip=" + IpUtil.toString(o.ipaddr), true);
    }

    private void setActiveObjectRepetitiveCallStatus(ActiveObject o)
    {
      o.status = 23;
    }

    private bool isInvokeCountOverThanConfig(RepetitiveCall invocation)
    {
      return (invocation.invokeCount >= ConfValue.s_repetitive_call_limit_count);
    }

    private bool isSameSecondTimeRange(short secondTimeIndex, RepetitiveCall invocation)
    {
      return invocation.SecondTimeIndex == secondTimeIndex;
    }

    private RepetitiveCall getInvocation(string ipAddress, short secondTimeIndex, string serviceName)
    {
      RepetitiveCallKey key = new RepetitiveCallKey(ipAddress, serviceName);
      long k = key.longValue();
      RepetitiveCall call = (RepetitiveCall)invocationCache.get_Renamed(k);
      if (call == null)
      {
        call = createInvocation(secondTimeIndex);
        invocationCache.put(k, call);
      }
      return call;
    }

    private RepetitiveCall createInvocation(short secondTimeIndex)
    {
      return new RepetitiveCall(secondTimeIndex, 0);
    }
    private RepetitiveCallMetadata createInvocationMetadata(string ipAddress, bool byConfig, string blockingUrl)
    {
      return new RepetitiveCallMetadata(ipAddress, TimeUtil.currentJavaUtcTimeMillis(), byConfig, blockingUrl);
    }
  }

  /// <summary>
  /// Singleton that rejects a request when the merged conditions call for it and a reject action is
  /// configured.
  /// </summary>
  public class RepetitiveCallServiceRejector : IServiceRejector
  {
    private RepetitiveCallServiceRejector() { }

    public static RepetitiveCallServiceRejector Instance = new RepetitiveCallServiceRejector();

    public bool reject(AriesAspNetCoreProxy.AspNetCoreServiceHttpContext hx)
    {
      if (hx == null)
      {
        return false;
      }
      // True only when the conditions hold and a reject response was actually produced; an
      // unrecognised reject type returns false and the request proceeds.
      return satisfyingRejectCondition(hx) && sendMessageOrRedirect(hx.Response);
    }
    private bool sendMessageOrRedirect(HttpResponse response)
    {
      switch (ConfValue.s_repetitive_call_reject_type)
      {
        // Writes the configured message as UTF-8 and blocks on the async write; a null response
        // still counts as rejected.
        case 1://RejectType.MESSAGE:
          if (response == null)
          {
            return true;
          }
          response.ContentType = "text/html";
          byte[] data = Encoding.UTF8.GetBytes(ConfValue.s_repetitive_call_reject_message);
          response.Body.WriteAsync(data, 0, data.Length).GetAwaiter().GetResult();
          return true;
        case 2://RejectType.REDIRECT:
          // The false argument asks for a temporary rather than a permanent redirect.
          response.Redirect(ConfValue.s_repetitive_call_reject_redirect_url, false);
          return true;
        default://RejectType.NONE
          return false;
      }
    }

    /// <summary>
    /// Puts the five condition singletons into a new array on each call and leaves the decision to
    /// MergedRepetitiveCallRejectCondition.
    /// </summary>
    private static bool satisfyingRejectCondition(AriesAspNetCoreProxy.AspNetCoreServiceHttpContext serviceContext)
    {
      return MergedRepetitiveCallRejectCondition.isReject(serviceContext, new IRepetitiveCallRejectCondition[] {
          RepetitiveCallRejectByEnableOption.Instance,
          RepetitiveCallRejectByCheckOnlyZeroWmonId.Instance,
          RepetitiveCallRejectByServiceType.Instance,
          RepetitiveCallRejectByRedirectPage.Instance,
          RepetitiveCallRejectByObserver.Instance });
    }
  }
}
