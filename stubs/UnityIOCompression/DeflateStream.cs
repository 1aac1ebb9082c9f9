// Stand-in for Unity.IO.Compression (a port of the .NET deflate stream for Unity): .NET's System.IO.Compression under its names.
using System.IO;

namespace Unity.IO.Compression
{
	public enum CompressionMode { Decompress, Compress }

	public class DeflateStream : global::System.IO.Compression.DeflateStream
	{
		public DeflateStream(Stream stream, CompressionMode mode, bool leaveOpen = false)
			: base(stream, (global::System.IO.Compression.CompressionMode)mode, leaveOpen) { }
	}
}
