/*
 * Accumulates a mine's output of one currency over wall-clock time and moves whole units into the
 * building's store. The constructor credits production since the building's lastActionTime, and
 * each Collect call adds rate times elapsed seconds plus extra from mine-yield buffs overlapping
 * that interval, carrying the fractional remainder in production. The rate is the base rate times
 * a player buff that UpdateProductionBuff refreshes.
 */
using System;
using GameData;
using UnityEngine;
using GarleVel;

public class Collector {
	private BuildingInstance mine;
	private float baseProductionRatePerSecond;
	private float productionBuff = 1f;
	private ResourceCurrency resource;
	private float production;
	private DateTime lastUpdate;
		
	public Collector(BuildingInstance collector, ResourceCurrency res) {
		this.mine = collector;
		this.resource = res;
		this.baseProductionRatePerSecond = collector.ProductionRate(resource);
		this.productionBuff = GetProductionBuff(res);
		this.lastUpdate = DateTime.UtcNow;
		if (this.mine.lastActionTime != null) {
			TimeSpan ts = DateTime.UtcNow - (DateTime)this.mine.lastActionTime;
			// Catch-up for time away: for example 600 seconds at 0.5 per second gives 300 pending
			// units. A negative span, with lastActionTime in the future, resets the timestamp to
			// now instead.
			this.production = (float)ts.TotalSeconds * this.productionRatePerSecond;
			if (this.production >= 0f) {
				MoveProductionToStorage();
			} else {
				this.production = 0f;
				this.mine.lastActionTime = this.lastUpdate;
			}
		}
	}

	private float productionRatePerSecond {
		get {
			return this.baseProductionRatePerSecond * this.productionBuff;
		}
	}

	public ResourceCurrency Resource {
		get {
			return this.resource;
		}
	}

	public BuildingInstance collector {
		get {
			return this.mine;
		}
	}

	public void UpdateProductionBuff() {
		this.productionBuff = GetProductionBuff(this.resource);
	}

	private float GetProductionBuff(ResourceCurrency res) {
		if (PlayerDataManager.Instance != null) {
			return PlayerDataManager.Instance.GetProductionBuffForPlayer(res);
		}

		return 1f;
	}
		
	private void MoveProductionToStorage() {
		// Only amounts above 1 are stored, and just the whole part moves; 7.6 stores 7 and keeps
		// 0.6. If the store would overflow, only the free space is added and the rest of the
		// pending amount is dropped.
		if (this.production > 1f) {
			int productionToStore = (int)this.production;
			int storeCapacity = this.mine.GetStorageCapacity(this.resource);
			int storeUsed = this.mine.GetStoredAmount(this.resource);
			if (storeUsed+productionToStore <= storeCapacity) {
				this.mine.AddToStore(this.resource, productionToStore);
				this.production -= productionToStore;
			} else {
				int available = storeCapacity-storeUsed;
				this.mine.AddToStore(this.resource, available);
				this.production = 0;
			}
		} else if (this.production < 0f) {
			Debug.LogError("Tried to store negative production ("+production.ToString("F3")+") from "+mine.template.name+mine.id);
		}
		// The timestamp is refreshed even when nothing was stored, so a later catch-up in the
		// constructor starts from here.
		this.mine.lastActionTime = DateTime.UtcNow;		
	}
	
	public void Collect() {
		// A stopped or full mine accrues nothing: lastUpdate is still advanced, so that idle time
		// is never credited later.
		if (mine == null || this.mine.status != BuildingInstance.Status.Operating || this.mine.IsStorageFull(this.resource)) {
			if (Debug.isDebugBuild && !Singleton<FUXManager>.Exists() && mine != null && !this.mine.IsStorageFull(this.resource)) {
				Singleton<MessageDisplay>.Instance.AddMessage(mine.template.name + "." + mine.id + " not producing. Status: " + mine.status);
			}
			this.lastUpdate = DateTime.UtcNow;
			return;
		}
		DateTime now = DateTime.UtcNow;
		TimeSpan ts = now - this.lastUpdate;
		this.production += this.productionRatePerSecond * (float)ts.TotalSeconds;

		// Add extra production for mine yield buffs active during the elapsed interval
		float extraProduction = 0;
		ELNERO_List<GarleVel.Realm.BuffBuildingManager.BuffData> buffs =
			Singleton<GameManager>.Instance.CurrentRealm.BuffBuildingManager.GetBuffsForBuilding(this.collector);
		for (int i = 0; i < buffs.Count; i++) {
			if (buffs[i].BuffType == BuffBuildingType.MINE_YIELD) {
				// Buff time is the overlap of the buff window with this interval; with a
				// 600-second interval and a buff ending 240 seconds in, 240 seconds are credited
				// at rate times BuffAmount.
				DateTime startTime = this.lastUpdate > buffs[i].BuildingStartTime ? this.lastUpdate : buffs[i].BuildingStartTime;
				DateTime endTime = now < buffs[i].BuildingEndTime ? now : buffs[i].BuildingEndTime;
				TimeSpan tsBuff = endTime-startTime;
				if (startTime < endTime) {
					extraProduction += this.productionRatePerSecond * (float)tsBuff.TotalSeconds * buffs[i].BuffAmount;
				}
			}
		}
		this.production += extraProduction;
				
		this.lastUpdate = now;
		if (this.production >= 0f) {
			MoveProductionToStorage();
		}
	}
	
	public int SecondsUntilFull() {
		int storeCapacity = this.mine.GetStorageCapacity(this.resource);
		int storeUsed = this.mine.GetStoredAmount(this.resource);
		// Counts the capacity left after the amount already in storage, minus the uncommitted
		// fraction.
		int production = Mathf.CeilToInt(storeCapacity-storeUsed-this.production);
		float seconds = production/this.productionRatePerSecond;
		return Mathf.CeilToInt(seconds);
	}
}
