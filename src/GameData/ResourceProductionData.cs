/*
 * Holds a building's resource production rates per second, converted from the per-hour values in
 * the data, for example 3600 gold per hour becomes 1 per second. Encode multiplies the rates back,
 * so the written values are per hour again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using GarleVel.Utils;
using UnityEngine;

namespace GameData
{
	[System.Serializable]
	public class ResourceProductionData : DictionaryEncodable
	{
		private const float PER_HOUR = 60 * 60;

		public float ironiteRate;
		public float goldRate;
		public float crystalRate;

		public ResourceProductionData ()
		{
		}

		public ResourceProductionData (IDictionary<string, object> data)
		{
			ironiteRate = DataAccessHelper.GetFloat ("ironiteRate", data) / PER_HOUR;
			goldRate = DataAccessHelper.GetFloat ("goldRate", data) / PER_HOUR;
			crystalRate = DataAccessHelper.GetFloat ("crystalRate", data) / PER_HOUR;
		}

		public IDictionary<string, object> Encode()
		{
			IDictionary<string, object> result = new Dictionary<string, object> ();

			result ["ironiteRate"] = ironiteRate * PER_HOUR;
			result ["goldRate"] = goldRate * PER_HOUR;
			result ["crystalRate"] = crystalRate * PER_HOUR;

			return result;
		}
	}
}
