/*
 * Tracks calls per client IP, optionally per service name, and blocks IPs that call too often
 * within one time window. observe checks the allowed list first, then the block list, then counts
 * the call. A count reaching the configured limit adds an auto-block entry and removes that
 * counter. Three bounded queues on the shared Instance hold this state; the reload methods rebuild
 * the allowed and blocked queues from configuration, and the blocked reload keeps entries made by
 * detection.
 */
using System;
using aries.runtime.tracer;
using aries.util;
using aries.@extension;

namespace aries.tracer
{
    public class RepetitiveCallObserver
    {
        /// <summary>
        /// SKIPPED_BY_NULL_AO and SKIPPED_BY_CLEAR share the value 1, so callers see a missing
        /// active object and an unblocked call as the same result.
        /// </summary>
        public const byte RESULT_SKIPPED_BY_NULL_AO = 1;
        public const byte RESULT_SKIPPED_BY_CLEAR = 1;
        public const byte RESULT_FOUND_ALLOWED_CALL = 2;
        public const byte RESULT_SKIPPED_BY_NULL_REMOTE_ADDR = 3;
        public const byte RESULT_FOUND_CONFIG_BLOCK = 4;
        public const byte RESULT_FOUND_AUTO_BLOCK = 5;

        private const int ST_REPETITIVE_CALL = 23;
        private const int RT_PROFILE_CORE_WARN_REPETITIVE_CALL_DETECT = 1023;

        public static RepetitiveCallObserver Instance
        {
            get
            {
                return _instance;
            }
        }

        private readonly LongKeyHashedBoundQueue invocationCache;
        private LongKeyHashedBoundQueue allowedIpAddresses;
        private LongKeyHashedBoundQueue blockedIpAddresses;

        public RepetitiveCallObserver()
        {
            invocationCache = new LongKeyHashedBoundQueue("invocation", MAX_DETECTION_COUNT);
            allowedIpAddresses = new LongKeyHashedBoundQueue("allowedIPs", 107); // magic parameter
            blockedIpAddresses = new LongKeyHashedBoundQueue("blockedIPs", 107); // magic parameter
            // The reloads must run after the queues exist, because reloadBlockedIpAddressesCache
            // copies from the current blocked queue.
            reloadAllowedIpAddressesCache();
            reloadBlockedIpAddressesCache();
        }

        public void reloadAllowedIpAddressesCache()
        {
            allowedIpAddresses = new LongKeyHashedBoundQueue("allowedIPs", 107);  // magic parameter
            cachingInvocationMetadataUsingConfig(allowedIpAddresses, aries.control.ConfValue.s_repetitive_call_allowed_ip_address);
        }

        public void reloadBlockedIpAddressesCache()
        {
            // The new queue is built separately and assigned only at the end. Until then observe
            // keeps seeing the old list, and the replacement holds the auto-blocked entries plus
            // the current config IPs.
            LongKeyHashedBoundQueue renewBlockedIpAddresses = getCopiedQueueInclusiveOnlyAutoBlockedCall();
            cachingInvocationMetadataUsingConfig(renewBlockedIpAddresses, aries.control.ConfValue.s_repetitive_call_blocked_ip_address);
            blockedIpAddresses = renewBlockedIpAddresses;
        }

        public void clearAutomaticallyBlockedIpAddressCacheIfFeatureDisabled()
        {
            if (!aries.control.ConfValue.s_enable_repetitive_call_observation)
            {
                // This drops config-blocked entries as well as automatic ones, until
                // reloadBlockedIpAddressesCache runs again.
                blockedIpAddresses = new LongKeyHashedBoundQueue("blockedIPs", 107);
            }
        }

        public void enumerateBlockedCall(Action<RepetitiveCallMetadata> action)
        {
            blockedIpAddresses.Foreach((blockedEntry) =>
            {
                // Every value put into the blocked queue is a RepetitiveCallMetadata, so this cast
                // holds.
                action((RepetitiveCallMetadata)blockedEntry.value);
            });
        }

        private LongKeyHashedBoundQueue getCopiedQueueInclusiveOnlyAutoBlockedCall()
        {
            LongKeyHashedBoundQueue renewBlockedIpAddress = new LongKeyHashedBoundQueue("blockedIPs", 107);  // magic parameter
            blockedIpAddresses.Foreach((blockedEntry) =>
            {
                RepetitiveCallMetadata data = (RepetitiveCallMetadata)blockedEntry.value;
                if (!data.createdByConfig)
                {
                    // Re-keying with the current check-only-same-URL setting keeps the entry
                    // findable if that setting has changed.
                    renewBlockedIpAddress.put(new RepetitiveCallKey(data.ipAddress, data.blockingUrl).longValue(), data);
                }
            });
            return renewBlockedIpAddress;
        }

        private void cachingInvocationMetadataUsingConfig(LongKeyHashedBoundQueue ipAddressesInCache, string[] ipAddressesInConfig)
        {
            if (ipAddressesInConfig == null) {
                return;
            }
            foreach (var ip in ipAddressesInConfig) {
				if (!string.IsNullOrEmpty(ip)) {
					// Config entries are keyed by IP with an empty service name and stamped with
					// the current time.
					ipAddressesInCache.put(new RepetitiveCallKey(ip).longValue(), createInvocationMetadata(ip, true /* byConfig */,""));
				}
            }
        }

        public byte observe(ActiveObject AO)
        {
            if (AO == null)
            {
                return RESULT_SKIPPED_BY_NULL_AO;
            }
			byte[] bytes = AO.ipaddr;
			string ipAddr = IpUtil.toString(bytes);
			// Addresses that IpUtil renders as "unknown" are skipped before any list is checked.
			if (ipAddr.Equals("unknown"))
			{
				return RESULT_SKIPPED_BY_NULL_REMOTE_ADDR;
			}
			RepetitiveCallKey key = new RepetitiveCallKey(ipAddr, AO.ServiceName);
			// Passing false compares IP-only keys, so an allowed IP passes for every service name.
			if (key.present(allowedIpAddresses, false))
			{
				return RESULT_FOUND_ALLOWED_CALL;
			}
			else if (key.present(blockedIpAddresses))
			{
				// Reached for any entry on the block list, keyed per the configured flag. It is
				// reported as CONFIG_BLOCK even when detection created the entry.
				setActiveObjectRepetitiveCallStatusAndRaiseError(AO);
				return RESULT_FOUND_CONFIG_BLOCK;
			}
			else if (detectRepetitiveCall(ipAddr, key, AO.ServiceName))
			{
				setActiveObjectRepetitiveCallStatusAndRaiseError(AO);
				return RESULT_FOUND_AUTO_BLOCK;
			}
			return RESULT_SKIPPED_BY_CLEAR;
		}

		private void setActiveObjectRepetitiveCallStatusAndRaiseError(ActiveObject o)
		{
			setActiveObjectRepetitiveCallStatus(o);
			raiseRepetitiveCallError(o);
		}

        private bool detectRepetitiveCall(string ipAddress, RepetitiveCallKey key, string serviceName)
        {
            // The window index is epoch seconds divided by the configured window length. With 10 s
            // windows, calls at 1000 s and 1009 s share index 100, while 1010 s starts index 101.
            // The short cast keeps only the low 16 bits, and only equality with the stored index
            // is tested.
            short currentSecondTimeIndex = (short)(TimeUtil.currentJavaUtcTimeMillis() / 1000L / aries.control.ConfValue.s_repetitive_call_check_second_time);
            // The counter key uses the configured flag, so with only-same-URL off, all services
            // called from one IP share one counter.
            RepetitiveCall invocation = getInvocation(ipAddress, currentSecondTimeIndex, serviceName);
            invocation.invokeCount++;
            // Example with a limit of 3: a new counter starts at 0, calls in one window bring it
            // to 1, 2 and 3, and the third call blocks.
            if (isSameSecondTimeRange(currentSecondTimeIndex, invocation))
            {
                if (isInvokeCountOverThanConfig(invocation))
                {
                    long int8Value = key.longValue();
                    blockedIpAddresses.put(int8Value, createInvocationMetadata(ipAddress, false /* automatically so byConfig is false */, serviceName));
                    // Once the counter is removed, later calls are caught by the block-list check.
                    // If the IP is ever unblocked, counting restarts from zero.
                    invocationCache.remove(int8Value);
                    return true;
                }
            }
            else
            {
                // The first call in a new window restarts the count at 1 for that window.
                invocation.SecondTimeIndex = currentSecondTimeIndex;
                invocation.invokeCount = 1;
            }
            return false;
        }

		private void raiseRepetitiveCallError(ActiveObject o)
		{
            aries.runtime.tracer.ActiveObjectErrorRaiser.profileWarningEvent(o, RT_PROFILE_CORE_WARN_REPETITIVE_CALL_DETECT, "url=" + o.ServiceName + ", ip=" + IpUtil.toString(o.ipaddr), true);
		}

        private void setActiveObjectRepetitiveCallStatus(ActiveObject o)
		{
			o.status = ST_REPETITIVE_CALL;
		}

        private bool isInvokeCountOverThanConfig(RepetitiveCall invocation)
        {
            return (invocation.invokeCount >= aries.control.ConfValue.s_repetitive_call_limit_count);
        }

        private bool isSameSecondTimeRange(short secondTimeIndex, RepetitiveCall invocation)
        {
            return invocation.SecondTimeIndex == secondTimeIndex;
        }
        
        private RepetitiveCall getInvocation(string ipAddress, short secondTimeIndex, string serviceName)
        {
            long int8value = new RepetitiveCallKey(ipAddress, serviceName).longValue();
            RepetitiveCall ret = (RepetitiveCall) invocationCache.get_Renamed(int8value);
            if (ret == null)
            {
                ret = createInvocation(secondTimeIndex);
                invocationCache.put(int8value, ret);
            }
            return ret;
        }

        private RepetitiveCall createInvocation(short secondTimeIndex)
        {
            return new RepetitiveCall(secondTimeIndex, 0);
        }

        private RepetitiveCallMetadata createInvocationMetadata(string ipAddress, bool byConfig, string blockingUrl)
        {
            return new RepetitiveCallMetadata(ipAddress, aries.@extension.TimeUtil.currentJavaUtcTimeMillis(), byConfig, blockingUrl);
        }

        /// <summary>
        /// This must stay above _instance, because static fields initialize in text order and the
        /// constructor would otherwise read 0.
        /// </summary>
        private static readonly int MAX_DETECTION_COUNT = 100000;
        private static readonly RepetitiveCallObserver _instance = new RepetitiveCallObserver();
    }
}
