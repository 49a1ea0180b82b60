/*
 * Builds a building ability from a data dictionary through the base ability template and exposes
 * its float attribute at index 1 as the charge reduction.
 */
using System.Collections;
using System.Collections.Generic;
using LitJson;
using GarleVel.Utils;
using UnityEngine;

namespace GameData
{
	/// <summary>
	/// A modified ability template for buildings.
	/// </summary>
	public class BuildingAbilityTemplate : AbilityTemplate
	{
		public BuildingAbilityTemplate ( IDictionary<string, object> data ) : base( data )
		{

		}

		public float ChargeReduction {
			get { return FloatAttributeByIndex(1); }
		}

	}
}
