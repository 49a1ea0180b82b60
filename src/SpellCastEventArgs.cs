/*
 * Event data carrying a cast Spell, stored unchanged in a public field.
 */
using System;

public class SpellCastEventArgs : EventArgs {

	public Spell spell;

	public SpellCastEventArgs(Spell s) {
		spell = s;
	}
}
