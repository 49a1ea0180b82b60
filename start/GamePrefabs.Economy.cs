using UnityEngine;

namespace GameStart
{
	/// <summary>The economy part of the prefabs: the workshop, whose workers build and upgrade the realm's buildings.</summary>
	public static partial class GamePrefabs
	{
		/// <summary>The prefab of the workshops' template (hum_workshop).</summary>
		public const string WORKSHOP_PREFAB = "Workshop";

		static partial void EconomyPrefabs()
		{
			// A building that lends one worker to each construction or upgrade; its busy sprite blinks while the worker is out.
			GameObject workshop = BuildingPrefab(Asset(WORKSHOP_PREFAB), Asset(CLIPS).GetComponent<tk2dSpriteAnimation>());
			workshop.AddComponent<WorkerBuilding>();
			// Two building cells a side: the workers come and go through the edge around its footprint.
			Building building = workshop.GetComponent<Building>();
			building.TileSizeX = 2;
			building.TileSizeY = 2;
			GameObject busy = Child(workshop, "WorkshopVisuals");
			busy.AddComponent<MeshRenderer>();
			busy.AddComponent<tk2dSprite>();
			busy.AddComponent<ELNERO_Sprite>();
			busy.AddComponent<BuildingAnimatorWorkshopSubordinate>();

			// The unit card of the training and upgrade panels: a tap on the card reaches its click, one on its info button
			// (in its corner) the card's info handler; its sprites draw from the icon atlas, whose grey copy shows a card
			// that cannot be used.
			GameObject card = Asset(GUIUnitCard.UNIT_CARD_PREFAB);
			GUIUnitCard unitCard = card.GetComponent<GUIUnitCard>();
			card.AddComponent<BoxCollider>().size = new Vector3(90f, 110f, 1f);
			unitCard.infoButton.transform.localPosition = new Vector3(35f, 45f, 0f);
			Tappable(unitCard.infoButton.gameObject, unitCard, "OnInfoButtonClick").GetComponent<BoxCollider>().size = new Vector3(20f, 20f, 1f);
			UIAtlas icons = Asset("UnitIconAtlas").GetComponent<UIAtlas>();
			icons.spriteMaterial = new Material(Shader.Find("Unlit/Transparent Colored"));
			foreach (UISprite sprite in card.GetComponentsInChildren<UISprite>(true)) {
				sprite.atlas = icons;
			}
		}
	}
}
