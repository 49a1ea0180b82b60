/*
 * Contract for unit factories: create a unit for an instance and team, and prime prototypes for a
 * realm or a template list as coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using GarleVel.Realm;
using UnityEngine;

namespace GameData
{
	public abstract class UnitFactory : GameItemFactory
	{
		public Transform emptyUnitPrefab;

		/// <summary>
		/// Debug flags that the subclass copies onto each unit it creates.
		/// </summary>
		public bool debugShowPath;

		public bool showDebugSightRadius;

		public abstract Unit CreateUnit(UnitInstance unitInstance, Team unitTeam);

		public abstract IEnumerator PrimeUnitFactoryForRealm(Realm realm);

		public abstract IEnumerator PrimeUnitFactory(IList<UnitTemplate> templates);
	}
}
