/*
 * Shared base for leaderboard rows, handling rank, name, faction icon, background choice and a
 * downloaded player avatar. The CurrentRealm and PlayerOwned setters store their flag and call
 * virtual hooks that subclasses extend. Reset greys nothing out, hides the row and sets both flags
 * to false through those setters. SetPlayerIconFromUrl downloads an image, crops its centre to the
 * icon's aspect ratio, and shows it on a UITexture added to the icon's object. The card keeps one
 * cropped texture at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GUILeaderboardCardBase : ELNERO_MonoBehaviour
{
    public UISprite factionIcon;
    public ELNERO_UILabel rankLabel;
    public ELNERO_UILabel nameLabel;
    public ELNERO_UILabel DefensePointsLabel;
    public ELNERO_UILabel OffensePointsLabel;
    public ELNERO_UILabel TotalPointsLabel;

    public UISprite playerIcon;
    public ELNERO_UIButton contextMenuButton;

    public UISprite backgroundSprite;
    public UISprite userBackgroundSprite;

    /// <summary>
    /// These are only changed through the properties below, so the virtual hooks run on every
    /// change.
    /// </summary>
    private bool currentRealm = false;
    private bool playerOwned = false;

    [HideInInspector]
    public string realmId;
    protected string playerName;
    private Texture2D croppedIcon;

    public bool CurrentRealm
    {
        get => currentRealm;
        set
        {
            currentRealm = value;
            SetCurrentRealm(value);
        }
    }

    public bool PlayerOwned
    {
        get => playerOwned;
        set
        {
            playerOwned = value;
            SetPlayerOwned(value);
        }
    }

    public string PlayerName
    {
        get => playerName;
        set
        {
            playerName = value;
            nameLabel.text = value;
        }
    }

    public virtual void Reset()
    {
        backgroundSprite.SetGreyedOut(false);
        userBackgroundSprite.SetGreyedOut(false);
        // Both flags are set after the row is deactivated and go through the properties, so the
        // subclass overrides also run during Reset.
        gameObject.SetActive(false);            
        PlayerOwned = false;
        CurrentRealm = false;
    }

    protected virtual void SetCurrentRealm(bool currentRealm)
    {
        contextMenuButton.gameObject.SetActive(!currentRealm);
    }

    protected virtual void SetPlayerOwned(bool owned)
    {
        // Exactly one of the two backgrounds is active afterwards.
        userBackgroundSprite.gameObject.SetActive(owned);
        backgroundSprite.gameObject.SetActive(!owned);
    }

    public void setFaction(GameData.Faction faction)
    {
        // Only dwarves, humans and tegu have their own icon keys. Any other faction uses the
        // "empty" key.
        switch (faction)
        {
            case GameData.Faction.DWARVES:
                factionIcon.spriteName = GameData.IconMappings.GetIcon("faction_dwarf");
                break;

            case GameData.Faction.HUMANS:
                factionIcon.spriteName = GameData.IconMappings.GetIcon("faction_human");
                break;

            case GameData.Faction.TEGU:
                factionIcon.spriteName = GameData.IconMappings.GetIcon("faction_tegu");
                break;

            default:
                factionIcon.spriteName = GameData.IconMappings.GetIcon("empty");
                break;
        }
    }

    public void SetRank(int rank)
    {
        // Formatted with group separators from the current culture, for example 1234567 becomes
        // "1,234,567" and 0 becomes "0".
        rankLabel.text = rank.ToString("#,##0");
    }

    public void SetGreyedOut(bool isGreyedOut)
    {
        // Only the background that is active in the hierarchy is greyed out, and nothing happens
        // when neither is active.
        if (backgroundSprite.gameObject.activeInHierarchy)
        {
            backgroundSprite.SetGreyedOut(isGreyedOut);
        }
        else if (userBackgroundSprite.gameObject.activeInHierarchy)
        {
            userBackgroundSprite.SetGreyedOut(isGreyedOut);
        }
    }

    public void SetPlayerIconFromUrl(string url)
    {
        // The coroutine is started by method name, so it can also be stopped by that name.
        StartCoroutine("downloadplayericon", url);
    }

    private IEnumerator downloadplayericon(string url)
    {
        using (WWW www = new WWW(url))
        {
            yield return www;

            // A download error skips all icon changes, so the sprite stays as it was.
            if (string.IsNullOrEmpty(www.error))
            {
                Texture2D tex = www.texture;
                if (tex != null)
                {
                    UITexture uitex = playerIcon.gameObject.AddMissingComponent<UITexture>();

                    var aspectRatio = playerIcon.aspectRatio;
                    int height, width;
                    // The crop matches the icon's aspect ratio (width over height) and stays
                    // within the texture. For example, a 100x50 icon has ratio 2, and a 256x256
                    // image gives width 100 and height 50, so the crop starts at x 78 and y 103,
                    // centred on the image.
                    if (playerIcon.height > playerIcon.width)
                    {
                        height = Mathf.Min(tex.height, playerIcon.height);
                        width = (int)(height * aspectRatio);
                    }
                    else
                    {
                        width = Math.Min(tex.width, playerIcon.width);
                        height = (int)(width / aspectRatio);
                    }
                    if (width > tex.width)
                    {
                        width = tex.width;
                        height = (int)(width / aspectRatio);
                    }
                    if (height > tex.height)
                    {
                        height = tex.height;
                        width = (int)(height * aspectRatio);
                    }

                    var x = (tex.width - width) / 2;
                    var y = (tex.height - height) / 2;

                    Texture2D newtex = new Texture2D(width, height, tex.format, false);
                    newtex.SetPixels(tex.GetPixels(x, y, width, height));
                    newtex.Apply();
                    // The full downloaded texture is destroyed once its pixels are copied.
                    Destroy(tex);

                    if (croppedIcon != null)
                    {
                        // The previous avatar is destroyed before it is replaced, so repeated
                        // calls keep only one cropped texture.
                        Destroy(croppedIcon);
                    }
                    croppedIcon = newtex;
                    uitex.mainTexture = newtex;
                    uitex.depth = playerIcon.depth;
                    // The texture takes the sprite's depth and size, so it draws in the same spot.
                    uitex.SetDimensions(playerIcon.width, playerIcon.height);
                }
            }
        }
    }
}
