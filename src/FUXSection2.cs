/*
 * Holds two Warband references and a flag for forcing the battle to end.
 */
using GarleVel.Battle;
using UnityEngine;

public partial class FUXSection2 : FUXSection
{
	private Warband orcwarband;

	private Warband bastionWarband;

	private bool forceEndBattle;
}
