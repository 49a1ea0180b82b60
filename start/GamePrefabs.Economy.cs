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
			GameObject workshop = Entity<Building>(Asset(WORKSHOP_PREFAB), Asset(CLIPS).GetComponent<tk2dSpriteAnimation>());
			workshop.AddComponent<BuildingController>();
			workshop.AddComponent<WorkerBuilding>();
			GameObject busy = Child(workshop, "WorkshopVisuals");
			busy.AddComponent<MeshRenderer>();
			busy.AddComponent<tk2dSprite>();
			busy.AddComponent<ELNERO_Sprite>();
			busy.AddComponent<BuildingAnimatorWorkshopSubordinate>();

			// The unit card of the training and upgrade panels: a tap on it reaches its click, and its sprites draw from the
			// icon atlas, whose grey copy shows a card that cannot be used.
			GameObject card = Asset(GUIUnitCard.UNIT_CARD_PREFAB);
			card.AddComponent<BoxCollider>();
			UIAtlas icons = Asset("UnitIconAtlas").GetComponent<UIAtlas>();
			icons.spriteMaterial = new Material(Shader.Find("Unlit/Transparent Colored"));
			foreach (UISprite sprite in card.GetComponentsInChildren<UISprite>(true)) {
				sprite.atlas = icons;
			}
		}
	}
}
