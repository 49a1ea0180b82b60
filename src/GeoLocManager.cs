/*
 * Takes one GPS reading, reverse-geocodes it through the Google Geocoding XML endpoint to a
 * country code, and sends that code to the player account on the server. Init and RequestLocation
 * start the same coroutine. RequestLocation starts it whenever the user has location enabled. The
 * coroutine stores the position in CurrentLocation and the country in PlayerPrefs and
 * PlayerCountry. It then waits for the game session to initialize before updating the account.
 */
using System.Net.Sockets;
using UnityEngine;
using System.Collections;
using System.Xml;
using GameData;

public class GeoLocManager : ELNERO_MonoBehaviour {
	/// <summary>
	/// Created on first access on a new GameObject kept across scene loads, so later accesses reuse
	/// that component.
	/// </summary>
	private static GeoLocManager instance;
	public static GeoLocManager Instance {
		get {
			if(instance == null) {
				GameObject manager = new GameObject("_GeoLocManager");
				DontDestroyOnLoad(manager);
				instance = manager.AddComponent<GeoLocManager>();
			}
			return instance;
		}
	}

	/// <summary>
	/// Holds latitude then longitude, and stays null until a location reading succeeds.
	/// </summary>
	private Tuple<float, float> currentLoc;
	public Tuple<float, float> CurrentLocation {
		get { return currentLoc; }
	}
	
	private string playerPrefsKey = "Country";
	private string playerCountry = string.Empty;
	private readonly WaitForSeconds waitFor1Sec = new WaitForSeconds(1);

	public void Init()
	{
		// Init queries location only when the stored flag is above 0; the coroutine writes it as 1
		// after a successful reading.
		if(PlayerPrefsKeys.GetIntWithDefault("loc_permissions_enabled", 0) > 0 && Input.location.isEnabledByUser)
		{
			StartCoroutine(GetGeographicalCoordinatesCoroutine());
		}
		else
		{
			debug("Location services are disabled or we have previously obtained the player country");
		}
	}

	public void RequestLocation(System.Action callback)
	{
		if (Input.location.isEnabledByUser){
			StartCoroutine(GetGeographicalCoordinatesCoroutine(callback));
		} else {
			debug("Location services are disabled");
			// Clearing the flag stops Init from starting lookups until a later successful reading
			// sets it to 1 again.
			PlayerPrefs.SetInt("loc_permissions_enabled",0);
		}
	}

	public string PlayerCountry {
		get { return this.playerCountry; }
		private set { this.playerCountry = value; }
	}

	private IEnumerator GetGeographicalCoordinatesCoroutine(System.Action callback = null)
	{
		PlayerPrefs.SetInt("ShownLocationPrompt", 1);
		PlayerPrefs.Save();
		debug("Staring location services, prompting user if necessary");
		Input.location.Start();
		// Polls once a second for up to 20 seconds while the service is still initializing.
		int maximumWait = 20;
		while (Input.location.status == LocationServiceStatus.Initializing && maximumWait > 0)
		{
			yield return waitFor1Sec;
			maximumWait--;
		}
		if (maximumWait < 1 || Input.location.status == LocationServiceStatus.Failed)
		{
			debug("Wait expired or location service failed");
			Input.location.Stop();
			yield break;
		}

		var latitude = Input.location.lastData.latitude;
		var longitude = Input.location.lastData.longitude;
		Localytics.SetLocation(Input.location.lastData);
		
		currentLoc = new Tuple<float, float>(latitude, longitude);

		// The service is stopped as soon as one reading is taken.
		Input.location.Stop();
		PlayerPrefs.SetInt("loc_permissions_enabled",1);
		debug("Looking up data for lat/lng: {0} / {1}", latitude, longitude);
		// Makes up to three requests and stops at the first one without an error; if all three
		// fail, the coroutine ends with no country stored.
		int tries = 3;
		bool loaded = false;
		string responseText = string.Empty;
		while (!loaded && tries > 0)
		{
			tries--;
			// InvariantCulture keeps a dot as the decimal separator whatever the device locale,
			// e.g. latlng=48.85,2.35.
			WWW www = new WWW("https://maps.googleapis.com/maps/api/geocode/xml?latlng=" + latitude.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + longitude.ToString(System.Globalization.CultureInfo.InvariantCulture) + "&sensor=true");
			yield return www;
			if (www.isDone && www.error == null)
			{
				loaded = true;
				responseText = www.text;
			}
			www.Dispose();
		}
		if (!loaded)
		{
			yield break;
		}
		debug("Response from Google Geocode: {0}", responseText);
		var reverseGeocodeResult = new XmlDocument();
		// A null resolver stops the parser from fetching external resources referenced by the
		// response.
		reverseGeocodeResult.XmlResolver = null;
		reverseGeocodeResult.LoadXml(responseText);
		if (reverseGeocodeResult.GetElementsByTagName("status").Item(0).ChildNodes.Item(0).Value != "OK")
		{
			debug("Failed request to Google");
			yield break;
		}
		var countryCode = (string)null;
		var countryFound = false;
		// Only the first result is read. Within each address_component, short_name is kept, and
		// the loop stops after the component that has a type of country. A component with
		// short_name FR and types country and political yields FR.
		foreach (XmlNode eachAdressComponent in reverseGeocodeResult.GetElementsByTagName("result").Item(0).ChildNodes)
		{
			if (eachAdressComponent.Name == "address_component")
			{
				foreach (XmlNode eachAddressAttribute in eachAdressComponent.ChildNodes)
				{
					if (eachAddressAttribute.Name == "short_name")
						countryCode = eachAddressAttribute.FirstChild.Value;
					if (eachAddressAttribute.Name == "type" && eachAddressAttribute.FirstChild.Value == "country")
						countryFound = true;
				}
				if (countryFound)
					break;
			}
		}
		if (countryFound && countryCode != null)
		{
			debug("Country Detected: " + countryCode);
			PlayerPrefs.SetString(playerPrefsKey, countryCode);
			PlayerCountry = countryCode;
			//If load/authentication is still happening, wait to make player account update request until after
			while (!GameInitializer.Instance.State.IsSessionInitialized)
			{
				yield return null;
			}

			GarleVel.Player.PlayerAccount acct = PlayerDataManager.Instance.GetAccount();
			// The server is called only when the account has no country or a different one. The
			// callback runs only after a successful update, so an unchanged country never invokes
			// it.
			if (acct.country == null || !acct.country.Equals(playerCountry))
			{
				using (UpdatePlayerCountryRequest request = new UpdatePlayerCountryRequest(playerCountry))
				{
					request.SendToServer();
					while (!request.IsComplete) { yield return null; }
					bool success = request.response != null && request.response.success;
					if (success)
					{
						acct.country = playerCountry;
						if(callback != null)
							callback();
					}
					else
						UnityEngine.Debug.LogError("Failed to update player account [" + acct.id + "] with new country " + playerCountry + ": " + request.error);
				}
			}
		}
	}
}
