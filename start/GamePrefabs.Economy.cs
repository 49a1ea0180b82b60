using UnityEngine;

namespace GameStart
{
	/// <summary>The economy part of the prefabs: the workshop, whose workers build and upgrade the realm's buildings.</summary>
	public static partial class GamePrefabs
	{
		/// <summary>The prefab of the workshops' template (human_workshop).</summary>
		public const string WORKSHOP_PREFAB = "Workshop";

		static partial void EconomyPrefabs()
		{
			// A building that lends one worker to each construction or upgrade; its busy sprite blinks while the worker is out.
			GameObject workshop = BuildingPrefab(Asset(WORKSHOP_PREFAB), Asset(CLIPS).GetComponent<tk2dSpriteAnimation>());
			workshop.AddComponent<WorkerBuilding>();
			GameObject busy = Child(workshop, "WorkshopVisuals");
			busy.AddComponent<MeshRenderer>();
			busy.AddComponent<tk2dSprite>();
			busy.AddComponent<ELNERO_Sprite>();
			busy.AddComponent<BuildingAnimatorWorkshopSubordinate>();

			// The unit card of the training and upgrade panels: a tap on the card reaches its click, one on its info button
			// (in its corner) the card's info handler.
			GameObject card = Asset(GUIUnitCard.UNIT_CARD_PREFAB);
			GUIUnitCard unitCard = card.GetComponent<GUIUnitCard>();
			card.AddComponent<BoxCollider>().size = new Vector3(90f, 110f, 1f);
			// A drag on the card moves the list it lies in.
			card.AddComponent<UIDragScrollView>();
			unitCard.infoButton.transform.localPosition = new Vector3(35f, 45f, 0f);
			Tappable(unitCard.infoButton.gameObject, unitCard, "OnInfoButtonClick").GetComponent<BoxCollider>().size = new Vector3(20f, 20f, 1f);
		}
	}
}
