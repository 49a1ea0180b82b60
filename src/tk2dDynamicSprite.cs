/*
 * Adds serialized collection and sprite names exposed through read/write properties; this class
 * never reads them itself, and Awake only forwards to the base.
 */
using UnityEngine;

public class tk2dDynamicSprite : tk2dSprite
{
	[SerializeField]
	private string collectionName;

	[SerializeField]
	private string spriteName;

	public string CollectionName
	{
		get
		{
			return collectionName;
		}
		set
		{
			collectionName = value;
		}
	}

	public string SpriteName
	{
		get
		{
			return spriteName;
		}
		set
		{
			spriteName = value;
		}
	}

	private void Awake()
	{
		base.Awake();
	}
}
