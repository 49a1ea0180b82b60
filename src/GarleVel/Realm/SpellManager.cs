/*
 * Keeps a realm's spells in its own list alongside realm.data.spellInstances, and adds a spell
 * only when the realm's academy building has a free slot at its current level. The academy is
 * found by the "academy" tag at construction, and looked up again on AddSpell if it was missing.
 * Adds and removes update both lists and mark the realm dirty at high priority.
 */
using System.Collections.Generic;
using UnityEngine;

using GameData;

namespace GarleVel.Realm
{
	/// <summary>
	/// This class handles managing the spells held by a realm's magic academy.
	/// </summary>
	public class SpellManager
	{	
		private Realm realm;
		/// <summary>
		/// First building tagged "academy"; null until one exists, and its level decides how many
		/// spells fit.
		/// </summary>
		private BuildingInstance academy;
		private List<SpellInstance> spells = new List<SpellInstance>();
		
		//	===========================================
		/// <summary>
		/// Creates a new spell manager class.
		/// </summary>
		/// <param name="owner">The realm that owns the spells.</param>
		/// <param name="Spells">List of spell instances to manage.</param>
		public SpellManager(Realm owner, List<SpellInstance> Spells)
		{
			// Must be set before FindAcademy, which reads realm.BuildingManager.
			this.realm = owner;
			this.FindAcademy();
			// Copies the passed list, so later changes to it don't reach this manager; AddSpell
			// and RemoveSpell keep this copy and realm.data.spellInstances in step themselves.
			this.spells = new List<SpellInstance>(Spells);
		}

		private void FindAcademy()
		{
			IList<BuildingInstance> instances = realm.BuildingManager.GetBuildingsWithTag("academy");
			if( instances.Count > 0 ) {
				if( instances.Count > 1 ) {
					Debug.LogWarning("More than one Magic Academy found. Using first");
				}
				this.academy = instances[0];
			}
		}

		/// <summary>
		/// Returns the internal list itself, whose Count is what AddSpell checks against the slot
		/// limit.
		/// </summary>
		public IList<SpellInstance> FindAllSpells() {
			return this.spells;
		}

		public IList<SpellInstance> FindAllSpells(SpellTemplate template) {
			return this.spells.FindAll(delegate(SpellInstance s) { 
				// Matches by template id, so distinct template objects with the same id count as
				// the same spell.
				return s.template.id == template.id;
			});
		}

		public void AddSpell(SpellTemplate template) {
			if( academy == null ) FindAcademy();

			if( academy == null ) {
				Debug.LogError("Can't add spell: No magic academy in realm");
				return;
			}

			// With, say, 3 slots at the academy's level and 3 spells already held, the add below
			// is ignored with a warning.
			int num_slots = academy.template.GetAvailableSpellSlots(academy.level);

			int num_spells = this.FindAllSpells().Count;
			if( num_spells >= num_slots ) {
				Debug.LogWarning("Ignoring. No room for spell: " + template.name);
				return;
			}

			// The new spell takes the realm's research level for this template, which is 1 when
			// nothing is recorded.
			int level = realm.TechnologyManager.GetResearchLevel<SpellTemplate>(template);
			SpellInstance spell = new SpellInstance(template, level);

			realm.data.spellInstances.Add(spell);		
			this.spells.Add(spell);

			realm.MarkDirty(this, RealmChangedEventArgs.Priority.High);
		}

		public void RemoveSpell(SpellInstance spell) {
			// The realm data removal runs only if the local removal succeeded, and the realm is
			// marked dirty only when both succeed.
			if( !this.spells.Remove(spell) || !realm.data.spellInstances.Remove(spell) ) {
				Debug.LogWarning("Unable to remove spell instance: " + spell.template.id + "." + spell.id);
			}else {
				realm.MarkDirty(this, RealmChangedEventArgs.Priority.High);
			}
		}

	}
}
