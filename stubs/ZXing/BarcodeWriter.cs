// Stand-in for ZXing.Net's Unity BarcodeWriter, which renders to Color32[] pixels: the ZXing.Net package encodes,
// Write turns its bit matrix into black and white pixels, rows from the bottom as Unity's textures have them.
using UnityEngine;

namespace ZXing
{
	public class BarcodeWriter : BarcodeWriterGeneric
	{
		public Color32[] Write(string contents)
		{
			var matrix = Encode(contents);
			int w = matrix.Width, h = matrix.Height;
			var pixels = new Color32[w * h];
			for (int y = 0; y < h; ++y)
				for (int x = 0; x < w; ++x)
					pixels[(h - 1 - y) * w + x] = matrix[x, y] ? new Color32(0, 0, 0, 255) : new Color32(255, 255, 255, 255);
			return pixels;
		}
	}
}
