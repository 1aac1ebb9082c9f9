// Stand-in for the Newtonsoft.Msgpack add-on: a Json.NET reader over MessagePack bytes. The MessagePack package's
// low-level MessagePackReader reads the stream into a JToken, whose tokens this reader then gives.
using System;
using System.Buffers;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Newtonsoft.Msgpack
{
	public class MessagePackReader : JTokenReader
	{
		public MessagePackReader(Stream stream) : base(ReadAll(stream)) { }

		static JToken ReadAll(Stream stream)
		{
			var ms = new MemoryStream();
			stream.CopyTo(ms);
			var r = new MessagePack.MessagePackReader(new ReadOnlyMemory<byte>(ms.GetBuffer(), 0, (int)ms.Length));
			return Read(ref r);
		}

		static JToken Read(ref MessagePack.MessagePackReader r)
		{
			switch (r.NextMessagePackType)
			{
				case MessagePack.MessagePackType.Map:
					var o = new JObject();
					for (int n = r.ReadMapHeader(); n > 0; --n)
					{
						var key = Read(ref r);
						o[key.ToString()] = Read(ref r);
					}
					return o;
				case MessagePack.MessagePackType.Array:
					var a = new JArray();
					for (int n = r.ReadArrayHeader(); n > 0; --n) a.Add(Read(ref r));
					return a;
				case MessagePack.MessagePackType.Integer:
					return MessagePack.MessagePackCode.UInt64 == r.NextCode ? new JValue(r.ReadUInt64()) : new JValue(r.ReadInt64());
				case MessagePack.MessagePackType.Float: return new JValue(r.ReadDouble());
				case MessagePack.MessagePackType.Boolean: return new JValue(r.ReadBoolean());
				case MessagePack.MessagePackType.Nil: r.ReadNil(); return JValue.CreateNull();
				case MessagePack.MessagePackType.String: return new JValue(r.ReadString());
				case MessagePack.MessagePackType.Binary: return new JValue(r.ReadBytes().Value.ToArray());
				case MessagePack.MessagePackType.Extension:
					var ext = r.CreatePeekReader().ReadExtensionFormatHeader();
					if (ext.TypeCode == MessagePack.ReservedMessagePackExtensionTypeCode.DateTime) return new JValue(r.ReadDateTime());
					return new JValue(r.ReadExtensionFormat().Data.ToArray());
				default: throw new FormatException("MessagePack: unknown code " + r.NextCode);
			}
		}
	}
}
