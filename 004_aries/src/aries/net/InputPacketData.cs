/*
 * Holds one framed network message: header fields (type, request key, command key, sub key,
 * timeout, command result) plus a body kept in a MemoryStream, and converts it to and from wire
 * frames. Outgoing packets are built with CreateRequest or CreateResponse, filled through the
 * Write overloads, optionally ciphered by EcnryptData, and then cut into frames by
 * GetPacketContents. Incoming frames go through ReadPacketData, which gathers follow-on frames in
 * a caller-owned dictionary keyed by array key until a short frame completes the packet. Once
 * GetReadStream has been called the body is locked and every Write throws. Two static counters,
 * bumped atomically, hand out request keys and array keys.
 */
using aries.lang.record;
using aries.lang;
using aries.msa;
using aries.extension;
using System.Collections.Generic;
using System;
using aries.core;
using System.Threading;
using System.IO;
using System.Net;
using System.Collections;
using aries.io;
using System.Text;
using aries.control;

namespace aries.net
{
  public class InputPacketData
  {
    /// <summary>
    /// Timeout in milliseconds used by CreateRequest(short, byte) and as the initial timeout; it is
    /// sent on the wire only for a packet type whose byte value is 0.
    /// </summary>
    public const int DefaultTimeOut = 4000;//4초
    public bool TraceLog { get { return traceLog; } set { traceLog = value; } }
    public bool LogHexBytes { get { return logHexBytes; } set { logHexBytes = value; } }
    public bool NeedResponseCheck { get { return needResponseCheck; } set { needResponseCheck = value; } }
    /// <summary>
    /// Payload limit per wire frame, counted after the keep-alive byte and array key.
    /// ReadPacketData treats a frame whose payload is shorter than this as the last one, and
    /// GetPacketContents fills every non-last frame to exactly this size.
    /// </summary>
    private const int MAX_PACKET_SIZE = 8192;

    private bool traceLog = false;
    private bool logHexBytes = false;
    private bool needResponseCheck = false;

    private int timeout = DefaultTimeOut;    // ms

    /// <summary>
    /// Process-wide counters shared by all instances; Interlocked gives concurrent callers distinct
    /// keys, and since they start at 0 the first key handed out is 1.
    /// </summary>
    private static int packetSequence = 0;
    private static int packetArrayKey = 0;
    private bool _encrypted;

    private static int GetNewPacketSequence()
    {
      return Interlocked.Increment(ref packetSequence);
    }

    private static int GetNewPacketArraySequence()
    {
      return Interlocked.Increment(ref packetArrayKey);
    }

    /// <summary>
    /// Body bytes only, with no header; frames are cut from it by GetPacketContents, and
    /// EcnryptData may swap it for a new stream.
    /// </summary>
    private MemoryStream _data = new MemoryStream();

    public bool Encrypted
    {
      get { return _encrypted; }
    }

    public bool HasData
    {
      get { return _data != null && _data.Length != 0; }
    }

    private byte keepAlive;
    private int arrayKey;
    public int ArrayKey { get { return arrayKey; } }

    private PacketType type;
    public PacketType Type { get { return type; } }

    private int requestKey;
    public int RequestKey { get { return requestKey; } }

    public int Timeout { get { return timeout; } }

    private short cmdkey;
    public short Cmdkey { get { return cmdkey; } }

    private byte subkey;
    public byte Subkey { get { return subkey; } }

    private byte commandResult;

    public object Tag;

    public string GetDataDump()
    {
      if (_data.Length == 0)
      {
        return "";
      }

      // GetBuffer can be longer than the written data, so the length is passed to dump only the
      // bytes actually written.
      return CmdDef.GetBytesDump(_data.GetBuffer(), _data.Length);
    }

    // Client/Server에서 패킷을 작성하는 목적으로 사용. 일반적으로 Read Locking됨.
    // 사용 시에는 반드시 _contentLocked=false인지 확인할 것.
    private bool _contentLocked = false;

    public MemoryStream GetWriteStream()
    {
      if (_contentLocked)
      {
        throw new InvalidOperationException("GetBodyStream operation is not allowed. Packet is locked.");
      }

      return _data;
    }

    /// <summary>
    /// Locks the packet permanently, so later Write calls throw, and rewinds the stream; the
    /// returned reader moves the same Position as _data.
    /// </summary>
    public MemoryStreamReader GetReadStream()
    {
      if (_contentLocked == false)
      {
        _contentLocked = true; //packet is RO. cannot contain
      }

      _data.Position = 0;
      return new MemoryStreamReader(_data);
    }

    public void Write(MemoryStream streamOut)
    {
      if (_contentLocked)
      {
        throw new InvalidOperationException("Packet is locked");
      }

      ProtocolExtension.CopyTo(streamOut, _data);
    }

    public int Write(IRecord record)
    {
      if (_contentLocked)
      {
        throw new InvalidOperationException("Packet is locked");
      }

      return record.writeBytes(_data);
    }

    public void Write(TMAP map)
    {
      if (_contentLocked)
      {
        throw new InvalidOperationException("Packet is locked");
      }

      map.writeBytesToStream(_data);
    }

    // Byte 배열을 흘리는 것으로 서비스 작성에 유념해야 합니다.
    public void Write(byte[] contents, int offset, int length)
    {
      if (_contentLocked)
      {
        throw new InvalidOperationException("Packet is locked");
      }

      _data.Write(contents, offset, length);
    }

    /// <summary>
    /// The response keeps the request's command, sub key and request key so the peer can match it,
    /// but takes a fresh array key so its frames are not merged with another packet's.
    /// commandResult is 1 when a body follows and 2 when it is empty.
    /// </summary>
    private InputPacketData CreateResponse(bool hasInfo)
    {
      var pk = new InputPacketData();
      pk.cmdkey = cmdkey;
      pk.subkey = subkey;
      pk.requestKey = RequestKey;
      pk.arrayKey = GetNewPacketArraySequence();
      pk.type = PacketType.Response;
      pk.commandResult = (byte)(hasInfo ? 1 : 2);
      return pk;
    }

    public InputPacketData CreateResponse()
    {
      return CreateResponse(false);
    }

    /// <summary>
    /// A null or empty stream gives a body-less response with result 2; otherwise the bytes are
    /// copied in and the result is 1.
    /// </summary>
    public InputPacketData CreateResponse(MemoryStream streamOut)
    {
      if (streamOut == null || streamOut.Length == 0)
      {
        return CreateResponse();
      }
      else
      {
        var response = CreateResponse(true);
        response.Write(streamOut);
        return response;
      }
    }

    /// <summary>
    /// Overwrites the first four bytes with dataLength in big-endian order. Callers pass the frame
    /// length minus these four bytes, so a 5-byte echo frame carries size 1.
    /// </summary>
    private static void LockDataSize(byte[] data, int dataLength)
    {
      Array.Copy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(dataLength)), data, 4);
      // DataSize
    }

    // Raw는 상대방에 대한 의존성과 호환성의 문제를 피하기 위해 임시로 사용하고 있습니다.
    public static InputPacketData CreateRawRequest(RawRecord rawRecord)
    {
      if (rawRecord == null)
      {
        return null;
      }

      var pk = CreateRequest((short)722, (byte)2);
      var ms = rawRecord.GetStream();
      pk.Write(ms);
      return pk;
    }

    public static InputPacketData CreateRequest(short command, byte subCommand)
    {
      return CreateRequest(command, subCommand, DefaultTimeOut);
    }

    private static InputPacketData CreateRequest(short command, byte subCommand, int timeOut)
    {
      var pk = new InputPacketData();
      pk.arrayKey = GetNewPacketArraySequence();
      pk.requestKey = GetNewPacketSequence();
      pk.type = PacketType.Request;
      pk.cmdkey = command;
      pk.subkey = subCommand;
      pk.timeout = timeOut;
      return pk;
    }

    /// <summary>
    /// Parses one frame whose length, not counting the size prefix, is size. Returns the finished
    /// packet, or null when the frame is a non-last piece, a read comes up short, or a stored
    /// partial packet is dropped. Partial packets live in incompletePacket, keyed by array key; the
    /// caller owns it and must pass the same dictionary back for each frame of a connection.
    /// </summary>
    public static InputPacketData ReadPacketData(Dictionary<int, InputPacketData> incompletePacket, TcpClientV1 inStream, int size)
    {
      var pk = new InputPacketData();
      int headerLength = 0;
      var keepAlive = inStream.ReadByte();
      if (keepAlive == null)
      {
        return null;
      }
      pk.keepAlive = keepAlive.Value;
      headerLength++;

      // A one-byte frame holds only the keep-alive byte and is an echo.
      if (size == 1)
      {
        pk.type = PacketType.Echo;
        return pk;
      }

      var arrayKey = inStream.ReadInt32();
      if (arrayKey == null)
      {
        return null;
      }
      pk.arrayKey = arrayKey.Value;
      headerLength += 4;

      //body
      short? cmdkey;
      // Payload after the keep-alive byte and array key; the last-frame test uses this value for
      // first and follow-on frames alike. Example: a first frame of size 8197 gives 8192, which is
      // not below MAX_PACKET_SIZE, so more frames follow.
      var bodyLength = size - headerLength;
      if (bodyLength < 0)
      {
        throw new InvalidOperationException("HEADER size is invalid");
      }
      var isLast = bodyLength < MAX_PACKET_SIZE; //8KB
      // A known array key marks a follow-on frame: its whole payload is raw body appended to the
      // stored packet, with no type or request header.
      if (incompletePacket.ContainsKey(pk.ArrayKey))
      {
        var packet = incompletePacket[pk.ArrayKey];
        if (packet.HasData == false)
        {
          incompletePacket.Remove(pk.ArrayKey);
          return null;
        }

        // An empty follow-on frame ends a packet whose previous frame was exactly full.
        if (bodyLength == 0)
        {
          incompletePacket.Remove(pk.ArrayKey);
          return packet;
        }

        // The entry is removed before reading, so it is gone whether or not the read below
        // succeeds.
        if (isLast)
        {
          incompletePacket.Remove(pk.ArrayKey);
        }

        byte[] data1 = new byte[bodyLength];
        if (inStream.Read(data1, 0, data1.Length) != data1.Length)
        {
          incompletePacket.Remove(pk.ArrayKey);
          return null;
        }
        packet.Write(data1, 0, data1.Length);

        if (isLast)
        {
          return packet;
        }
        else
        {
          return null;
        }
      }

      //packet type <--> Raw. 변경되면 여기도 수정해야 한다.
      keepAlive = inStream.ReadByte();
      if (keepAlive == null)
      {
        return null;
      }
      // The byte just read is the packet type, stored in the reused keepAlive variable.
      pk.type = (PacketType)keepAlive.Value;
      headerLength++;


      var requestKey = inStream.ReadInt32();
      if (requestKey == null)
      {
        return null;
      }
      pk.requestKey = requestKey.Value;
      headerLength += 4;


      // Only a type whose byte value is 0 carries timeout, command key and sub key (7 bytes);
      // every other type carries a single command-result byte.
      if ((byte)pk.Type == 0)
      {
        var timeout = inStream.ReadInt32();
        if (timeout == null)
        {
          return null;
        }
        pk.timeout = timeout.Value;
        headerLength += 4;

        cmdkey = inStream.ReadInt16();
        if (cmdkey == null)
        {
          return null;
        }
        pk.cmdkey = cmdkey.Value;
        headerLength += 2;

        var subkey = inStream.ReadByte();
        if (subkey == null)
        {
          return null;
        }
        pk.subkey = subkey.Value;
        headerLength++;
      }
      else
      {
        var commandResult = inStream.ReadByte();
        if (commandResult == null)
        {
          return null;
        }
        pk.commandResult = commandResult.Value;
        headerLength++;
      }


      // Rejects a frame too short for the header just read, e.g. size 10 against the 17-byte
      // header of a type-0 packet.
      if (size < headerLength)
      {
        throw new InvalidOperationException("HEADER size is invalid");
      }

      bodyLength = size - headerLength;
      if (bodyLength != 0)
      {
        var packetWriteStream = pk.GetWriteStream();
        byte[] data = new byte[bodyLength];
        if (inStream.Read(data) != data.Length)
        {
          return null;
        }
        packetWriteStream.Write(data, 0, data.Length);
      }

      // A non-last first frame is parked under its array key until the follow-on frames arrive.
      if (isLast)
      {
        return pk;
      }
      else
      {
        if (incompletePacket.ContainsKey(pk.ArrayKey))
        {
          incompletePacket.Remove(pk.ArrayKey);
        }

        incompletePacket.Add(pk.ArrayKey, pk);
      }

      return null;
    }

    /// <summary>
    /// Does nothing unless encryption is enabled in configuration and the session is open, and echo
    /// packets are never ciphered. Call it before GetPacketContents, since frames are cut from
    /// whatever _data holds at enumeration time.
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
      }
    }


    /// <summary>
    /// Lazily yields wire frames: a 4-byte big-endian size, keep-alive byte 0, the array key, then
    /// on the first frame only the type, request key and type-specific header, followed by as much
    /// body as fits. Each frame is built only when the caller moves to it.
    /// </summary>
    public IEnumerable<byte[]> GetPacketContents()
    {
      bool firstLoop = true;
      int pos = 0;
      bool lastFrameFull = false;

      // Runs at least once, so an empty body still yields one frame, and once more after an
      // exactly full frame, so the reader gets an empty closing frame. Example: a type-0 first
      // frame has room for 8180 body bytes; an 8180-byte body fills it, so a second frame with no
      // body follows.
      while (firstLoop == true || (pos != _data.Length) || lastFrameFull)
      {
        MemoryStream s = new MemoryStream();

        // size column
        byte[] data = new byte[4];
        s.Write(data, 0, data.Length);

        byte[] buf;
        int remainBytes;

        // Echo
        if (Type == PacketType.Echo)
        {
          // An echo is one frame holding only keep-alive byte 1, which the reader recognises by
          // its size of 1.
          s.WriteByte((byte)1);
          byte[] res = s.ToArray();
          LockDataSize(res, res.Length - 4);
          yield return res;
          yield break;
        }
        else // Request/Response/Raw
        {
          s.WriteByte((byte)0);
          buf = BitConverter.GetBytes(ArrayKey);
          s.Write(buf, 0, buf.Length);
          // Body room in this frame; on the first frame the header fields below are taken off it,
          // leaving 8180 for type 0 and 8186 for other types.
          remainBytes = MAX_PACKET_SIZE;

          if (firstLoop == true)
          {
            // type + requestkey
            s.WriteByte((byte)Type);
            remainBytes -= 1;

            byte[] key = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(RequestKey));
            s.Write(key, 0, key.Length);
            remainBytes -= 4;

            if ((byte)Type == 0)
            {
              // timeout + commandkey +subkey + serviceContext
              byte[] b = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(Timeout));
              s.Write(b, 0, b.Length);
              remainBytes -= 4;

              byte[] cmdkey = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(this.cmdkey));
              s.Write(cmdkey, 0, cmdkey.Length);
              remainBytes -= 2;

              s.WriteByte(this.subkey);
              remainBytes -= 1;
            }
            else
            {
              s.WriteByte(commandResult);
              remainBytes -= 1;
            }
          }
        }

        // Takes the smaller of the room left and the unsent body; if that fills the room exactly,
        // lastFrameFull forces another pass.
        int todo = (int)Math.Min(remainBytes, _data.Length - pos);
        lastFrameFull = (todo == remainBytes);
        if (todo != 0)
        {
          buf = new byte[todo];
          Array.Copy(_data.GetBuffer(), pos, buf, 0, todo);
          s.Write(buf, 0, buf.Length);
          pos += todo;
        }

        {
          var res = s.ToArray();
          // The size excludes its own four bytes.
          LockDataSize(res, res.Length - 4);
          yield return res;
        }

        firstLoop = false;
      }
    }
  }
}
