/*
 * Shows a voting share on a label: setting votePercent stores the fraction and rewrites the text
 * from a localized template.
 */
using UnityEngine;
using GameData;

public class HexSpriteVotingProgress : MonoBehaviour
{
    private float mVotingPercent;

    public ELNERO_UILabel text;

    public float votePercent 
    { 
        get
        {
            return mVotingPercent;
        }
        set
        {
            mVotingPercent = value;
            string templateString = LanguageManager.TryAndGetLocString("battlegrounds.voting", "Voting\n{0}%");
            // Expects a fraction from 0 to 1; 0.456 shows as 45 because the cast truncates.
            int percent = (int)(mVotingPercent * 100);
            string percentString = string.Format(templateString, percent);
            text.text = percentString;
        }
    }
}
