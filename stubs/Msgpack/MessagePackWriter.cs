// Stand-in for the Newtonsoft.Msgpack add-on: a Json.NET writer whose tokens go out as MessagePack bytes. The tokens
// are gathered as a JToken; Flush writes it with the MessagePack package's low-level MessagePackWriter.
using System;
using System.Buffers;
using System.Globalization;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Newtonsoft.Msgpack
{
	public class MessagePackWriter : JTokenWriter
	{
		readonly Stream stream;
		bool written;

		// dates as the MessagePack timestamp extension; otherwise as ISO 8601 strings
		public bool WriteDateTimeAsExtended { get; set; }

		public MessagePackWriter(Stream stream) { this.stream = stream; }

		public override void Flush()
		{
			if (written || Token == null || WriteState != Json.WriteState.Start) return;
			var buffer = new ArrayBufferWriter<byte>();
			var w = new MessagePack.MessagePackWriter(buffer);
			Write(ref w, Token);
			w.Flush();
			stream.Write(buffer.WrittenSpan);
			stream.Flush();
			written = true;
		}

		void Write(ref MessagePack.MessagePackWriter w, JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Object:
					var o = (JObject)token;
					w.WriteMapHeader(o.Count);
					foreach (var p in o.Properties()) { w.Write(p.Name); Write(ref w, p.Value); }
					break;
				case JTokenType.Array:
					var a = (JArray)token;
					w.WriteArrayHeader(a.Count);
					foreach (var t in a) Write(ref w, t);
					break;
				case JTokenType.Integer:
					var i = ((JValue)token).Value;
					if (i is ulong) w.Write((ulong)i); else w.Write(Convert.ToInt64(i));
					break;
				case JTokenType.Float:
					var f = ((JValue)token).Value;
					if (f is float) w.Write((float)f); else w.Write(Convert.ToDouble(f));
					break;
				case JTokenType.Boolean: w.Write((bool)token); break;
				case JTokenType.Null:
				case JTokenType.Undefined: w.WriteNil(); break;
				case JTokenType.Bytes: w.Write((byte[])token); break;
				case JTokenType.Date:
					if (WriteDateTimeAsExtended) w.Write(((DateTime)token).ToUniversalTime());
					else w.Write(((DateTime)token).ToString("o"));
					break;
				default: w.Write(((JValue)token).ToString(null, CultureInfo.InvariantCulture)); break;
			}
		}
	}
}
