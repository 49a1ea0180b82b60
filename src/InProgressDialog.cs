/*
 * Shows a title and body text with an optional cancel button, and turns a wedge sprite by -45
 * degrees about z every animLength seconds as a busy indicator.
 */
using UnityEngine;

public class InProgressDialog : ELNERO_MonoBehaviour 
{
    public ELNERO_UILabel titleLabel;
	public ELNERO_UILabel bodyLabel;
    public UISprite movingWedge;
	
	public ELNERO_UIButton cancelBtn;
	
	public void Init(string title, string bodyTxt, bool showCancelBtn = false)
	{
        titleLabel.text = title;
		bodyLabel.text = bodyTxt;
		
		if(cancelBtn != null)
		{
			if(showCancelBtn)
			{
				cancelBtn.gameObject.SetActive(true);
			}
			else
			{
				cancelBtn.gameObject.SetActive(false);
			}
		}
	}
	
	float lastRotation = 0;
    public float animStartDelay = 0.2f;
    public float animLength = 1f;
    void Update()
    {
        // Zero means no step has been scheduled yet, so the first frame pushes the first turn to
        // animStartDelay plus animLength later: 1.2 s with the defaults.
        if (lastRotation == 0)
            lastRotation = Time.time + animStartDelay;
        else if ((Time.time - lastRotation) > animLength)
        {
            movingWedge.transform.Rotate(0, 0, -45);
            lastRotation = Time.time;
        }
    }
}
