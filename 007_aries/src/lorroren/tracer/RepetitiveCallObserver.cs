/*
 * Decides, for the request on the current active object, whether its client IP is allowed, already
 * blocked, or calling too often, and blocks the key automatically once it reaches a count limit
 * within a time window. observe runs these checks in that order and returns an ObservationResult
 * code as a byte; a block hit or a new detection also sets the request's status and raises a
 * profile warning. Per-key counters live in a bounded invocation queue. Allowed and blocked
 * addresses live in two small queues that the reload methods rebuild from configuration.
 */
using lorroren.control;
using lorroren.@extension;
using lorroren.lang;
using lorroren.runtime.tracer;
using lorroren.util;
using System;

namespace lorroren.tracer
{
    public class RepetitiveCallObserver
    {
        static readonly int MAX_DETECTION_COUNT = 100000;
        static readonly RepetitiveCallObserver _instance = new RepetitiveCallObserver();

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
            allowedIpAddresses = new LongKeyHashedBoundQueue("allowedIPs", 107);
            blockedIpAddresses = new LongKeyHashedBoundQueue("blockedIPs", 107);

            reloadAllowedIpAddressesCache();
            reloadBlockedIpAddressesCache();
        }

        public void reloadAllowedIpAddressesCache()
        {
            // Starts from an empty queue, so earlier allowed entries are dropped and only the
            // configured addresses remain.
            allowedIpAddresses = new LongKeyHashedBoundQueue("allowedIPs", 107);
            cachingInvocationMetadataUsingConfig(allowedIpAddresses, ConfValue.s_repetitive_call_allowed_ip_address);
        }

        public void reloadBlockedIpAddressesCache()
        {
            // Builds the new blocked list aside, carrying over automatic blocks and re-reading
            // configured ones, and only then replaces the field; an address removed from
            // configuration disappears while detected blocks stay.
            LongKeyHashedBoundQueue newBlockedIpAddresses = getCopiedQueueInclusiveOnlyAutoBlockedCall();
            cachingInvocationMetadataUsingConfig(newBlockedIpAddresses, ConfValue.s_repetitive_call_blocked_ip_address);
            blockedIpAddresses = newBlockedIpAddresses;
        }

        public void clearAutomaticallyBlockedIpAddressCacheIfFeatureDisabled()
        {
            if (!ConfValue.s_enable_repetitive_call_observation)
            {
                // Replacing the queue discards both automatic and configured blocks; configured
                // ones come back on the next blocked-list reload.
                blockedIpAddresses = new LongKeyHashedBoundQueue("blockedIPs", 107);
            }
        }

        public void enumerateBlockedCall(Action<RepetitiveCallMetadata> action)
        {
            blockedIpAddresses.Foreach((blockedEntry) =>
            {
                action((RepetitiveCallMetadata)blockedEntry.value);
            });
        }

        LongKeyHashedBoundQueue getCopiedQueueInclusiveOnlyAutoBlockedCall()
        {
            LongKeyHashedBoundQueue renewBlockedIpAddress = new LongKeyHashedBoundQueue("blockedIPs", 107);
            blockedIpAddresses.Foreach((blockedEntry) =>
            {
                RepetitiveCallMetadata blockedMetadata = (RepetitiveCallMetadata)blockedEntry.value;
                if (!blockedMetadata.createdByConfig)
                {
                    // Re-keys each automatic block from its stored IP and service name with the
                    // current same-URL flag, so a flag change since the block was made takes
                    // effect.
                    renewBlockedIpAddress.put(new RepetitiveCallKey(blockedMetadata.ipAddress, blockedMetadata.blockingUrl).longValue(), blockedMetadata);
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
                // Null or empty config entries are skipped; each address is keyed by IP with an
                // empty service name and marked as created by config.
                if (!string.IsNullOrEmpty(ipAddress))
                {
                    ipAddressesInCache.put(new RepetitiveCallKey(ipAddress).longValue(), createInvocationMetadata(ipAddress, true, ""));
                }
            }
        }

        public byte observe()
        {
            ActiveObject ao = ActiveObjectMeter.CurrentActiveObject;

            if (ao == null)
            {
                return (byte)ObservationResult.SAFETY_NO_LIMITED;
            }

            byte[] ipAddress = ao.ipaddr;
            string ipAddressString = IpUtil.toString(ipAddress);

            if (ipAddressString.Equals("unknown"))
            {
                return (byte)ObservationResult.UNSAFETY_UNKNOWN_HOST;
            }

            RepetitiveCallKey repetitiveCallKey = new RepetitiveCallKey(ipAddressString, ao.ServiceName);

            // The allowed lookup always uses the IP-only key form, whatever the same-URL flag, and
            // an allowed IP skips both the blocked check and counting.
            if (repetitiveCallKey.present(allowedIpAddresses, false))
            {
                return (byte)ObservationResult.SAFETY_ALLOWED_IP_ADDRESS;
            }

            // An existing block rejects the request before counting, so blocked calls add to no
            // counter.
            if (repetitiveCallKey.present(blockedIpAddresses))
            {
                setActiveObjectRepetitiveCallStatusAndRaiseError(ao);
                return (byte)ObservationResult.UNSAFETY_REQUEST_AUTOMATICALLY_BLOCKED;
            }

            if (detectRepetitiveCall(ipAddressString, repetitiveCallKey, ao.ServiceName))
            {
                setActiveObjectRepetitiveCallStatusAndRaiseError(ao);
                return (byte)ObservationResult.UNSAFETY_REQUEST_REPETITIVE;
            }

            return (byte)ObservationResult.SAFETY_NO_LIMITED;
        }

        void setActiveObjectRepetitiveCallStatusAndRaiseError(ActiveObject o)
        {
            setActiveObjectRepetitiveCallStatus(o);
            raiseRepetitiveCallError(o);
        }

        bool detectRepetitiveCall(string ipAddress, RepetitiveCallKey key, string serviceName)
        {
            // Window index = current UTC seconds divided by the configured window length: with a
            // 10-second window, 123456 ms gives 123 s and index 12. The cast to short keeps only
            // the low 16 bits, which still tells neighbouring windows apart.
            short secondTimeIndex = (short)((((TimeUtil.currentJavaUtcTimeMillis() / 1000) / (control.ConfValue.s_repetitive_call_check_second_time))));
            RepetitiveCall invocation = getInvocation(ipAddress, secondTimeIndex, serviceName);
            // The count is raised before the window test, so a fresh counter from getInvocation
            // reads 1 here.
            invocation.invokeCount++;

            if (isSameSecondTimeRange(secondTimeIndex, invocation))
            {
                // At the limit within the current window, the key is added to the blocked list as
                // an automatic block carrying the service name, and its counter is removed from
                // the invocation cache.
                if (isInvokeCountOverThanConfig(invocation))
                {
                    long int8Key = key.longValue();
                    blockedIpAddresses.put(int8Key, createInvocationMetadata(ipAddress, false, serviceName));
                    invocationCache.remove(int8Key);
                    return true;
                }
            }
            else
            {
                // A call in a new window restarts the counter at 1 for itself, so counts do not
                // carry across windows.
                invocation.SecondTimeIndex = secondTimeIndex;
                invocation.invokeCount = 1;
            }

            return false;
        }

        void raiseRepetitiveCallError(ActiveObject o)
        {
            ActiveObjectErrorRaiser.profileWarningEvent(o, 1023,
                    "url=" + o.ServiceName + ", ip=" + IpUtil.toString(o.ipaddr), true);
        }

        void setActiveObjectRepetitiveCallStatus(ActiveObject o)
        {
            o.status = 23;
        }

        private bool isInvokeCountOverThanConfig(RepetitiveCall invocation)
        {
            // Reaching the limit counts as over, so a limit of 3 blocks on the third call in one
            // window, not the fourth.
            return invocation.invokeCount >= control.ConfValue.s_repetitive_call_limit_count;
        }

        private bool isSameSecondTimeRange(short secondTimeIndex, RepetitiveCall invocation)
        {
            return invocation.SecondTimeIndex == secondTimeIndex;
        }

        private RepetitiveCall getInvocation(string ipAddress, short secondTimeIndex, string serviceName)
        {
            long int8Key = new RepetitiveCallKey(ipAddress, serviceName).longValue();
            // A missing counter is created at the current window with count 0 and stored, so the
            // caller's increment makes it 1.
            RepetitiveCall invocation = (RepetitiveCall)invocationCache.get_Renamed(int8Key);

            if (invocation == null)
            {
                invocation = createInvocation(secondTimeIndex);
                invocationCache.put(int8Key, invocation);
            }

            return invocation;
        }

        RepetitiveCall createInvocation(short secondTimeIndex)
        {
            RepetitiveCall invocation = new RepetitiveCall(secondTimeIndex, 0);
            return invocation;
        }

        RepetitiveCallMetadata createInvocationMetadata(string ipAddress, bool byConfig, string blockingUrl)
        {
            return new RepetitiveCallMetadata(ipAddress, TimeUtil.currentJavaUtcTimeMillis(), byConfig, blockingUrl);
        }
    }
}
