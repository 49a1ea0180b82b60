// HTML engine stand-in: NGUIHTML lays its HTML text into a child NGUI label, turning the tags it knows (font color, b, i, u, s, br, p) into NGUI markup and dropping the rest.
using System.Net;
using System.Text.RegularExpressions;
using UnityEngine;

public class NGUIHTML : MonoBehaviour
{
	public int maxLineWidth;

	private string text = string.Empty;
	private UILabel label;

	public string html
	{
		get { return text; }
		set
		{
			text = value ?? string.Empty;
			if (label == null) {
				label = NGUITools.AddChild(gameObject).AddComponent<UILabel>();
			}
			label.width = maxLineWidth;
			label.text = ToMarkup(text);
		}
	}

	private static string ToMarkup(string source)
	{
		string collapsed = Regex.Replace(source, @"\s+", " ");
		string markup = Regex.Replace(collapsed, @"<\s*(/?)\s*(\w+)([^>]*)>", match => {
			bool closing = match.Groups[1].Value == "/";
			string tag = match.Groups[2].Value.ToLowerInvariant();
			switch (tag) {
			case "br":
				return "\n";
			case "p":
				return closing ? "\n" : string.Empty;
			case "b":
			case "i":
			case "u":
			case "s":
				return closing ? "[/" + tag + "]" : "[" + tag + "]";
			case "font":
				if (closing) {
					return "[-]";
				}
				Match color = Regex.Match(match.Groups[3].Value, @"color\s*=\s*[""']?#([0-9a-fA-F]{6})");
				return color.Success ? "[" + color.Groups[1].Value + "]" : string.Empty;
			default:
				return string.Empty;
			}
		});
		return WebUtility.HtmlDecode(markup).Trim();
	}
}
