using UnityEngine;
using GameData;

/// <summary>
/// Represents a resource amount in the UI. Shows the amount of a Resource needed for a
/// purchase such as a building or upgrade. Changes colour depending on whether you can afford it.
/// </summary>
public class ELNERO_UIResourceLabel : ELNERO_UILabel
{
	//the cost specified on this label
	private ResourceCost cost = null;

	//The realm we're in.
	private GarleVel.Realm.Realm currentRealm = null;

	private bool canAfford = false;

	/// <summary>
	/// The cost the Amount and Resource represent. Set this value to
	/// change both the color and text value to the appropriate values.
	/// </summary>
	public ResourceCost Cost {
		get { 
			return cost; 
		}
		set {
			cost = value;
			// Text is refreshed before the colour so the label shows the new amount even when no
			// realm is known and the colour is left as it was.
			base.text = GarleVel.Utils.Text.FormatInteger (Amount, " ");
			SetColourFromResources ();
		}
	}

	/// <summary>
	/// The type of currency represented.
	/// </summary>
	public ResourceCurrency Resource {
		// Throws if Cost has never been set, since cost starts null; Amount has the same
		// precondition.
		get { return cost.resource; } 
	}

	/// <summary>
	/// The amount of resource the label is holding.
	/// </summary>
	public int Amount {
		get { return cost.cost; }
	}

	/// <summary>
	/// Are we are able to afford the cost represented.
	/// </summary>
	public bool CanAfford {
		get { return canAfford; }
	}

	public override string text {
		get { return base.text; }
		set {

			// Any caller that writes text directly ends up here, so a plain string only becomes a
			// cost if it parses as an integer.
			Debug.LogWarning ("Set Cost on ELNERO_UIResourceLable to allow it to do the right thing. Attempting to convert to int.");

			int parsedValue = -1;

			//try straight conversion first.- this returns false if there is a currency symbol in it.
			if (int.TryParse (value, out parsedValue)) {

				// Keeps the current resource and replaces only the amount; this needs Cost to be
				// set already.
				Cost = new ResourceCost (Cost.resource, parsedValue);
			} else {

				//try replacing spaces.
				string safeString = value.Replace (" ", string.Empty);
				// Handles text made by FormatInteger with a space separator, so "1 200" parses
				// back to 1200.
				if (int.TryParse (safeString, out parsedValue)) {

					Cost = new ResourceCost (Cost.resource, parsedValue);
				} else {

					//just set the text. no way to know which field it is....
					Debug.LogWarning (string.Format ("Can't convert '{0}' into an integer. Using anyway.", value));
					// The cost stays unchanged here, so the colour can disagree with the text that
					// is shown.
					base.text = value;
				}
			}
		}
	}

	/// <summary>
	/// Called when the object is enabled. Subscribe to currency updates.
	/// </summary>
	protected override void OnEnable() {

		// Subscribing before base.OnEnable means balance changes that arrive during enabling still
		// update the colour.
		Dispatcher.Subscribe<CurrencyBalanceChangeEventArg> (OnCurrencyChange);

		base.OnEnable ();

		//get the active realm.
		if (PlayerDataManager.Instance != null && PlayerDataManager.Instance.GetActiveRealm () != null) {

			currentRealm = PlayerDataManager.Instance.GetActiveRealm ();
		}

		// Without an active realm this does nothing, and the colour waits for the next matching
		// currency event.
		SetColourFromResources ();
	}

	/// <summary>
	/// Called when the object is disabled. Unsubscribe to currency updates.
	/// </summary>
	protected override void OnDisable() {

		Dispatcher.Unsubscribe<CurrencyBalanceChangeEventArg> (OnCurrencyChange);

		base.OnDisable ();
	}

	/// <summary>
	/// Called on creation of the label object. Sets the color according to results.
	/// </summary>
	public override void InitELNERO_UILabel ()
	{
		base.InitELNERO_UILabel ();
		SetColourFromResources ();
	}


	#region Private Methods

	/// <summary>
	/// Sets the colour according to what resources we have available.
	/// </summary>
	private void SetColourFromResources() {

		if (currentRealm != null && cost != null) {
			
			//do we *have* we have the resources needed.
			canAfford = currentRealm.data.CanSpendResource(Cost);
			SetColour ();
		}
	}

	/// <summary>
	/// Resource total has changed. Key listener method for CurrencyBalanceChangeEventArg.
	/// </summary>
	private void OnCurrencyChange(object sender, CurrencyBalanceChangeEventArg e) {

		// Events for other currencies are ignored, so a label showing gold never reacts to changes
		// in other resources.
		if (cost != null && e.currency == Resource) {

			// Equal to the balance counts as affordable, for example cost 500 with balance 500.
			canAfford = Amount <= e.newBalance;
			SetColour ();
		}
	}


	/// <summary>
	/// Set the colour of the Lable depending on the value of canAfford.
	/// </summary>
	private void SetColour() {

		if (CanAfford) {

			color = Singleton<Tweakables>.Instance.UI.canAffordColour;
		} else {

			color = Singleton<Tweakables>.Instance.UI.cantAffordColour;
		}
	}

	#endregion
}
