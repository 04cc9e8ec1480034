/*
 * Builds, splits and reassembles protocol packets for a TCP connection. Outgoing packets get their
 * body through the Write overloads or GetWriteStream and may be ciphered by EcnryptData.
 * GetPacketContents then cuts them into length-prefixed frames of at most MAX_PACKET_SIZE bytes
 * after the keep-alive byte and array key. ReadPacketData parses one such frame and uses a
 * caller-owned dictionary keyed by array key to join continuation frames back into one packet. The
 * first GetReadStream call locks the body, and after that every write path throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using aries.control;
using aries.core;
using aries.extension;
using aries.lang;
using aries.lang.record;
using aries.support;
using aries.support.pool;

namespace aries.net
{
    public class InputPacketData
    {
        /// <summary>
        /// Limit on the bytes of one frame after its keep-alive byte and array key; a frame filled
        /// exactly to this size tells the reader that more frames follow.
        /// </summary>
        private const int MAX_PACKET_SIZE = 8192;
        private bool traceLog;
        private bool logHexBytes;
        private bool needResponseCheck;

        #region sequence

        /// <summary>
        /// Shared by every instance. Interlocked.Increment gives concurrent callers distinct
        /// values, starting at 1, and wraps to int.MinValue after int.MaxValue.
        /// </summary>
        static int packetSequence;
        static int packetArrayKey;
        private static int GetNewPacketSequence()
        {
            return System.Threading.Interlocked.Increment(ref packetSequence);
        }
        private static int GetNewPacketArraySequence()
        {
            return System.Threading.Interlocked.Increment(ref packetArrayKey);
        }
        #endregion

        private bool _encrypted = false;
        public bool Encrypted { get { return _encrypted; } }

        /// <summary>
        /// Taken from the first byte of each incoming frame; outgoing frames always write 0 in its
        /// place.
        /// </summary>
        private byte keepAlive = 0;
        /// <summary>
        /// Every frame of one packet carries the same array key, and ReadPacketData uses it as the
        /// dictionary key for partial packets.
        /// </summary>
        private int arrayKey;
        private PacketType type = PacketType.Request;

        /// <summary>
        /// A response copies this value from its request so the two can be matched.
        /// </summary>
        private int requestKey;

        /// <summary>
        /// False for a missing or empty body. ReadPacketData treats a stored partial packet without
        /// a body as broken and drops it.
        /// </summary>
        public bool HasData
        {
            get
            {
                if (_data == null)
                {
                    return false;
                }
                return _data.Length != 0;
            }
        }
        public int ArrayKey
        {
            get { return arrayKey; }
        }
        public PacketType Type
        {
            get { return type; }
        }
        public int RequestKey
        {
            get { return requestKey; }
        }

        public int Timeout
        {
            get { return timeout; }
        }

        public short Cmdkey
        {
            get { return cmdkey; }
        }
        public byte Subkey
        {
            get { return subkey; }
        }
        public const int DefaultTimeOut = 4000;

        public bool TraceLog
        {
            get { return traceLog; }
            set { traceLog = value; }
        }
        public bool LogHexBytes
        {
            get { return logHexBytes; }
            set { logHexBytes = value; }
        }
        public bool NeedResponseCheck
        {
            get { return needResponseCheck; }
            set { needResponseCheck = value; }
        }
        private short cmdkey;
        private byte subkey;
        /// <summary>
        /// Sent instead of the timeout, command and subkey for packets that are not requests.
        /// CreateResponse sets 1 when a body follows and 2 when it does not.
        /// </summary>
        private byte commandResult;

        public object Tag = null;

        public InputPacketData()
        {

        }

        private int timeout = DefaultTimeOut;

        /// <summary>
        /// Dumps only the written bytes, because GetBuffer can return an array longer than Length.
        /// </summary>
        public string GetDataDump()
        {
            if (_data.Length == 0)
            {
                return "";
            }
            return _data.GetBuffer().GetBytesDump(_data.Length);
        }

        /// <summary>
        /// Returns the body stream itself, so bytes written to it land directly in the packet.
        /// </summary>
        public MemoryStream GetWriteStream()
        {
            if (_contentLocked)
            {
                throw new InvalidOperationException("GetBodyStream operation is not allowed. Packet is locked.");
            }
            return _data;
        }

        private MemoryStream _data = new MemoryStream();

        /// <summary>
        /// Set by the first GetReadStream and never cleared, so a packet that has been read can no
        /// longer be changed.
        /// </summary>
        private bool _contentLocked = false;
        /// <summary>
        /// Rewinds the one body stream to 0 on every call. All returned readers wrap that same
        /// stream and share its position.
        /// </summary>
        public MemoryStreamReader GetReadStream()
        {
            if (_contentLocked == false)
            {
                _contentLocked = true;
            }
            _data.Position = 0;
            return new MemoryStreamReader(_data);
        }

        /// <summary>
        /// Each Write overload appends at the body's current position and throws
        /// InvalidOperationException once GetReadStream has locked the packet.
        /// </summary>
        public void Write(MemoryStream streamOut)
        {
            if (_contentLocked == true)
            {
                throw new InvalidOperationException("Packet is locked");
            }
            ProtocolExtension.CopyTo(streamOut, _data);
        }
        public int Write(IRecord record)
        {
            if (_contentLocked == true)
            {
                throw new InvalidOperationException("Packet is locked");
            }
            return record.writeBytes(_data);
        }
        public void Write(TMAP map)
        {
            if (_contentLocked == true)
            {
                throw new InvalidOperationException("Packet is locked");
            }
            map.writeBytesToStream(_data);
        }

        public void Write(Byte[] contents, int offset, int length)
        {
            if (_contentLocked == true)
            {
                throw new InvalidOperationException("Packet is locked");
            }
            _data.Write(contents, offset, length);
        }

        /// <summary>
        /// Copies the command, subkey and request key so the peer can pair the reply with its
        /// request, and takes a fresh array key so the reply's frames stay apart from other
        /// packets.
        /// </summary>
        private InputPacketData CreateResponse(bool hasInfo)
        {
            var response = new InputPacketData
            {
                cmdkey = cmdkey,
                subkey = subkey,
                requestKey = RequestKey,
                arrayKey = GetNewPacketArraySequence(),
                type = PacketType.Response,
                commandResult = hasInfo ? (byte)1 : (byte)2,
            };

            return response;
        }

        public InputPacketData CreateResponse()
        {
            return CreateResponse(false);
        }

        /// <summary>
        /// A null or zero-length stream gives the same bodiless response as the parameterless
        /// overload, with result 2. Otherwise the result is 1 and the stream's bytes are copied in.
        /// </summary>
        public InputPacketData CreateResponse(MemoryStream streamOut)
        {
            if (streamOut == null || streamOut.Length == 0)
            {
                return CreateResponse();
            }
            var response = CreateResponse(true);
            response.Write(streamOut);
            return response;
        }

        /// <summary>
        /// Overwrites the first four bytes with dataLength in big-endian order. Callers pass the
        /// frame length minus these four bytes, so a five-byte echo frame gets 00 00 00 01.
        /// </summary>
        private static void LockDataSize(byte[] data, int dataLength)
        {
            byte[] netOrder = BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(dataLength));
            Array.Copy(netOrder, data, 4);
        }

        /// <summary>
        /// Returns null for a null record; otherwise it returns a request with the fixed command
        /// pair below, carrying the record's stream as its body.
        /// </summary>
        public static InputPacketData CreateRawRequest(RawRecord rawRecord)
        {
            if (rawRecord == null)
            {
                return null;
            }

            InputPacketData m = CreateRequest(722, 2); // 0x02D2
            var contents = rawRecord.GetStream();
            m.Write(contents);
            return m;
        }
        public static InputPacketData CreateRequest(short command, byte subCommand)
        {
            return CreateRequest(command, subCommand, DefaultTimeOut);
        }

        /// <summary>
        /// Each new request draws fresh array and request keys from the shared counters.
        /// </summary>
        private static InputPacketData CreateRequest(short command, byte subCommand, int timeOut)
        {
            var result = new InputPacketData
                             {
                                 arrayKey = GetNewPacketArraySequence(),
                                 requestKey = GetNewPacketSequence(),
                                 type = PacketType.Request,
                                 cmdkey = command,
                                 subkey = subCommand,
                                 timeout = timeOut,
                             };
            return result;
        }

        /// <summary>
        /// Parses one frame whose length prefix, size, the caller has already consumed. It returns
        /// a packet only when that packet is complete; null means either that more frames are
        /// expected or that a read came up short. incompletePacket holds partial packets between
        /// calls, so the same dictionary must be passed for every frame of a connection.
        /// </summary>
        public static InputPacketData ReadPacketData(Dictionary<int, InputPacketData> incompletePacket, TcpClientV1 inStream, int size)
        {

            var result = new InputPacketData();

            // Read packet if stream has.
            int numOfStreamByte = 0;

            // Each read below makes the method return null when it does not yield a value of the
            // expected type.
            if (inStream.ReadByte() is byte keepAlive)
            {
                result.keepAlive = keepAlive;
            }
            else
            {
                return null;
            }
            numOfStreamByte++;

            // A frame holding only the keep-alive byte is an echo, matching the frame
            // GetPacketContents writes for PacketType.Echo.
            if (size == 1)
            {
                result.type = PacketType.Echo;
                return result;
            }
            if (inStream.ReadInt32() is int kv)
            {
                result.arrayKey = kv;
            }
            else
            {
                return null;
            }
            numOfStreamByte += 4;

            // Bytes left after the keep-alive byte and array key; for a first frame this still
            // includes the type, request key and header bytes.
            var dataSize = size - numOfStreamByte;

            // A size below 5, or a frame over the limit, is fatal; any partial packet under this
            // key is discarded before throwing.
            if (dataSize < 0 || dataSize > MAX_PACKET_SIZE)
            {
                if (incompletePacket.ContainsKey(result.ArrayKey))
                {
                    incompletePacket.Remove(result.ArrayKey);
                }
                throw new InvalidOperationException("PACKET size is invalid");
            }

            // Sizes over the limit were already rejected, so this is true only for a frame filled
            // exactly to MAX_PACKET_SIZE. For example, 8192 bytes means more follow and 8191 marks
            // the last frame.
            var hasNext = dataSize >= MAX_PACKET_SIZE;

            // A known array key marks a continuation frame, which carries body bytes only, with no
            // type or header.
            if (incompletePacket.ContainsKey(result.ArrayKey))
            {
                var prev = incompletePacket[result.ArrayKey];
                if (!prev.HasData)
                {
                    incompletePacket.Remove(result.ArrayKey);
                    return null;
                }

                // An empty continuation closes a packet whose previous frame was exactly full, the
                // terminator GetPacketContents emits after a full final chunk.
                if (dataSize == 0)
                {
                    incompletePacket.Remove(result.ArrayKey);
                    return prev;
                }

                if (hasNext == false)
                {
                    incompletePacket.Remove(result.ArrayKey);
                }
                var followArray = new byte[dataSize];
                var followlength = inStream.Read(followArray, 0, followArray.Length);
                // A short read drops the whole partial packet rather than keep a body with a gap.
                if (followlength != followArray.Length)
                {
                    incompletePacket.Remove(result.ArrayKey);
                    return null;
                }
                prev.Write(followArray, 0, followArray.Length);

                if (hasNext == false)
                {
                    return prev;
                }
                return null;
            }

            if (inStream.ReadByte() is byte temp0)
            {
                result.type = (PacketType)temp0;
            }
            else
            {
                return null;
            }
            numOfStreamByte += 1;

            if (inStream.ReadInt32() is int temp1)
            {
                result.requestKey = temp1;
            }
            else
            {
                return null;
            }
            numOfStreamByte += 4;

            // Type value 0 carries the 7-byte request header (timeout, command key, subkey); any
            // other type carries a single result byte, mirroring GetPacketContents.
            if (result.Type == 0)
            {
                if (inStream.ReadInt32() is int temp3)
                {
                    result.timeout = temp3;
                }
                else
                {
                    return null;
                }
                numOfStreamByte += 4;
                if (inStream.ReadInt16() is short temp4)
                {
                    result.cmdkey = temp4;
                }
                else
                {
                    return null;
                }
                numOfStreamByte += 2;
                if (inStream.ReadByte() is byte temp5)
                {
                    result.subkey = temp5;
                }
                else
                {
                    return null;
                }
                numOfStreamByte += 1;
            }
            else
            {
                if (inStream.ReadByte() is byte temp6)
                {
                    result.commandResult = temp6;
                }
                else
                {
                    return null;
                }
                numOfStreamByte += 1;
            }

            if (size < numOfStreamByte)
            {
                throw new InvalidOperationException("HEADER size is invalid");
            }

            // For example, a request frame of size 22 has 5 + 5 + 7 = 17 header bytes, which
            // leaves 5 body bytes.
            dataSize = size - numOfStreamByte;

            if (dataSize != 0)
            {
                var s = result.GetWriteStream();
                var bodyData = new byte[dataSize];
                if (inStream.Read(bodyData) != bodyData.Length)
                {
                    return null;
                }

                s.Write(bodyData, 0, bodyData.Length);
            }

            // A full first frame is parked under its array key, replacing any stale entry, and the
            // caller gets null until a shorter or empty frame completes it.
            if (hasNext == false)
            {
                return result;
            }
            else
            {
                if (incompletePacket.ContainsKey(result.ArrayKey))
                {
                    incompletePacket.Remove(result.ArrayKey);
                }

                incompletePacket.Add(result.ArrayKey, result);
                return null;
            }
        }

        /// <summary>
        /// Replaces the body with the cipher's output only when encryption is enabled in
        /// configuration and the session is open, and only for request, response and raw packets.
        /// GetPacketContents reads _data when it is enumerated, so this must run before framing to
        /// affect the frames.
        /// </summary>
        public void EcnryptData()
        {
            if (ConfValue.s_enable_network_encrypt == false)
            {
                return;
            }

            switch (Type)
            {
                case PacketType.Request:
                case PacketType.Response:
                case PacketType.Raw:
                    if (NetManager.Instance.NetworkState == NetworkState.SessionOpened)
                    {
                        _data = NetManager.Instance.Cipher(_data);
                    }

                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Lazily yields length-prefixed frames. Each frame holds the keep-alive byte 0 and the
        /// array key. The first frame also holds the type, the request key, and either the request
        /// header or the result byte. Each frame then takes as many body bytes as still fit, copied
        /// straight from the stream's buffer whatever its position.
        /// </summary>
        public IEnumerable<byte[]> GetPacketContents()
        {
            var left = _data.Length;
            // An echo frame is just the prefix and one byte, whatever the body holds.
            if (Type == PacketType.Echo)
            {
                var echoMemory = new MemoryStream();
                var memoryMeta = new byte[4];
                echoMemory.Write(memoryMeta, 0, memoryMeta.Length);
                echoMemory.WriteByte((byte)1);

                var echoLastBuffer = echoMemory.ToArray();
                LockDataSize(echoLastBuffer, echoLastBuffer.Length - 4);
                yield return echoLastBuffer;
                yield break;
            }

            var lastChunkFull = false;
            do
            {
                var memory = new MemoryStream();
                var meta = new byte[4];
                memory.Write(meta, 0, meta.Length);

                memory.WriteByte((byte)0);
                // Written through BitConverter without HostToNetworkOrder, unlike the later
                // integers, so it uses the machine's byte order.
                var arrayKeyBuffer = BitConverter.GetBytes(ArrayKey);
                memory.Write(arrayKeyBuffer, 0, arrayKeyBuffer.Length);

                var remainPacketLegnth = MAX_PACKET_SIZE;

                // Only the first frame, before anything has been taken from the body, carries the
                // header, and its bytes reduce the room left for body.
                if (left == _data.Length)
                {
                    memory.WriteByte((byte)Type);
                    --remainPacketLegnth;

                    var requestKeyBuffer = BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(RequestKey));
                    memory.Write(requestKeyBuffer, 0, requestKeyBuffer.Length);
                    remainPacketLegnth -= 4;

                    if (Type == PacketType.Request)
                    {
                        var timeoutBuffer = BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(Timeout));
                        memory.Write(timeoutBuffer, 0, timeoutBuffer.Length);
                        remainPacketLegnth -= 4;

                        var cmdBuffer = BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(cmdkey));
                        memory.Write(cmdBuffer, 0, cmdBuffer.Length);
                        remainPacketLegnth -= 2;

                        memory.WriteByte(subkey);
                        --remainPacketLegnth;
                    }
                    else
                    {
                        memory.WriteByte(commandResult);
                        --remainPacketLegnth;
                    }
                }

                // This equals min(room, left). For example, a 20000-byte request body goes out as
                // 8180 bytes (8192 minus a 12-byte header), then 8192, then 3628.
                var length = (int)Math.Min(remainPacketLegnth, _data.Length - (_data.Length - left));
                // An exactly full frame makes the loop run once more and emit a frame with no
                // body, so the reader sees the end. For example, an 8180-byte request body becomes
                // two frames, the second one empty.
                lastChunkFull = length == remainPacketLegnth;
                if (length != 0)
                {
                    var data = new byte[length];
                    var sourcePosition = _data.Length - left;
                    Array.Copy(_data.GetBuffer(), sourcePosition, data, 0, length);
                    memory.Write(data, 0, data.Length);
                    left -= length;
                }

                var lastBuffer = memory.ToArray();
                LockDataSize(lastBuffer, lastBuffer.Length - 4);
                yield return lastBuffer;
            } while (left != 0 || lastChunkFull);
        }
    }
}
