/*
 * Builds and queues outbound protocol messages and performs the connection handshake. Face writes
 * the FaceId string and expects the same bytes back before it hands the socket to NetManager.
 * ReadPacketSize reads a four-byte big-endian length prefix. Session, monitoring, profile and text
 * messages are wrapped in request packets and passed to NetManager.queueSend. Two counters tally
 * method and external-call texts, and LogStatistics reports them per second.
 */
using System;
using aries.net;
using aries.command.handler;

namespace aries.runtime
{
    public class NetworkCommand
    {
        public const string FaceId = "Valrebex5Protocol";

        public const int RespPacketBufferSize = 4096;

        internal static bool _traceOutputPacket = false;

        public static bool Face(aries.extension.TcpClientV1 tcpSocket)
        {
            try
            {
                byte[] bufFace = System.Text.Encoding.ASCII.GetBytes(FaceId);
                int faceSize = bufFace.Length;

                tcpSocket.Write(bufFace);
                // Clearing the first byte means the buffer can only equal FaceId again if the read
                // replaces it.
                bufFace[0] = 0;

                int readSize = tcpSocket.Read(bufFace);
                if (faceSize != readSize)
                    return false;

                bool succeed = (System.Text.Encoding.ASCII.GetString(bufFace) == FaceId);
                if (succeed)
                {
                    NetManager.SocketClient = tcpSocket;
                    NetManager.Instance.SetConnectState(NetworkState.FaceChecked);
                }

                // The result comes from the manager's state, not directly from the comparison.
                return NetManager.Instance.NetworkState == NetworkState.FaceChecked;
            }
            catch
            {
                // Any exception during the handshake resets the network state to Unknown.
                NetManager.Instance.SetConnectState(NetworkState.Unknown);
            }

            return false;
        }

        public static int ReadPacketSize(aries.extension.TcpClientV1 inStream)
        {
            byte[] buf = new byte[4];
            if (inStream == null)
                return 0;

            int readlen = inStream.Read(buf, 0, 4);
            if (readlen != 4)
                return 0;
            int size = BitConverter.ToInt32(buf, 0);
            // The prefix is big-endian. For example, bytes 00 00 01 00 give 256. A short read, a
            // null stream or a negative size all return 0.
            int netToHost = System.Net.IPAddress.NetworkToHostOrder(size);
            if (netToHost < 0)
            {
                return 0;
            }

            return netToHost;
        }


        public static bool SessionRequest()
        {
            // No session request is sent while the instance id is 0.
            if (aries.control.AppConfig.InstanceId == 0)
                return false;

            InputPacketData reqInfo = InputPacketData.CreateRequest(
                (short)CommandKey.Session,
                (byte)CommandKey.SessionOpen);

            // This flag makes Sender register the request, so that Receiver can match the server's
            // reply and run the session handling.
            reqInfo.NeedResponseCheck = true;

            aries.Base.Logger.info("Diag", string.Format("[SessionRequest] domain_id = {0}, inst_id = {1}, {2}", 
            		aries.control.ConfValue.s_domain_id, aries.control.AppConfig.InstanceId, aries.control.AppConfig.NetInstanceId));

            var tmap = NetManager.session();

            reqInfo.Write(tmap);

            return NetManager.queueSend(reqInfo);
        }
        
        public static bool SendRealtimeRecord(aries.lang.@record.RealtimeObjectRecord @record)
        {
            InputPacketData reqInfo = InputPacketData.CreateRequest(
                (short)CommandKey.Monitor,
                (byte)CommandKey.MonitorData);

            int length = reqInfo.Write(@record);
            // The byte count returned by Write is added to the realtime data statistics.
            SelfRtMon.IncrementRealtimeTotalData(length);
            return NetManager.queueSend(reqInfo);
        }


        public static bool SendRecord(aries.lang.@record.IRecord @record)
        {
            InputPacketData reqInfo = InputPacketData.CreateRequest(
                (short)CommandKey.Monitor,
                (byte)CommandKey.MonitorData);

            reqInfo.Write(@record);
            return NetManager.queueSend(reqInfo);
        }

        public static void SendRawRecord(aries.lang.@record.RawRecord rawRecord)
        {
            InputPacketData reqInfo = InputPacketData.CreateRawRequest(rawRecord);
            // When no request can be built from the raw record, nothing is queued.
            if (reqInfo != null)
            {
                NetManager.queueSend(reqInfo);
            }
        }
        static int _send_method_text_count = 0;
        static int _send_externalcall_text_count = 0;
        static DateTime _statisticsTime = DateTime.Now;
        public static void SendProfile(aries.runtime.tracer.ActiveObject o)
        {
            SendProfile(o.ServiceHash,
                o.TxID,
                o.ProfileEntries,
                o.ProfilePos);
        }
        
        /// <summary>
        /// length is the number of entries of piData to send. The profile is wrapped in a list
        /// record with low, losable priority. The method returns true once the record is handed
        /// off, because SendRawRecord does not report whether queuing succeeded.
        /// </summary>
        public static bool SendProfile(int serviceHash, long txId, aries.lang.profile.PiData[] piData, int length)
        {
            if (!NetManager.IsSessionOpened)
                return false;

            if (length == 0)
                return false;

            aries.lang.@record.RawRecord rawListRecord = new aries.lang.@record.RawRecord(aries.core.AgentSendPriority.LOSABLE_LOW, aries.core.RootRawDataType.PROFILE_LIST);
            aries.lang.@record.RawRecord rawProfile = aries.lang.@record.RawRecord.CreateFromProfile(txId, serviceHash, piData, length);
            rawListRecord.WriteListRecord(rawProfile);
            SendRawRecord(rawListRecord);

            return true;
        }
        
        public static void SendErrorRequest(String uri, object objRequest, object objResponse)
        {
        }

        /// <summary>
        /// Counts are divided by the whole seconds elapsed, with a minimum of 1. For example, 600
        /// method texts over 60 seconds log as 10 per second. Both counters then restart at zero.
        /// </summary>
        public static void LogStatistics()
        {
            DateTime now = DateTime.Now;
            int seconds = (int) (now - _statisticsTime).TotalSeconds;
            _statisticsTime = now;
            
            if ( seconds <= 0 ) {
            	seconds = 1;
            }
            
            int methodPerSec = _send_method_text_count / seconds;
            _send_method_text_count = 0;
            int externalPerSec = _send_externalcall_text_count / seconds;
            _send_externalcall_text_count = 0;
            aries.Base.Logger.info("COM001", String.Format("method = {0}/sec, external = {1}/sec", methodPerSec, externalPerSec));
        }

        public static bool SendText(byte type, int hash, string s)
        {
            if (!NetManager.IsSessionOpened)
                return false;

            if (String.IsNullOrEmpty(s))
                return false;

            // Only method and external-call texts are counted, and they are counted before the
            // record is sent.
            if (type == (byte)CommandKey.MonitorMethod)
                _send_method_text_count++;
            else if (type == (byte)CommandKey.MonitorResourceExternalCall)
                _send_externalcall_text_count++;
            
            aries.lang.@record.TextRecord textRecord = new aries.lang.@record.TextRecord(type, hash, s);
            
            return SendRecord(textRecord);
        }

        public static void SendError(aries.lang.@record.ErrorRecord error)
        {
            SendRecord(error);
        }
    }
}
