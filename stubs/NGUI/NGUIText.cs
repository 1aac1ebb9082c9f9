// Stand-ins for NGUI's text helpers: NGUIText (BBCode symbols, glyphs of the current font), fonts, symbols and BetterList<T>.
using System.Collections.Generic;
using UnityEngine;

public class BetterList<T> : List<T> { }

public interface INGUIFont
{
	bool HasGlyph(char ch);
	BMSymbol MatchSymbol(string text, int offset, int textLength);
}

// an emoticon: a character sequence drawn as a sprite
public class BMSymbol
{
	public string sequence;
	public int length { get { return sequence.Length; } }
}

// A dynamic font: it draws every character of the basic plane, and the symbols it is given.
public class UIFont : INGUIFont
{
	public static readonly UIFont dynamic = new UIFont();
	public List<BMSymbol> symbols = new List<BMSymbol>();

	public bool HasGlyph(char ch) { return !char.IsSurrogate(ch); }

	public BMSymbol MatchSymbol(string text, int offset, int textLength)
	{
		BMSymbol best = null;
		foreach (var s in symbols)
			if (s.length <= textLength - offset && string.CompareOrdinal(text, offset, s.sequence, 0, s.length) == 0 && (best == null || s.length > best.length)) best = s;
		return best;
	}
}

public static class NGUIText
{
	public enum Alignment { Automatic, Left, Center }

	public class GlyphInfo { }

	public static INGUIFont bitmapFont;

	public static GlyphInfo GetGlyph(int ch, int prev, float fontScale = 1f)
	{
		return bitmapFont != null && bitmapFont.HasGlyph((char)ch) ? new GlyphInfo() : null;
	}

	public static BMSymbol GetSymbol(string text, int index, int textLength)
	{
		return bitmapFont == null ? null : bitmapFont.MatchSymbol(text, index, textLength);
	}

	// Reads a BBCode tag at text[index] ([b] [i] [u] [s] [sub] [sup] [c] and their closings, [url=...], [/url], [RRGGBB], [RRGGBBAA], [-]),
	// applies it to the style and colour stack, and moves index past it. False when no tag is there.
	public static bool ParseSymbol(string text, ref int index, BetterList<Color> colors, bool premultiply,
		ref int sub, ref bool bold, ref bool italic, ref bool underline, ref bool strike, ref bool ignoreColor)
	{
		if (index + 2 >= text.Length || text[index] != '[') return false;
		int end = text.IndexOf(']', index);
		if (end < 0) return false;
		string tag = text.Substring(index + 1, end - index - 1);
		bool close = tag.StartsWith("/");
		switch (close ? tag.Substring(1) : tag)
		{
			case "b": bold = !close; break;
			case "i": italic = !close; break;
			case "u": underline = !close; break;
			case "s": strike = !close; break;
			case "sub": sub = close ? 0 : 1; break;
			case "sup": sub = close ? 0 : 2; break;
			case "c": ignoreColor = !close; break;
			case "url": if (!close) return false; break;
			case "-": if (close) return false; if (colors != null && colors.Count > 1) colors.RemoveAt(colors.Count - 1); break;
			default:
				if (tag.StartsWith("url=")) break;
				uint rgba;
				if ((tag.Length != 6 && tag.Length != 8) || !uint.TryParse(tag, System.Globalization.NumberStyles.HexNumber, null, out rgba)) return false;
				if (tag.Length == 6) rgba = rgba << 8 | 0xff;
				var c = new Color((rgba >> 24) / 255f, (rgba >> 16 & 0xff) / 255f, (rgba >> 8 & 0xff) / 255f, (rgba & 0xff) / 255f);
				if (premultiply) { c.r *= c.a; c.g *= c.a; c.b *= c.a; }
				if (colors != null) colors.Add(c);
				break;
		}
		index = end + 1;
		return true;
	}
}
