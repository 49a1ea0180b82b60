/*
 * Daily bonus crystal that flies in, reveals itself and can be collected once. Start is a
 * coroutine: it hides the crystal, flies a pooled projectile from ProjectileStartPosition to the
 * crystal along a curved path, returns the projectile to the pool, then shows a random sprite and
 * a spawn effect. ProjectileStartPosition must be set before Start runs, because the flight reads
 * it at once. OnClick runs the collection effects and hands the crystal to DailyBonusManager.
 * OnDestroy returns the projectile to the pool if the object is destroyed mid-flight.
 */
using UnityEngine;
using System.Collections;

using GarleVel.Utils;

[RequireComponent(typeof(tk2dBaseSprite))]
public class DailyBonusCrystal : ELNERO_MonoBehaviour 
{
	public string CollectEffectName = "prefab_crystal_collect";
	public	string		SpawnEffectName = "HitFX_Crystal";

	public string		ProjectilePrefabName = "projectile_crystal";
	[HideInInspector]
	public Vector3		ProjectileStartPosition;
	const float ProjectileSpeed = 400.0f;
	private GameObject 	projectile;

	[HideInInspector]
	public int CrystalValue = 1;

	#region Sprites
	public string[] PossibleSpriteNames;

	private tk2dBaseSprite _sprite = null;
	private tk2dBaseSprite Sprite
	{
		get
		{
			if (_sprite == null)
			{
				_sprite = this.GetComponent<tk2dBaseSprite>();
			}
			return _sprite;
		}
	}
	#endregion

	[HideInInspector]
	public bool collected = false;

	//Fly into place spawn crystals
	public IEnumerator Start()
	{
		//hide the sprite
		this.GetComponent<Renderer>().enabled = false;
		// The first child is hidden together with the renderer and shown again once the flight
		// ends.
		this.transform.GetChild(0).gameObject.SetActive(false);

		projectile = Singleton<ObjectManager>.Instance.GetObject(ProjectilePrefabName);

		projectile.transform.position = this.ProjectileStartPosition;

		float startTime = Time.time;
		// Flight time uses the squared distance, so a 40-unit gap gives 1600 / 400 = 4 seconds,
		// and time grows with the square of the distance.
		float flightTime = (this.ProjectileStartPosition - this.transform.position).sqrMagnitude / ProjectileSpeed;
		Vector3 startAngle = (this.ProjectileStartPosition - this.transform.position).normalized;
		// Turning the direction 30 degrees about the z axis makes the control point bend the path
		// instead of following a straight line.
		startAngle = Quaternion.AngleAxis(30f, new Vector3(0, 0, 1)) * startAngle;
		Vector3 angle_point = ProjectileBasic.determineMiddlePoint(ProjectileStartPosition, startAngle, this.transform.position);
		Vector3 mid_point = ProjectileStartPosition + (this.transform.position - ProjectileStartPosition) / 2;
		// Mirrors angle_point through the midpoint, and the higher of the two is kept so the arc
		// always bows upward.
		Vector3 angle_point_2 = mid_point - (angle_point - mid_point);
		if (angle_point.y < angle_point_2.y)
		{
			angle_point = angle_point_2;
		}

		while (Time.time < startTime + flightTime)
		{
			// t goes from 0 toward 1 over flightTime.
			float t = (Time.time - startTime) / flightTime;
			projectile.transform.position = MathHelperUtils.QuadraticBezierCurve(ProjectileStartPosition, angle_point, this.transform.position, t);
			// Pointing the projectile's up along the curve tangent aims it in its direction of
			// travel.
			projectile.transform.up = MathHelperUtils.QuadraticBezierCurveTangent(ProjectileStartPosition, angle_point, this.transform.position, t);
			yield return null;
		}

		Singleton<ObjectManager>.Instance.ReturnObject(projectile);
		// Clearing the field keeps OnDestroy from returning the same pooled object a second time.
		projectile = null;

		//Play the final crystal effect and show the background
		this.GetComponent<Renderer>().enabled = true;
		this.transform.GetChild(0).gameObject.SetActive(true);

		//Setup the crystal sprite
		Sprite.SetSprite(this.PossibleSpriteNames[UnityEngine.Random.Range(0, PossibleSpriteNames.Length)]);
		Sprite.SortingOrder = TileMap.MIN_SORTING_ORDER + 8;

		GameObject spawnEffect = Singleton<ObjectManager>.Instance.GetObject(SpawnEffectName);
		spawnEffect.transform.position = this.transform.position;
	}

	public void OnClick()
	{
		//Already collected
		if (collected)
		{
			return;
		}
		// The flag is set before the effects run, so repeated clicks reach the manager only once.
		collected = true;

		PlayCollectionEffect();
		this.Collect();
	}

	#region Collection Processing
	public void PlayCollectionEffect()
	{
		SoundManager.PlaySoundAndForget ("RV_Resource_Collection_Crystal");

		GameObject collectEffect = Singleton<ObjectManager>.Instance.GetObject(this.CollectEffectName);
		collectEffect.transform.position = this.transform.position;
		GameObject hudPopupObj = Singleton<ObjectManager>.Instance.GetObject(Singleton<Tweakables>.Instance.HUDPopup.amountCollectedObject);
		hudPopupObj.transform.position = this.transform.position;
		
		HUDResourcesCollected hudPopup = hudPopupObj.GetComponent<HUDResourcesCollected>();
		hudPopup.resource = GameData.ResourceCurrency.CRYSTAL;
		hudPopup.amount = this.CrystalValue;
		hudPopup.Reset();
	}

	public void Collect()
	{
		DailyBonusManager.Instance.CollectClump(this);
	}
	#endregion

	#region Destroy Processing
	void OnDestroy()
	{
		// Non-null only while the flight coroutine is still running.
		if (projectile != null)
		{
			Singleton<ObjectManager>.Instance.ReturnObject(projectile);
			projectile = null;
		}
	}
	#endregion
}
