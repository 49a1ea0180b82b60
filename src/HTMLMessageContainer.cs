/*
 * Renders a message string as HTML inside an NGUI widget and can resize that widget to fit the
 * rendered content. The message setter passes text to the renderer only after Start has found it;
 * text set earlier is kept in _message and applied in Start. When the static flag is false, Start
 * registers a rendering device, tied to the parent UI root, with the HTML engine.
 */
using UnityEngine;

public class HTMLMessageContainer : ELNERO_MonoBehaviour
{
	private const string demoHtml = @"
<font color=""#6f4c2a"">
Lorem ipsum <b>dolor sit</b> amet, consectetur adipiscing elit. 
Mauris venenatis, nibh at tempus commodo, dolor nisi feugiat lacus, 
a viverra tellus risus sit amet leo. Aenean non massa nisl, 
id pretium turpis. </font>";

	private static bool htmlInitialized = false;
	
	private string _message = string.Empty;
	public string message
	{
		get{ return _message; }
		set
		{
			if(html != null)
			{
				html.html = value;
			}
			_message = value;
		}
	}
	public UIWidget htmlTargetArea;

	private NGUIHTML html;

	private void Start ()
	{
		if(!htmlInitialized)
		{
			HTMLEngine.HtEngine.DefaultFontFace = "text.medium";
			HTMLEngine.NGUI.NGUIDevice ngd = new HTMLEngine.NGUI.NGUIDevice();
			ngd.NGUIRoot = this.gameObject.GetComponentInParent<UIRoot>();
			HTMLEngine.HtEngine.RegisterDevice(ngd);
		}
		
		html = htmlTargetArea.gameObject.GetComponent<NGUIHTML>();
		// The wrap width follows the target widget's width.
		html.maxLineWidth = htmlTargetArea.width;
		html.html = _message;
	}

	public void FitContent()
	{
		//Temporarily turn this off while we calculate widget height so bounds is correct
		htmlTargetArea.enabled = false;
		Bounds widgetBounds = NGUIMath.CalculateRelativeWidgetBounds(htmlTargetArea.transform, false);
		htmlTargetArea.enabled = true;
		float calculatedHeight = widgetBounds.size.y;
		// The height comes from the measured bounds, and local y becomes half of it, so a height
		// of 120 gives y = 60. The two-argument Vector3 sets z to 0.
		htmlTargetArea.height = (int)calculatedHeight;
		htmlTargetArea.transform.localPosition = new Vector3(htmlTargetArea.transform.localPosition.x, calculatedHeight / 2);
	}
	
	public int GetHeight()
	{
		return htmlTargetArea.height;
	}
}
