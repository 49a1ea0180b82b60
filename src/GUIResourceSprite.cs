/*
 * Shows the icon for a chosen resource currency as an NGUI sprite. The mapping from currency to
 * sprite name and proportions sits in one static table, built when the type is first used. Each
 * update compares the serialized currency with the last one applied, and only on a change does it
 * look the currency up, set the sprite name and rescale height from width. Because it runs in edit
 * mode, changing the field in the inspector refreshes the icon there too.
 */
using System.Collections.Generic;
using GameData;
using UnityEngine;

[ExecuteInEditMode]
public class GUIResourceSprite : UISprite
{
    [SerializeField]
    private ResourceCurrency mResource = ResourceCurrency.GOLD;

    private static Dictionary<ResourceCurrency, GUIUpdateResourceBar.ResourceIconInfo> resourceSpriteInfo;
    private ResourceCurrency oldResource;

    public ResourceCurrency resource
    {
        get
        {
            return this.mResource;
        }
        set
        {
            this.mResource = value;
        }
    }

    protected override void OnUpdate()
    {
        if (this.mResource != this.oldResource)
        {
            this.oldResource = this.mResource;
            if (resourceSpriteInfo.ContainsKey(this.mResource))
            {
                GUIUpdateResourceBar.ResourceIconInfo resourceIconInfo = resourceSpriteInfo[this.mResource];
                this.spriteName = resourceIconInfo.spriteName;
                // Height follows width by the entry's y:x ratio; for example a position of (50,
                // 100) with a width of 40 gives a ratio of 2 and a height of 80.
                float num = resourceIconInfo.position.y / resourceIconInfo.position.x;
                this.height = (int)(this.width * num);
            }
            else
            {
                Debug.LogWarning("Add an entry for " + this.resource);
                this.spriteName = string.Empty;
            }
        }
        base.OnUpdate();
    }

    static GUIResourceSprite()
    {
        GUIResourceSprite.resourceSpriteInfo = new Dictionary<ResourceCurrency, GUIUpdateResourceBar.ResourceIconInfo>(4, ResourceCurrencyComparer.Comparer);
        GUIResourceSprite.resourceSpriteInfo.Add(ResourceCurrency.GOLD, new GUIUpdateResourceBar.ResourceIconInfo(ResourceCurrency.GOLD, "Bar_Gold", 64f, 64f, 0f));
        GUIResourceSprite.resourceSpriteInfo.Add(ResourceCurrency.IRONITE, new GUIUpdateResourceBar.ResourceIconInfo(ResourceCurrency.IRONITE, "Bar_Ironite", 64f, 64f, 0f));
        GUIResourceSprite.resourceSpriteInfo.Add(ResourceCurrency.CRYSTAL, new GUIUpdateResourceBar.ResourceIconInfo(ResourceCurrency.CRYSTAL, "Bar_Crystal", 54f, 75f, 0f));
        GUIResourceSprite.resourceSpriteInfo.Add(ResourceCurrency.CASH, new GUIUpdateResourceBar.ResourceIconInfo(ResourceCurrency.CASH, string.Empty, 64f, 64f, 0f));
    }
}
