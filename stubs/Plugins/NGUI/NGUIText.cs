// NGUI stand-in: NGUIText, text helpers (alignment values and stripping of [colour] and [b]-style markup).
using System.Text;

public static class NGUIText
{
	public enum Alignment
	{
		Automatic,
		Left,
		Center,
		Right,
		Justified,
	}

	/// <summary>Removes NGUI markup: [RRGGBB], [RRGGBBAA], [-], [b], [/b], [i], [/i], [u], [/u], [s], [/s], [c], [/c], [sub], [/sub], [sup], [/sup], [url=...], [/url].</summary>
	public static string StripSymbols(string text)
	{
		if (text == null) return null;
		StringBuilder sb = new StringBuilder(text.Length);
		int i = 0;
		while (i < text.Length) {
			if (text[i] == '[') {
				int close = text.IndexOf(']', i + 1);
				if (close > i && IsSymbol(text.Substring(i + 1, close - i - 1))) {
					i = close + 1;
					continue;
				}
			}
			sb.Append(text[i]);
			++i;
		}
		return sb.ToString();
	}

	static bool IsSymbol(string inner)
	{
		switch (inner) {
			case "-": case "b": case "/b": case "i": case "/i": case "u": case "/u": case "s": case "/s":
			case "c": case "/c": case "sub": case "/sub": case "sup": case "/sup": case "/url":
				return true;
		}
		if (inner.StartsWith("url=")) return true;
		if (inner.Length == 6 || inner.Length == 8) {
			for (int i = 0; i < inner.Length; ++i) {
				if (!System.Uri.IsHexDigit(inner[i])) return false;
			}
			return true;
		}
		return false;
	}
}
