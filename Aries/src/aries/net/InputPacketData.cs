/*
 * Holds one protocol message: header fields (array key, packet type, request key, then timeout,
 * command and subcommand for requests or a result byte for the other types) plus a body kept in a
 * MemoryStream. Outgoing messages are built with CreateRequest or CreateResponse and filled
 * through the Write overloads. EncryptData can then cipher the body, and GetPacketContents cuts
 * the message into length-prefixed frames. Incoming frames pass through ReadPacketData, which
 * joins multi-frame messages in a caller-owned dictionary keyed by array key. Once GetReadStream
 * hands the body to a MemoryStreamReader the packet is locked, and MemoryStreamReader decodes
 * big-endian values from it.
 */
using aries.control;
using aries.core;
using aries.lang.record;

using System.Net;
using System.Collections.Concurrent;
using aries.extension;

namespace aries.net;

public class InputPacketData
{
    /// <summary>
    /// Largest number of bytes a frame carries after its keep-alive byte and four-byte array key; a
    /// frame holding exactly this many tells the reader that another frame follows.
    /// </summary>
    const int MAX_PACKET_SIZE = 8192;

    private bool traceLog = false;
    public bool TraceLog
    {
        get { return traceLog; }
        set { traceLog = value; }
    }

    private bool logHexBytes = false;
    public bool LogHexBytes
    {
        get { return logHexBytes; }
        set { logHexBytes = value; }
    }

    private bool needResponseCheck = false;
    public bool NeedResponseCheck
    {
        get { return needResponseCheck; }
        set { needResponseCheck = value; }
    }

    /// <summary>
    /// Shared by every instance; Interlocked.Increment gives each concurrent caller a distinct
    /// value, the first being 1.
    /// </summary>
    private static int packetSequence = 0;
    private static int GetNewPacketSequence() => Interlocked.Increment(ref packetSequence);

    /// <summary>
    /// Separate counter for array keys, which tag every frame of one message; responses draw a new
    /// array key while reusing the request key.
    /// </summary>
    private static int packetArrayKey = 0;

    private static int GetNewPacketArraySequence() => Interlocked.Increment(ref packetArrayKey);

    private bool _encrypted;
    public bool Encrypted => _encrypted;

    /// <summary>
    /// False both for a null body and an empty one; ReadPacketData drops a stored partial message
    /// for which this is false.
    /// </summary>
    public bool HasData
    {
        get
        {
            if (_data is null) return false;
            return _data.Length != 0;
        }
    }

    /// <summary>
    /// First byte of each received frame; GetPacketContents writes 1 there for an echo and 0
    /// otherwise.
    /// </summary>
    private byte keepAlive;

    private int arrayKey;
    public int ArrayKey => arrayKey;

    private PacketType type;
    public PacketType Type => type;

    private int requestKey;
    public int RequestKey => requestKey;

    public const int DefaultTimeOut = 4000;

    private int timeout = DefaultTimeOut;
    public int Timeout => timeout;

    private short cmdkey;
    public short Cmdkey => cmdkey;

    private byte subkey;
    public byte Subkey => subkey;

    /// <summary>
    /// Sent in place of the request fields on non-request packets; CreateResponse sets ID_SEND_DATA
    /// when a body follows and ID_VALUE_MATCH when none does.
    /// </summary>
    private byte commandResult;

    /// <summary>
    /// Set by GetReadStream and never cleared, after which every Write overload and GetWriteStream
    /// throws.
    /// </summary>
    private bool _contentLocked;

    private MemoryStream _data = new MemoryStream();

    /// <summary>
    /// Dumps only the first Length bytes, since GetBuffer can be longer than the data written.
    /// </summary>
    public string GetDataDump()
    {
        if (_data.Length == 0) return "";
        return CmdDef.GetBytesDump(_data.GetBuffer(), _data.Length);
    }

    /// <summary>
    /// Returns the live body stream itself, so anything written through it lands directly in the
    /// packet.
    /// </summary>
    public MemoryStream GetWriteStream()
    {
        if (_contentLocked)
            throw new InvalidOperationException("GetBodyStream operation is not allowed. Packet is locked.");
        return _data;
    }

    /// <summary>
    /// Locks the packet and rewinds the shared stream to 0; every reader returned shares that one
    /// position, so two readers cannot be used at the same time.
    /// </summary>
    public MemoryStreamReader GetReadStream()
    {
        if (_contentLocked == false)
            _contentLocked = true;

        _data.Position = 0;
        return new MemoryStreamReader(_data);
    }

    public void Write(MemoryStream streamOut)
    {
        if (_contentLocked)
            throw new InvalidOperationException("Packet is locked");

        aries.lang.ProtocolExtension.CopyTo(streamOut, _data);
    }

    public int Write(IRecord record)
    {
        if (_contentLocked)
            throw new InvalidOperationException("Packet is locked");

        // Returns whatever count the record's own writeBytes reports.
        return record.writeBytes(_data);
    }

    public void Write(aries.lang.TMAP map)
    {
        if (_contentLocked)
            throw new InvalidOperationException("Packet is locked");

        map.writeBytesToStream(_data);
    }

    public void Write(byte[] contents, int offset, int length)
    {
        if (_contentLocked)
            throw new InvalidOperationException("Packet is locked");

        _data.Write(contents, offset, length);
    }

    public object Tag;

    /// <summary>
    /// Copying the request key is what lets a response be matched to its request, while the fresh
    /// array key keeps its frames apart from those of any other message.
    /// </summary>
    private InputPacketData CreateResponse(bool hasInfo)
    {
        return new InputPacketData
        {
            cmdkey = cmdkey,
            subkey = subkey,
            requestKey = RequestKey,
            arrayKey = GetNewPacketArraySequence(),
            type = PacketType.Response,
            commandResult = hasInfo ? (byte)CommandResult.ID_SEND_DATA : (byte)CommandResult.ID_VALUE_MATCH,
        };
    }

    public InputPacketData CreateResponse()
    {
        return CreateResponse(false);
    }

    /// <summary>
    /// A null or empty stream yields a body-less ID_VALUE_MATCH response; anything else yields an
    /// ID_SEND_DATA response carrying the stream's contents.
    /// </summary>
    public InputPacketData CreateResponse(MemoryStream streamOut)
    {
        if (streamOut is null || streamOut.Length == 0)
            return CreateResponse();

        var res = CreateResponse(true);
        res.Write(streamOut);
        return res;
    }

    /// <summary>
    /// Overwrites the first four bytes of a frame with its length in network byte order, the length
    /// leaving out the prefix itself; a length of 13 becomes 00 00 00 0D.
    /// </summary>
    private static void LockDataSize(byte[] data, int dataLength)
    {
        var intArray = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(dataLength));
        Array.Copy(intArray, data, 4);
    }

    /// <summary>
    /// A null record gives null rather than an empty packet.
    /// </summary>
    public static InputPacketData CreateRawRequest(RawRecord rawRecord)
    {
        if (rawRecord is null)
            return null;

        var res = CreateRequest((short)GameMsgID.ID_RAW_DATA, (byte)GameSubMsgID.ID_NORMAL_PACKET);
        res.Write(rawRecord.GetStream());
        return res;
    }

    public static InputPacketData CreateRequest(short command, byte subCommand)
    {
        return CreateRequest(command, subCommand, DefaultTimeOut);
    }

    private static InputPacketData CreateRequest(short command, byte subCommand, int timeOut)
    {
        return new InputPacketData
        {
            arrayKey = GetNewPacketArraySequence(),
            requestKey = GetNewPacketSequence(),
            type = PacketType.Request,
            cmdkey = command,
            subkey = subCommand,
            timeout = timeOut,
        };
    }

    /// <summary>
    /// Reads one frame whose size excludes the four-byte length prefix. It returns a complete
    /// packet, or null when more frames are awaited, a read comes up short or a stored entry is
    /// discarded. A frame of size 1 is an echo. Otherwise an array key already in incompletePacket
    /// marks a continuation whose bytes are appended to the stored packet, and a new key starts a
    /// packet with a full header. A frame with fewer than MAX_PACKET_SIZE bytes after its key ends
    /// its message.
    /// </summary>
    public static InputPacketData ReadPacketData(Dictionary<int, InputPacketData> incompletePacket, TcpClientV1 inStream, int size)
    {
        var data = new InputPacketData();
        var readByte = 0;

        byte? tmp;
        int? intTmp;
        short? shortTmp;

        tmp = inStream.ReadByte();
        if (tmp is null) return null;
        data.keepAlive = tmp.Value;
        readByte++;

        // Only an echo frame is one byte long, so nothing more is read.
        if (size == 1)
        {
            data.type = PacketType.Echo;
            return data;
        }

        intTmp = inStream.ReadInt32();
        if (intTmp is null) return null;
        data.arrayKey = intTmp.Value;
        readByte += 4;

        // Bytes left after the keep-alive byte and array key; for example, size 1817 leaves 1812.
        var readLength = size - readByte;

        if (readLength < 0 || readLength > MAX_PACKET_SIZE)
            throw new InvalidOperationException("HEADER size is invalid");

        // True means this frame is not full and is therefore the last of its message; a remainder
        // of exactly 8192 means another frame follows.
        var hasMoreData = readLength < MAX_PACKET_SIZE;

        if (incompletePacket.ContainsKey(data.ArrayKey))
        {
            var added = incompletePacket[data.ArrayKey];

            // A stored packet with no body is dropped from the dictionary and nothing is returned.
            if (added.HasData == false)
            {
                incompletePacket.Remove(data.ArrayKey);
                return null;
            }

            // An empty continuation closes a message whose body ended exactly at a frame boundary,
            // as GetPacketContents produces.
            if (readLength == 0)
            {
                incompletePacket.Remove(data.ArrayKey);
                return added;
            }

            // The last frame removes the entry before reading, so the entry is gone whatever the
            // outcome; a full frame leaves it for the next continuation.
            if (hasMoreData)
                incompletePacket.Remove(data.ArrayKey);

            byte[] buffer = new byte[readLength];

            var actual = inStream.Read(buffer, 0, buffer.Length);
            // A short read abandons the whole stored message, not just this frame.
            if (actual != buffer.Length)
            {
                incompletePacket.Remove(data.ArrayKey);
                return null;
            }

            added.Write(buffer, 0, buffer.Length);

            // Only the last frame returns the assembled packet; a full frame returns null and
            // waits for more.
            if (hasMoreData)
                return added;

            return null;
        }

        // New message: type and request key follow the array key; requests then carry timeout,
        // command and subcommand, while other types carry a single result byte.
        tmp = inStream.ReadByte();
        if (tmp is null) return null;
        data.type = (PacketType)tmp.Value;
        readByte++;

        intTmp = inStream.ReadInt32();
        if (intTmp is null) return null;
        data.requestKey = intTmp.Value;
        readByte += 4;

        if (data.Type == PacketType.Request)
        {
            intTmp = inStream.ReadInt32();
            if (intTmp is null) return null;
            data.timeout = intTmp.Value;
            readByte += 4;

            shortTmp = inStream.ReadInt16();
            if (shortTmp is null) return null;
            data.cmdkey = shortTmp.Value;
            readByte += 2;

            tmp = inStream.ReadByte();
            if (tmp is null) return null;
            data.subkey = tmp.Value;
            readByte++;
        }
        else
        {
            tmp = inStream.ReadByte();
            if (tmp is null) return null;
            data.commandResult = tmp.Value;
            readByte++;
        }

        // readByte now counts the keep-alive byte and every header field, 17 for a request and 11
        // otherwise; a smaller size means the header ran past the frame.
        if (size < readByte)
            throw new InvalidOperationException("HEADER size is invalid");

        readLength = size - readByte;

        if (readLength != 0)
        {
            var streamOut = data.GetWriteStream();

            byte[] buffer = new byte[readLength];
            // The body is whatever follows the header; a short read returns null and stores
            // nothing.
            if (inStream.Read(buffer) != buffer.Length) return null;

            streamOut.Write(buffer, 0, buffer.Length);
        }

        // A frame with room to spare holds the whole message; a full one is parked under its array
        // key, replacing any earlier entry, until continuations arrive.
        if (hasMoreData)
            return data;

        if (incompletePacket.ContainsKey(data.ArrayKey))
            incompletePacket.Remove(data.ArrayKey);

        incompletePacket.Add(data.ArrayKey, data);

        return null;
    }

    /// <summary>
    /// Acts only when network encryption is enabled in configuration and the session is open; the
    /// body stream is then replaced by the cipher's output. Frames must therefore be enumerated
    /// after this call to carry the ciphered body, and a second call would cipher the already
    /// ciphered body.
    /// </summary>
    public void EncryptData()
    {
        if (!ConfValue.s_enable_network_encrypt)
            return;

        switch (Type)
        {
            case PacketType.Request:
            case PacketType.Response:
            case PacketType.Raw:
                if (NetManager.Instance.NetworkState == NetworkState.SessionOpened) _data = NetManager.Instance.Cipher(_data);
                break;
            // Echo frames carry no body, so they are never ciphered; types not listed are also
            // left alone.
            case PacketType.Echo:
                return;
            default:
                return;
        }
    }

    /// <summary>
    /// Lazily yields wire frames. Each frame is a four-byte big-endian length, a keep-alive byte
    /// and the array key, then the header in the first frame only, then as much body as fits.
    /// Header bytes come out of the first frame's budget: a request's 12 header bytes leave 8180. A
    /// 10000-byte request body therefore yields frames carrying 8180 and 1820 bytes, and the loop
    /// stops because 1820 is below the 8192 budget. The body is read only as frames are enumerated.
    /// </summary>
    public IEnumerable<byte[]> GetPacketContents()
    {
        int dataOffset = 0;
        bool additional = false;

        while (true)
        {
            var packetStream = new MemoryStream();

            var headSize = new byte[4];
            packetStream.Write(headSize, 0, headSize.Length);

            // An echo frame is just the length prefix and the byte 1, so its stated length is 1.
            if (Type == PacketType.Echo)
            {
                packetStream.WriteByte((byte)1);

                var buffer = packetStream.ToArray();
                LockDataSize(buffer, buffer.Length - 4);

                yield return buffer;
                break;
            }

            // 구분자를 명시적으로 작성
            packetStream.WriteByte((byte)0);

            var arrayKeyByte = BitConverter.GetBytes(ArrayKey);
            packetStream.Write(arrayKeyByte, 0, arrayKeyByte.Length);

            int dataMaxSize = MAX_PACKET_SIZE;

            // Only the first frame carries the header; continuations are recognised by their array
            // key alone and get the full 8192-byte budget.
            if (additional == false)
            {
                packetStream.WriteByte((byte)Type);
                dataMaxSize--;

                var requestKeyBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(RequestKey));
                packetStream.Write(requestKeyBytes, 0, requestKeyBytes.Length);
                dataMaxSize -= 4;

                if (Type == PacketType.Request)
                {
                    var timeoutBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(Timeout));
                    packetStream.Write(timeoutBytes, 0, timeoutBytes.Length);
                    dataMaxSize -= 4;

                    var keyBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(cmdkey));

                    packetStream.Write(keyBytes, 0, keyBytes.Length);
                    dataMaxSize -= 2;

                    packetStream.WriteByte(subkey);
                    dataMaxSize -= 1;
                }
                else
                {
                    packetStream.WriteByte(commandResult);
                    dataMaxSize -= 1;
                }
            }

            // Takes the smaller of the remaining budget and what is left of the body, copying
            // straight from GetBuffer so the stream's position is untouched.
            var actualDataSize = (int)Math.Min(dataMaxSize, _data.Length - dataOffset);

            if (actualDataSize != 0)
            {
                var dataBuffer = new byte[actualDataSize];
                Array.Copy(_data.GetBuffer(), dataOffset, dataBuffer, 0, actualDataSize);

                packetStream.Write(dataBuffer, 0, dataBuffer.Length);
                dataOffset += actualDataSize;
            }

            var contentBytes = packetStream.ToArray();
            LockDataSize(contentBytes, contentBytes.Length - 4);

            yield return contentBytes;

            // A frame filled to the limit tells the reader that more follow, so a payload that
            // ends exactly there is closed by one more, empty, frame.
            if (dataOffset == _data.Length && actualDataSize < dataMaxSize)
                break;

            // Every later frame omits the header.
            additional = true;
        }
    }
}

/// <summary>
/// Reads big-endian values straight from a MemoryStream's underlying buffer, starting at its
/// current position. Every read except ReadByte and ReadType first checks the remaining length;
/// when too few bytes remain it returns 0 or null and leaves the position as it was.
/// </summary>
public class MemoryStreamReader
{
    readonly MemoryStream _ms;

    public MemoryStreamReader(MemoryStream ms)
    {
        _ms = ms;
        // Rejecting streams longer than int.MaxValue keeps the int casts of Position and the
        // buffer indexes in range.
        if (_ms.Length > int.MaxValue)
            throw new ApplicationException("MemoryStream too large");
    }

    private int Position => (int)_ms.Position;

    public aries.lang.ProtocolTYPE ReadType() => (aries.lang.ProtocolTYPE)_ms.ReadByte();

    public byte ReadByte() => (byte)_ms.ReadByte();

    public byte[] ReadBytes(int len)
    {
        var basePosition = Position;
        if (RangeCheck(basePosition, len) == false) return null;

        var res = new byte[len];
        _ms.Read(res, 0, res.Length);
        return res;
    }

    public short ReadInt16()
    {
        const int needByte = 2;
        var basePosition = Position;

        if (RangeCheck(basePosition, needByte) == false) return 0;

        var array = _ms.GetBuffer();
        // The cast to short keeps the sign: bytes FF FE give -2, while ReadShortAsInt gives 65534
        // for the same bytes.
        var value = (short)(array[basePosition] << 8 | array[basePosition + 1]);
        _ms.Position = basePosition + needByte;
        return value;
    }

    public int ReadShortAsInt()
    {
        const int needByte = 2;
        var basePosition = this.Position;

        if (RangeCheck(basePosition, needByte) == false) return 0;

        var array = _ms.GetBuffer();
        var value = array[basePosition] << 8 | array[basePosition + 1];
        _ms.Position = basePosition + needByte;
        return value;
    }

    public int ReadInt24()
    {
        const int needByte = 3;
        var basePosition = Position;

        if (RangeCheck(basePosition, needByte) == false) return 0;

        var array = _ms.GetBuffer();
        // Unsigned 24-bit value: bytes 01 00 00 give 65536, and FF FF FF gives 16777215.
        int value = array[basePosition] << 16 | array[basePosition + 1] << 8 | array[basePosition + 2];
        _ms.Position = basePosition + needByte;
        return value;
    }

    public int ReadInt32()
    {
        const int needByte = 4;
        var basePosition = Position;

        if (RangeCheck(basePosition, needByte) == false) return 0;

        var array = _ms.GetBuffer();
        int value = array[basePosition] << 24 | array[basePosition + 1] << 16 | array[basePosition + 2] << 8 | array[basePosition + 3];
        _ms.Position = basePosition + needByte;
        return value;
    }

    public long ReadLong5()
    {
        const int needByte = 5;
        var basePosition = Position;

        if (RangeCheck(basePosition, needByte) == false) return 0;

        var array = _ms.GetBuffer();
        // The first byte becomes bits 32 to 39, and the (uint) cast stops the low word's sign bit
        // from spreading upward; bytes 01 80 00 00 00 give 0x180000000, which is 6442450944.
        int high = (int)(array[basePosition]);
        int low = array[basePosition + 1] << 24 | array[basePosition + 2] << 16 | array[basePosition + 3] << 8 | array[basePosition + 4];
        _ms.Position = basePosition + needByte;
        return ((long)high << 32) | ((uint)low);
    }

    public long ReadInt64()
    {
        const int needByte = 8;
        var basePosition = Position;

        if (RangeCheck(basePosition, needByte) == false) return 0;

        var array = _ms.GetBuffer();
        int high = array[basePosition] << 24 | array[basePosition + 1] << 16 | array[basePosition + 2] << 8 | array[basePosition + 3];
        int low = array[basePosition + 4] << 24 | array[basePosition + 5] << 16 | array[basePosition + 6] << 8 | array[basePosition + 7];
        _ms.Position = basePosition + needByte;
        // Without the (uint) cast, a low word with its top bit set would sign-extend and overwrite
        // the high word.
        return ((long)high << 32) | ((uint)low);
    }

    public float ReadFloat()
    {
        const int needByte = 4;
        var basePosition = Position;

        if (RangeCheck(basePosition, needByte) == false) return 0;

        var array = _ms.GetBuffer();
        int value = array[basePosition] << 24 | array[basePosition + 1] << 16 | array[basePosition + 2] << 8 | array[basePosition + 3];
        // GetBytes and ToSingle both use host byte order, so the round trip reinterprets the
        // assembled bits as an IEEE float; for example, 3F 80 00 00 reads as 1.0.
        var res = BitConverter.ToSingle(BitConverter.GetBytes(value), 0);
        _ms.Position = basePosition + needByte;
        return res;
    }

    public double ReadDouble()
    {
        const int needByte = 8;
        var basePosition = Position;

        if (RangeCheck(basePosition, needByte) == false) return 0;

        var array = _ms.GetBuffer();
        int high = array[basePosition] << 24 | array[basePosition + 1] << 16 | array[basePosition + 2] << 8 | array[basePosition + 3];
        int low = array[basePosition + 4] << 24 | array[basePosition + 5] << 16 | array[basePosition + 6] << 8 | array[basePosition + 7];
        long val = ((long)high << 32) | ((uint)low);
        // Same bit reinterpretation as ReadFloat; for example, 3F F0 00 00 00 00 00 00 reads as
        // 1.0.
        var res = BitConverter.ToDouble(BitConverter.GetBytes(val), 0);
        _ms.Position = basePosition + needByte;
        return res;
    }

    private string GetRangeExceptionString(long basePosition, int len) => $"MemoryStream: {_ms.Length} < {basePosition} + {len}";

    /// <summary>
    /// One length byte (0 to 255) followed by that many bytes for CharEncoding.getString; a length
    /// running past the end returns null with only the length byte consumed.
    /// </summary>
    public string ReadTinyString()
    {
        var len = ReadByte();
        var basePosition = Position;

        if (RangeCheck(basePosition, len) == false) return null;

        var array = _ms.GetBuffer();

        var res = aries.util.CharEncoding.getString(array, basePosition, (int)len);
        _ms.Position = basePosition + len;
        return res;
    }

    public string ReadString() 
    {
        // A two-byte unsigned length, so strings of up to 65535 bytes.
        var len = ReadShortAsInt();
        var basePosition = Position;

        if (RangeCheck(basePosition, len) == false) return null;

        var array = _ms.GetBuffer();
        var res = aries.util.CharEncoding.getString(array, basePosition, len);
        _ms.Position = basePosition + len;
        return res;
    }

    public string ReadLongString()
    {
        // A four-byte signed length; a negative one fails RangeCheck and yields null.
        var len = ReadInt32();
        var basePosition = Position;

        if (RangeCheck(basePosition, len) == false) return null;
        var array = _ms.GetBuffer();

        var res = aries.util.CharEncoding.getString(array, basePosition, len);
        _ms.Position = basePosition + len;
        return res;
     }

    /// <summary>
    /// Negative counts fail; otherwise the check succeeds unless basePosition + needByte passes
    /// Length, so reading exactly to the end is allowed.
    /// </summary>
    private bool RangeCheck(long basePosition, int needByte)
    {
        if (needByte < 0) return false;
        if (_ms.Length < basePosition + needByte) return false;

        return true;
    }
}
