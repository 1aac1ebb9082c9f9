// Stand-in for CodeStage Anti-Cheat Toolkit's obscured types: the value is kept XORed with a key (random per run,
// replaced with SetNewCryptoKey), so it never sits in memory as is; it converts to and from the plain type, in JSON too.
using System;
using Newtonsoft.Json;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	static class Crypto
	{
		public static int key = new Random().Next();
	}

	// JSON holds the plain value
	class ObscuredJson : JsonConverter
	{
		public override bool CanConvert(Type t) { return true; }

		static Type Plain(Type t) { return Array.Find(t.GetMethods(), m => m.Name == "op_Implicit" && m.GetParameters()[0].ParameterType == t).ReturnType; }

		public override object ReadJson(JsonReader reader, Type t, object existing, JsonSerializer serializer)
		{
			t = Nullable.GetUnderlyingType(t) ?? t;
			if (reader.TokenType == JsonToken.Null && !t.IsValueType) return null;
			return t.GetMethod("op_Implicit", new[] { Plain(t) }).Invoke(null, new[] { serializer.Deserialize(reader, Plain(t)) });
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			var t = value.GetType();
			serializer.Serialize(writer, Array.Find(t.GetMethods(), m => m.Name == "op_Implicit" && m.ReturnType == Plain(t)).Invoke(null, new[] { value }));
		}
	}

	[JsonConverter(typeof(ObscuredJson))]
	public struct ObscuredInt : IEquatable<ObscuredInt>
	{
		int hidden, key;

		public static void SetNewCryptoKey(int newKey) { Crypto.key = newKey; }

		public static ObscuredInt Create(int value) { return new ObscuredInt { hidden = value ^ Crypto.key, key = Crypto.key }; }

		public static implicit operator ObscuredInt(int value) { return Create(value); }
		public static implicit operator int(ObscuredInt value) { return value.hidden ^ value.key; }

		public bool Equals(ObscuredInt other) { return (int)this == other; }
		public override bool Equals(object obj) { return obj is ObscuredInt && Equals((ObscuredInt)obj); }
		public override int GetHashCode() { return ((int)this).GetHashCode(); }
		public override string ToString() { return ((int)this).ToString(); }
	}

	[JsonConverter(typeof(ObscuredJson))]
	public struct ObscuredFloat : IEquatable<ObscuredFloat>
	{
		int hidden, key;

		public static implicit operator ObscuredFloat(float value)
		{
			return new ObscuredFloat { hidden = BitConverter.SingleToInt32Bits(value) ^ Crypto.key, key = Crypto.key };
		}
		public static implicit operator float(ObscuredFloat value) { return BitConverter.Int32BitsToSingle(value.hidden ^ value.key); }

		public bool Equals(ObscuredFloat other) { return (float)this == other; }
		public override bool Equals(object obj) { return obj is ObscuredFloat && Equals((ObscuredFloat)obj); }
		public override int GetHashCode() { return ((float)this).GetHashCode(); }
		public override string ToString() { return ((float)this).ToString(); }
	}

	[JsonConverter(typeof(ObscuredJson))]
	public struct ObscuredBool : IEquatable<ObscuredBool>
	{
		int hidden, key;

		public static implicit operator ObscuredBool(bool value) { return new ObscuredBool { hidden = (value ? 1 : 0) ^ Crypto.key, key = Crypto.key }; }
		public static implicit operator bool(ObscuredBool value) { return (value.hidden ^ value.key) != 0; }

		public bool Equals(ObscuredBool other) { return (bool)this == other; }
		public override bool Equals(object obj) { return obj is ObscuredBool && Equals((ObscuredBool)obj); }
		public override int GetHashCode() { return ((bool)this).GetHashCode(); }
		public override string ToString() { return ((bool)this).ToString(); }
	}

	[JsonConverter(typeof(ObscuredJson))]
	public struct ObscuredByte : IEquatable<ObscuredByte>
	{
		int hidden, key;

		public static implicit operator ObscuredByte(byte value) { return new ObscuredByte { hidden = value ^ Crypto.key, key = Crypto.key }; }
		public static implicit operator byte(ObscuredByte value) { return (byte)(value.hidden ^ value.key); }

		public bool Equals(ObscuredByte other) { return (byte)this == other; }
		public override bool Equals(object obj) { return obj is ObscuredByte && Equals((ObscuredByte)obj); }
		public override int GetHashCode() { return ((byte)this).GetHashCode(); }
		public override string ToString() { return ((byte)this).ToString(); }
	}

	[JsonConverter(typeof(ObscuredJson))]
	public sealed class ObscuredString : IEquatable<ObscuredString>
	{
		char[] hidden;
		char key;

		ObscuredString(string value)
		{
			key = (char)Crypto.key;
			hidden = value.ToCharArray();
			for (int i = 0; i < hidden.Length; ++i) hidden[i] ^= key;
		}

		public static implicit operator ObscuredString(string value) { return value == null ? null : new ObscuredString(value); }

		public static implicit operator string(ObscuredString value)
		{
			if ((object)value == null) return null;
			var c = (char[])value.hidden.Clone();
			for (int i = 0; i < c.Length; ++i) c[i] ^= value.key;
			return new string(c);
		}

		public static bool operator ==(ObscuredString a, ObscuredString b) { return (string)a == (string)b; }
		public static bool operator !=(ObscuredString a, ObscuredString b) { return (string)a != (string)b; }

		public bool Equals(ObscuredString other) { return this == other; }
		public override bool Equals(object obj) { return Equals(obj as ObscuredString); }
		public override int GetHashCode() { return ((string)this).GetHashCode(); }
		public override string ToString() { return this; }
	}
}
