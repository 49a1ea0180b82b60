// Localytics stand-in: nothing is uploaded; tagged events and screens are kept in lists.
using System.Collections.Generic;
using UnityEngine;

public static class Localytics
{
	public class TaggedEvent
	{
		public string name;
		public Dictionary<string, string> attributes;
		public long customerValueIncrease;
	}

	public static readonly List<TaggedEvent> events = new List<TaggedEvent>();
	public static readonly List<string> screens = new List<string>();

	public static string CustomerId { get; set; }

	public static LocationInfo Location { get; private set; }

	/// <summary>
	/// Does nothing in this stub, whereas the Localytics SDK opens an analytics session.
	/// </summary>
	public static void OpenSession()
	{
	}

	public static void TagEvent(string eventName, Dictionary<string, string> attributes, long customerValueIncrease)
	{
		events.Add(new TaggedEvent { name = eventName, attributes = attributes, customerValueIncrease = customerValueIncrease });
	}

	public static void TagScreen(string screen)
	{
		screens.Add(screen);
	}

	public static void SetLocation(LocationInfo location)
	{
		Location = location;
	}
}
