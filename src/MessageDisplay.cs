/*
 * Shows short stacked on-screen messages. AddMessage first trims the oldest labels, then moves the
 * remaining ones up by their height. It then spawns a new label, styles it and its shadow, and
 * starts a tween that fades alpha to zero after a three-second delay over one second. DoneTween
 * then removes and destroys the label. The cap depends on whether the game is in the
 * realm-building state.
 */
using UnityEngine;

public class MessageDisplay : Singleton<MessageDisplay>
{
    const float fadedelay = 3.0f;
    const float fadeduration = 1.0f;

    public string MessagePrefab;

    GoTweenConfig config;


    // Maximum number of messages in queue
    public int RealmQueueLength = 5;

    public int BattleQueueLength = 1;


    ELNERO_List<ELNERO_UILabel> messageQueue = new ELNERO_List<ELNERO_UILabel>();

    // No Message style definition, assume this
    public string defaultStyle = "text.medium"; 
    public string defaultShadowStyle = "text.medium.shadow";
    public string defaultStyleColor = "color.text.red";

    void Start()
    {
        // One config is shared by every tween, so Start must run before the first AddMessage.
        config = new GoTweenConfig().floatProp("alpha", 0.0f).setDelay(fadedelay);
    }


    public void AddMessage(string text, int max = -1, string styleName = null, string styleShadowName = null, string styleColor = null)
    {
        bool inRealm = Singleton<GameManager>.Instance.CurrentState == GameData.GameStates.tilemap_base_building;
        int queueLength = inRealm ? RealmQueueLength : BattleQueueLength;

        // An explicit max is used only when it is between 1 and RealmQueueLength. For example, a
        // max of 3 in battle gives 3, while 8 with a realm length of 5 is ignored.
        if (max != -1 && max > 0 && max <= RealmQueueLength)
        {
            queueLength = max;
        }


        // Trims the queue to queueLength minus one, so it holds at most queueLength after the add.
        // With a length of 1 it empties completely.
        while (messageQueue.Count > queueLength - 1)
        {
            ELNERO_UILabel message = messageQueue[0];

            messageQueue.RemoveAt(0);

            if (message != null)
            {
                // The tween is killed first so that DoneTween never runs for a destroyed label.
                Go.killAllTweensWithTarget(message);
                Destroy(message.gameObject);
            }
        }

        for (int m = 0; m < messageQueue.Count; m++)
        {
            // Older messages move up by one label height to make room at the anchor.
            messageQueue[m].transform.localPosition += Vector3.up * messageQueue[m].height;
        }

        GameObject go = Singleton<ObjectManager>.Instance.GetObject(MessagePrefab);
        go.transform.parent = gameObject.transform;
        go.transform.LocalPRSReset();


        ELNERO_UILabel label = go.GetComponent<ELNERO_UILabel>();
        ELNERO_UILabel shadow = label.GetShadow();
        if (!string.IsNullOrEmpty(styleName)) {
            label.SetStyle(styleName);
            if (shadow != null)
            {
                // With a custom style, the shadow uses styleShadowName.
                shadow.SetStyle(styleShadowName);
            }
        }
        else {
            label.SetStyle(defaultStyle);
            if (shadow != null)
            {
                shadow.SetStyle(defaultShadowStyle);
            }
        }

        messageQueue.Add(label);

        // This sets the text on every label under the object, the shadow included.
        ELNERO_UILabel[] children = go.GetComponentsInChildren<ELNERO_UILabel>();
        for (int i = 0; i < children.Length; i++)
        {
            children[i].text = text;
        }

        if (!string.IsNullOrEmpty(styleColor))
        {
            label.SetStyleColor(styleColor);
            if (shadow != null)
            {
                shadow.SetStyleColor(styleColor);
            }
        }
        else
        {
            label.SetStyleColor(defaultStyleColor);
            if (shadow != null)
            {
                shadow.SetStyleColor(defaultStyleColor);
            }
        }

        // Ensure label is on

        Color c2 = label.color;
        // Alpha is reset to 1 so that every fade starts from fully visible.
        c2.a = 1.0f;
        label.color = c2;

        GoTween tween = new GoTween(label, fadeduration, config, DoneTween);

        Go.addTween(tween);
    }

    void DoneTween(AbstractGoTween tween)
    {
        // The tween target is the label. It leaves the queue before its object is destroyed.
        ELNERO_UILabel obj = (tween as GoTween).target as ELNERO_UILabel;

        messageQueue.Remove(obj);

        Destroy(obj.gameObject);
    }
}
