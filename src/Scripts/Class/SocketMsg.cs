/*
 * Frames socket messages as an optional channel-id header (the 0xFF tag plus a 2-byte cid), then a
 * 4-byte head holding the command and a block count, then a payload whose first byte names its
 * serializer. Serialize builds such a frame from data. Unpack splits a received frame into cid,
 * command and raw payload bytes, which Deserialize later parses. Deserialize also stores the
 * received serializer in static state, so outgoing messages use whatever format was last received.
 */
using System;
using System.IO;

using Newtonsoft.Json;


public class SocketMsg
{
    private enum SerializerType : byte
    {
        JSON = 1,
        MSGPACK = 2,
    }

    private static SerializerType serializerType = SerializerType.JSON;

    private const byte CID_TAG = 0xFF;
    private const int TAG_SIZE = 1;
    private const int CID_SIZE = 2;

    public ushort cid;
    public SocketCmd cmd;
    public object data;

    public SocketMsg(SocketCmd cmd, object data, ushort cid = 0)
    {
        this.cid = cid;
        this.cmd = cmd;
        this.data = data;
    }

    public byte[] Serialize()
    {
        MemoryStream ms = new MemoryStream();
        ms.WriteByte((byte)serializerType);
        JsonWriter jw;
        if (serializerType == SerializerType.MSGPACK)
        {
            jw = new Newtonsoft.Msgpack.MessagePackWriter(ms)
            {
                WriteDateTimeAsExtended = true
            };
        }
        else
        {
            jw = new JsonTextWriter(new StreamWriter(ms));
        }

        JsonSerializer js = new JsonSerializer();
        js.Serialize(jw, data);

        jw.Flush();

        int headSize = 0;
        byte[] cidHead = null;
        // Worked layout for cid 5 and cmd 10, in the platform's byte order (little-endian on
        // common targets): FF 05 00, then 0A 00 00 00, then 01 and the JSON text. Without a cid,
        // the first three bytes are absent.
        if (cid > 0)
        {
            headSize = TAG_SIZE + CID_SIZE;
            cidHead = new byte[headSize];
            cidHead[0] = CID_TAG;
            ushort[] cids = new ushort[1];
            cids[0] = cid;
            Buffer.BlockCopy(cids, 0, cidHead, TAG_SIZE, CID_SIZE);
        }

        ushort[] head = new ushort[2];
        head[0] = (ushort)cmd;
        head[1] = 0;

        int hs = head.Length * 2;

        byte[] pack = new byte[headSize + hs + ms.Length];
        if (cid > 0)
        {
            Buffer.BlockCopy(cidHead, 0, pack, 0, headSize);
        }
        Buffer.BlockCopy(head, 0, pack, headSize, hs);
        ms.Seek(0, SeekOrigin.Begin);
        ms.Read(pack, headSize + hs, (int)ms.Length);

        return pack;
    }

    public static SocketMsg Unpack(byte[] message)
    {
        int cidHeadSize = 0;
        ushort cid = 0;
        byte tag = message[0];
        if (tag == CID_TAG)
        {
            cidHeadSize = TAG_SIZE + CID_SIZE;
            ushort[] cids = new ushort[TAG_SIZE];
            Buffer.BlockCopy(message, TAG_SIZE, cids, 0, CID_SIZE);
            cid = cids[0];
        }

        ushort[] head = new ushort[2];
        int headSize = head.Length * 2;
        Buffer.BlockCopy(message, cidHeadSize, head, 0, headSize);
        ushort cmd = head[0];
        ushort len = head[1];
        // head[1] counts 4-byte blocks after the head, which are skipped; only 0 or 1 is accepted.
        // The remaining bytes, serializer byte included, become data.
        if (len > 1)
        {
            throw new System.FormatException();
        }
        int ds = len * 4;
        int offset = cidHeadSize + headSize + ds;
        int size = message.Length - offset;
        byte[] buffer = new byte[size];
        Buffer.BlockCopy(message, offset, buffer, 0, size);
        return new SocketMsg((SocketCmd)cmd, buffer, cid);
    }

    public T Deserialize<T>()
    {
        // Messages built locally already hold the object, so it is returned as is. Otherwise data
        // must be the byte array produced by Unpack.
        if (data is T)
        {
            return (T)data;
        }

        byte[] buf = (byte[])data;
        MemoryStream ms = new MemoryStream(buf, 1, buf.Length - 1);
        JsonReader jr;

        if (buf[0] == (byte)SerializerType.MSGPACK)
        {
            jr = new Newtonsoft.Msgpack.MessagePackReader(ms);
        }
        else
        {
            jr = new JsonTextReader(new StreamReader(ms));
        }
        JsonSerializer js = new JsonSerializer();
        T t = js.Deserialize<T>(jr);

        serializerType = (SerializerType)buf[0];
        return t;
    }
}
