using System;
using System.Collections;
using System.Collections.Generic;
using GarleVel.Player;
using GarleVel.Realm;
using GarleVel.Utils;
using UnityEngine;

namespace GameData
{
	/// <summary>
	/// Virtual good template data loaded from our static data source.
	/// </summary>
	[Serializable]
	public class VirtualGoodTemplate : IBuyableItem, DictionaryEncodable
	{
		public struct BuildingPayloadReport
		{
			public BuildingTemplate template;
			public int level;
			public int count;
			public int nullop;
			public int upgraded;

			public int built
			{
				// This is clamped at 0, so a workshop count that went negative after limiting
				// reports zero built.
				get { return Mathf.Max(0, count - nullop - upgraded); }
			}
		}

		#region Virtual Good Fulfillment

		[Serializable]
		public class VGPackageItem : DictionaryEncodable
		{
			public const string TEXT_COLOR_NULLOP = "color.text.disabled";
			public const string TEXT_COLOR_NORMAL = "color.text.default";
			public const string TEXT_COLOR_SPECIAL = "color.text.green";

			public readonly string id;
			public VirtualGoodType type;
			public AttributeMap attributes;

			public VGPackageItem() { }

			public VGPackageItem(IDictionary<string, object> data)
			{
				id = DataAccessHelper.GetString("id", data, string.Empty);
				type = DataAccessHelper.GetEnum<VirtualGoodType>("type", data);
				attributes = new AttributeMap(data["attrs"] as IDictionary<string, object>);
			}

			public IDictionary<string, object> Encode()
			{
				IDictionary<string, object> result = new Dictionary<string, object>();
				result["id"] = id;
				result["type"] = type.ToString();
				result["attrs"] = attributes.Encode();
				return result;
			}

			public int GetRemainingUses()
			{
				if (type == VirtualGoodType.BUILDING)
				{
					int used = attributes.GetInt("upgraded", 0) + attributes.GetInt("built", 0);
					int limit = attributes.GetInt("num", 0);
					// Clamping keeps counts above num from giving a negative remaining value.
					return Mathf.Clamp(limit - used, 0, Int32.MaxValue);
				}
				return attributes.GetBool("used", false) ? 0 : 1;
			}

			public static List<VGPackageItem> CreateFromArray(List<object> data)
			{
				List<VGPackageItem> result = new List<VGPackageItem>();
				foreach (IDictionary<string, object> contentData in data)
				{
					result.Add(new VGPackageItem(contentData));
				}
				return result;
			}

			public static object ConvertToObjectList(List<VGPackageItem> contents)
			{
				List<object> result = new List<object>();
				foreach (VGPackageItem contentData in contents)
				{
					result.Add(contentData.Encode());
				}
				return result;
			}

			/// <summary>
			/// Formats text detailing what's granted by a virtual package item.
			/// </summary>
			/// <returns>The fulfillment task text.</returns>
			public string GetFulfillmentTaskText()
			{
				string grayString = Singleton<LabelTextStyles>.Instance.GetColorStyle(TEXT_COLOR_NULLOP).GetNGUIColorMarkup();
				string normalString = Singleton<LabelTextStyles>.Instance.GetColorStyle(TEXT_COLOR_NORMAL).GetNGUIColorMarkup();
				string greenString = Singleton<LabelTextStyles>.Instance.GetColorStyle(TEXT_COLOR_SPECIAL).GetNGUIColorMarkup();
				string taskText = String.Empty;
				if (type == VirtualGoodType.BUILDING)
				{
					System.Text.StringBuilder pieces = new System.Text.StringBuilder();

					// Calculate the situation with the goodies
					VirtualGoodTemplate.BuildingPayloadReport preview = VirtualGoodTemplate.ApplyBuildingPayload(attributes, true);
					// The preview is a dry run, so these counts describe what a purchase would do
					// without changing any buildings.
					if (preview.upgraded > 0)
					{
						pieces.AppendFormat(string.Format("{0}{1}{2}", normalString, Localization.Get("virtualgood.package.building_upgrade.format"), "[-]"),
							(preview.upgraded != 1 ? string.Format("{0} x ", preview.upgraded) : string.Empty), preview.template.ItemName, preview.level);
					}
					if (preview.built > 0)
					{
						if (preview.upgraded > 0)
						{
							pieces.AppendLine();
						}

						// Workshop grants are shown in the special colour.
						string colorString = !preview.template.HasTag("workshop") ? normalString : greenString;
						pieces.AppendFormat(string.Format("{0}{1}{2}", colorString, Localization.Get("virtualgood.package.new_building.format"), "[-]"),
							(preview.built != 1 ? string.Format("{0} x ", preview.built) : string.Empty), preview.template.ItemName, preview.level);
					}
					if (preview.nullop > 0)
					{
						if (preview.upgraded + preview.built > 0)
						{
							pieces.AppendLine();
						}
						pieces.AppendFormat(string.Format("{0}{1}{2}", grayString, Localization.Get("virtualgood.package.building_nullop.format"), "[-]"),
							(preview.nullop != 1 ? string.Format("{0} x ", preview.nullop) : string.Empty), preview.template.ItemName, preview.level);
					}
					if (pieces.Length > 0)
					{
						taskText = pieces.ToString();
					}
				}
				else if (type == VirtualGoodType.GOLD || type == VirtualGoodType.IRONITE)
				{
					// The fill fraction becomes a percentage inside the localization key. Example:
					// a fill of 0.5 looks up "vgood.gold_fill_50.name".
					int amountAsPercent = Mathf.RoundToInt(100f * attributes.GetFloat("fill", 1f));
					taskText = string.Format(string.Format("{0}{1}{2}", normalString, Localization.Get("virtualgood.package.bulleted_item.format"), "[-]"),
						Localization.Get(string.Format("vgood.{0}_fill_{1}.name", type.ToString().ToLowerInvariant(), amountAsPercent)));
				}
				else if (type == VirtualGoodType.CRYSTAL)
				{
					int numCrystals = attributes.GetInt(ATTR_AMOUNT, 0);
					taskText = string.Format(string.Format("{0}{1}{2}", normalString, Localization.Get("virtualgood.package.bulleted_item.format"), "[-]"),
						string.Format("{0} {1}", numCrystals, LanguageManager.TryAndGetLocString("common.crystal.plural", null)));

				}
				return taskText;
			}

			public override string ToString()
			{
				return string.Format("VGPackageItem[{0},{1}]", type, attributes.ToString());
			}
		}

		/// <summary>
		/// Wrappers Virtual Good Package Contents for the Virtual Good purchasing system.
		/// </summary>
		public class VirtualGoodFulfillmentItem : IBuyableItem
		{
			public VirtualGoodFulfillment parent;
			public VGPackageItem target;

			public VirtualGoodFulfillmentItem(VirtualGoodFulfillment parent, VGPackageItem target)
			{
				this.parent = parent;
				this.target = target;
			}

			public string Id
			{
				get { return GetId(); }
			}

			public string ItemName
			{
				get { return GetName(); }
			}

			public string ItemDescription
			{
				get { return GetDescription(); }
			}

			public string BannerText
			{
				get { return null; }
			}

			public int BuildTime
			{
				get { return 0; }
			}

			public IList<ResourceCost> BuildCosts
			{
				get { return ResourceCost.FREE; }
			}

			public string SpriteId
			{
				get { return Id; }
			}

			public Shop Shop
			{
				get
				{
					Shop shopTab = Shop.NONE;
					if (target.type == VirtualGoodType.BUILDING)
					{
						shopTab = GetBuildingTemplate(target.attributes).Shop;
					}
					return shopTab;
				}
			}

			public int ShopOrder
			{
				get
				{
					int order = 0;
					if (target.type == VirtualGoodType.BUILDING)
					{
						// Adding Int32.MinValue shifts building entries far below the usual
						// non-negative shop orders, so they sort ahead of regular items. Example:
						// a building ShopOrder of 5 becomes Int32.MinValue + 5. Any ShopOrder is
						// at least zero here, so the sum cannot overflow.
						order = GetBuildingTemplate(target.attributes).ShopOrder + Int32.MinValue;
					}
					return order;
				}
			}

			public Faction Faction
			{
				get { return Faction.ALL; }
			}

			public int GetBuildLimit(int strongholdLevel)
			{
				return -1;
			}

			public bool ShouldEnable()
			{
				return HasPendingItems();
			}

			public string GetDisabledReason()
			{
				return null;
			}

			public IEnumerator InitiatePurchase()
			{
				if (target.type == VirtualGoodType.BUILDING)
				{
					// Step 1: Go into placement mode.
					BuildingTemplate template = GetBuildingTemplate(target.attributes);
					int level = target.attributes.GetInt("level", 1);
					BuildingInstance building = new BuildingInstance(template, level);
					BaseInitialBuildingPlacementStateController bibpc = BaseInitialBuildingPlacementStateController.Instance;

					BuildingFactory bFactory = Singleton<GameDataLoader>.Instance.MyBuildingFactory;
					Building b = bFactory.CreateBuilding(building);
					b.SetTeam(Team.Player);
					bibpc.SetBuilding(b, true);

					if (template.HasTag("wall"))
					{
						int remainingUses = GetRemainingBuildings();
						// The loop starts at 1 because SetBuilding above already supplies the
						// first wall. The remaining walls are queued, so one placement session can
						// place every unit that is left.
						for (int i = 1; i < remainingUses; i++)
						{
							bibpc.EnqueueBuilding(new BuildingInstance(template, level));
						}
					}

					// Progress is saved only when placement ends. The handler then unsubscribes
					// itself, so each session records once.
					bibpc.ExitingState += HandleExitingState;
					Singleton<InputManager>.Instance.ChangeGameState(GameStates.tilemap_building_placement, false);
				}
				else if (target.type == VirtualGoodType.GOLD || target.type == VirtualGoodType.IRONITE)
				{
					// The item is marked used before the boost is applied, so a repeated call
					// finds nothing pending.
					parent.RecordFulfillment<bool>(target.id, "used", true);
					target.attributes["used"] = true;
					ApplyResourceBoost(target.type == VirtualGoodType.GOLD ? ResourceCurrency.GOLD : ResourceCurrency.IRONITE, target.attributes);
				}
				else
				{
					Debug.LogError("Can't initiate virtual good fulfillment for unimplemented type " + target.type);
					// After false, the iterator still goes on to yield true. A caller that reads
					// only the first value sees the failure.
					yield return false;
				}
				yield return true;
			}

			private void HandleExitingState(object sender, BaseInitialBuildingPlacementStateController.ExitStateEventArgs e)
			{
				BaseInitialBuildingPlacementStateController bibpc = (BaseInitialBuildingPlacementStateController)sender;
				bibpc.ExitingState -= HandleExitingState;
				int used = target.attributes.GetInt("built", 0);
				int placed = e.placedBuildings.Length;
				if (placed > 0)
				{
					used += placed;
					// RecordFulfillment is given the delta placed, while the attribute holds the
					// running total.
					parent.RecordFulfillment<int>(target.id, "built", placed);
					target.attributes["built"] = used;

					// Once every unit is used, the parent is asked to run its automatic steps
					// again.
					if (target.GetRemainingUses() == 0)
					{
						parent.PerformAutomaticFulfillments();
					}
				}
			}

			public string GetProductId()
			{
				return string.Empty;
			}

			public bool IsOnSale
			{
				get { return false; }
			}

			public string SaleText
			{
				get { return String.Empty; }
			}

			public bool ShouldHideSaleTimer
			{
				get { return false; }
			}

			public bool HideTitle
			{
				get { return false; }
			}

			public string ShopButtonStyle
			{
				get { return null; }
			}

			public string PurchaseTrackingCode
			{
				get { return Id; }
			}

			public bool AnimatePinwheel
			{
				get { return false; }
			}

			public bool IsNewItem
			{
				get { return false; }
			}

			public bool IsEligibleToPurchase(GarleVel.Realm.Realm realm)
			{
				return false;
			}

			private string GetId()
			{
				string contentId = null;
				switch (target.type)
				{
					case VirtualGoodType.BUILDING:
						BuildingTemplate template = GetBuildingTemplate(target.attributes);
						if (template != null)
						{
							contentId = template.Id;
						}
						break;
					default:
						// Has no meaningful differentiation. Assign our own id.
						break;
				}
				if (String.IsNullOrEmpty(contentId))
				{
					// Non-building items get an id that combines the source good id and the item
					// id, so each is unique within its package.
					contentId = string.Format("{0}.{1}", parent.source.id, target.id);
				}
				return contentId;
			}

			private string GetName()
			{
				string contentName = null;
				switch (target.type)
				{
					case VirtualGoodType.BUILDING:
						BuildingTemplate template = GetBuildingTemplate(target.attributes);
						if (template != null)
						{
							contentName = string.Format(Localization.Get("common.entity_level"), template.ItemName, target.attributes.GetInt("level", 1));
						}
						break;
					default:
						break;
				}
				return contentName;
			}

			private string GetDescription()
			{
				string contentDescription = null;
				switch (target.type)
				{
					case VirtualGoodType.BUILDING:
						BuildingTemplate template = GetBuildingTemplate(target.attributes);
						if (template != null)
						{
							contentDescription = template.ItemDescription;
						}
						break;
					default:
						// has no meaningful differentiation
						break;
				}
				return contentDescription;
			}

			public int GetBuildingLevel()
			{
				int level = 0;
				if (target.type == VirtualGoodType.BUILDING)
				{
					level = target.attributes.GetInt("level", 1);
				}
				return level;
			}

			public BuildingTemplate GetBuildingTemplate()
			{
				BuildingTemplate result = null;
				switch (target.type)
				{
					case VirtualGoodType.BUILDING:
						result = GetBuildingTemplate(target.attributes);
						break;
					default:
						break;
				}
				return result;
			}

			public static BuildingTemplate GetBuildingTemplate(AttributeMap attr)
			{
				BuildingTemplate result = null;
				Faction faction = PlayerDataManager.Instance.GetActiveRealm().faction;
				object templateId;
				// The template id is stored under the active realm's faction name, so each faction
				// can receive its own building.
				if (attr.TryGetValue(faction.ToString(), out templateId))
				{
					result = ResourceManager.Instance.TemplateDatabase.LookupBuilding(templateId.ToString());
				}
				return result;
			}

			public bool HasPendingItems()
			{
				switch (target.type)
				{
					case VirtualGoodType.BUILDING:
						return GetRemainingBuildings() > 0;
					default:
						return !target.attributes.GetBool("used", false);
				}
			}

			private int GetRemainingBuildings()
			{
				int required = target.attributes.GetInt("num", 0);
				int built = target.attributes.GetInt("built", 0);
				int upgraded = target.attributes.GetInt("upgraded", 0);
				return Math.Max(0, required - built - upgraded);
			}

			public void AutomaticUpgrade()
			{
				switch (target.type)
				{
					case VirtualGoodType.BUILDING:
						if (GetRemainingBuildings() > 0)
						{
							BuildingTemplate template = GetBuildingTemplate(target.attributes);
							if (template != null)
							{
								int numToBuild = target.attributes.GetInt("num", 0);
								int level = target.attributes.GetInt("level", 1);
								int numUpgraded = 0;

								int used = target.attributes.GetInt("built", 0);
								int upgPreviously = target.attributes.GetInt("upgraded", 0);

								GarleVel.Realm.Realm realm = PlayerDataManager.Instance.GetActiveRealm();
								List<BuildingInstance> similars = realm.BuildingManager.FindAllBuildingsByTemplateID(template.id);
								// Sorting ascending and then reversing puts the highest levels
								// first. The counting loop below then stops at the first building
								// that is below the purchased level.
								similars.Sort(BuildingLevelSorter);
								similars.Reverse();

								if (template.HasTag("workshop"))
								{
									// A building limit of 10 is used as the stronghold level, the
									// same value that ApplyBuildingPayload uses.
									int buildLimit = template.GetBuildLimit(10);
									int canBuild = Mathf.Max(0, buildLimit - similars.Count);
									// For workshops, units that exceed the remaining free build
									// slots cannot be placed, so they are marked as built and
									// count as fulfilled. Example: num 3, used 0, limit 2, 1
									// existing gives canBuild 1 and buildTodo 2.
									int buildTodo = Mathf.Max(0, numToBuild - used - canBuild);
									if (buildTodo > 0)
									{
										parent.RecordFulfillment<int>(target.id, "built", buildTodo);
										target.attributes["built"] = used + buildTodo;
										realm.MarkDirty(this, RealmChangedEventArgs.Priority.High);
									}
								}
								else
								{
									bool changesMade = false;

									foreach (BuildingInstance instance in similars)
									{
										if (instance.level < level)
										{
											break;
										}
										numUpgraded++;
									}
									// Buildings that already sit at or above the purchased level
									// count as upgrades the package has fulfilled. Only the part
									// not yet recorded as built or upgraded is reported, so a
									// repeated call records nothing twice.
									if (numUpgraded > (used + upgPreviously))
									{
										// alert Account of any non-idempotent events
										int upgToDo = numUpgraded - (used + upgPreviously);
										parent.RecordFulfillment<int>(target.id, "upgraded", upgToDo);
										target.attributes["upgraded"] = upgToDo + upgPreviously;
										upgPreviously += upgToDo;
										changesMade = true;
									}

									if ((numUpgraded < numToBuild) && (numUpgraded < similars.Count))
									{
										BaseBuildingManager bbm = Singleton<BaseBuildingManager>.Instance;
										int numToAct = numUpgraded;
										for (int end = Math.Min(numToBuild, similars.Count); numToAct < end; numToAct++)
										{
											BuildingInstance instance = similars[numToAct];
											if (instance.level < level)
											{
												bbm.constructor.UpgradeBuildingToLevel(instance, level, true);
												if (instance.buildingTile != null)
												{
													instance.buildingTile.PlayCompletedEffect();
												}
											}
											else
											{
												Debug.LogError("AutomaticUpgrade thought I should upgrade in a bad way");
											}
										}
										// numToAct now equals the index reached, which counts
										// every building that is at or above the purchased level
										// after this loop. Subtracting the units already counted
										// (built plus upgraded) leaves only the new upgrades.
										// Example: numUpgraded 1, end 3, used 0, upgPreviously 1
										// gives numToAct 3 - 1 = 2.
										numToAct -= (used + upgPreviously);
										if (numToAct > 0)
										{
											// alert Account of any non-idempotent events
											parent.RecordFulfillment<int>(target.id, "upgraded", numToAct);
											// This reads "upgraded" again instead of using
											// upgPreviously, because the block above may already
											// have raised it during this call.
											target.attributes["upgraded"] = numToAct + target.attributes.GetInt("upgraded", 0);
											changesMade = true;
										}
									}
									if (changesMade)
									{
										realm.MarkDirty(this);
										realm.TechnologyManager.VerifyBaseTechnologies(true);
									}
								}
							}
						}
						break;
				}
			}
		}

		#endregion

		#region Constants

		private const string ALREADY_SHIELDED = "shop.shield_active";
		private const string STORAGE_FULL = "shop.storage_full";
		private const string IAP_NOT_INITIALIZED = "shop.iap_not_initialized.google";
		private const string ATTR_AMOUNT = "amount";
		private const string ATTR_COST_MOD = "mod.cost";
		private const string ATTR_AMOUNT_MOD = "mod.amount";
		private const string ATTR_SALE_HIDE_TIMER = "sale.hideTimr";
		private const string ATTR_BUILDING_REQUIREMENTS = "reqs.bldgs";
		private const string ATTR_TRACKING_CODE = "pt.code";

		#endregion

		#region Localization Data

		/// <summary>
		/// Local is the representation of the localized entries in our json data feed.
		/// Must match exactly the structure of localized entries and their corresponding
		/// set of description and banner text entries.
		/// </summary>
		private struct ItemLocalization
		{
			public readonly string name;
			public readonly string description;
			public readonly string banner;

			public ItemLocalization(string name, string description, string banner)
			{
				this.name = name;
				this.description = description;
				this.banner = banner;
			}
		}

		#endregion

		#region Data Model Fields

		public readonly string id;
		public readonly string name;
		private readonly string description;
		public readonly string productId;
		public readonly VirtualGoodType type;
		public readonly Shop shopPanel;
		public readonly int shopOrder;
		public readonly string icon;
		public readonly AttributeMap attributes;
		public readonly List<VGPackageItem> packageContents;
		private readonly Dictionary<string, ItemLocalization> localizations;

		/// <summary>
		/// The default retail version of this Virtual Good. For sales,
		/// we add additional Resource Costs which will override this
		/// definition. This list may not be modified.
		/// </summary>
		private List<ResourceCost> resourceCost = new List<ResourceCost>();
		#endregion

		public VirtualGoodTemplate()
		{
		}

		public VirtualGoodTemplate(IDictionary<string, object> data)
		{
			id = DataAccessHelper.GetString("id", data);
			name = DataAccessHelper.GetString("name", data, null);
			description = DataAccessHelper.GetString("description", data, null);
			productId = DataAccessHelper.GetString("productId", data, null);
			type = DataAccessHelper.GetEnum<VirtualGoodType>("type", data);
			shopPanel = DataAccessHelper.GetEnum<Shop>("shop", data, Shop.NONE);
			shopOrder = DataAccessHelper.GetInt("shopOrder", data, 0);
			icon = DataAccessHelper.GetString("icon", data, null);
			#region Loading Cost
			if (!data.ContainsKey("cost"))
			{
				throw new ArgumentException("Missing cost element for Virtual Good " + id);
			}
			cost = new ResourceCost(data["cost"] as IDictionary<string, object>);
			#endregion Loading Cost
			if (data.ContainsKey("attrs"))
			{
				attributes = new AttributeMap(data["attrs"] as IDictionary<string, object>);
			}
			if (data.ContainsKey("contents"))
			{
				packageContents = VGPackageItem.CreateFromArray(data["contents"] as List<object>);
			}
			#region Loading Localized Texts
			if (data.ContainsKey("loc"))
			{
				IDictionary<string, object> nameData = data["loc"] as IDictionary<string, object>;
				if (nameData != null)
				{
					IList<string> langs = DataAccessHelper.GetStringList("langs", nameData);
					IList<string> names = DataAccessHelper.GetStringList("names", nameData);
					IList<string> descs = DataAccessHelper.GetStringList("descs", nameData);
					IList<string> banrs = DataAccessHelper.GetStringList("banrs", nameData);
					// Banners may be shorter than the language list, and missing entries become
					// null. Names and descriptions must match the language count, or no
					// localizations are loaded.
					if (langs.Count == names.Count && descs.Count == langs.Count)
					{
						localizations = new Dictionary<string, ItemLocalization>();
						for (int i = 0, n = langs.Count; i < n; i++)
						{
							string banner = (i < banrs.Count) ? banrs[i] : null;
							localizations[langs[i]] = new ItemLocalization(names[i], descs[i], banner);
						}
					}
					else
					{
						Debug.LogError(string.Format("Localization error in virtual good template {0}", id));
					}
				}
			}
			#endregion Loading Localized Texts
		}

		/// <summary>
		/// Single cost definition for virtual goods.
		/// </summary>
		/// <value>The cost of the virtual good.</value>
		public ResourceCost cost
		{
			get { return BuildCosts[0]; }
			set
			{
				if (resourceCost.Count > 0)
				{
					// Setting the cost again replaces the single retail cost instead of adding a
					// second entry.
					Debug.LogWarning(name + " resource cost already set. Overwriting.");
					resourceCost.Clear();
				}
				resourceCost.Add(value);
			}
		}

		/// <summary>
		/// Gets the identifier of the Virtual Good.
		/// </summary>
		/// <value>The identifier.</value>
		public string Id
		{
			get { return id; }
		}

		/// <summary>
		/// Gets the name of the item. Will be localized if an XL file exists,
		/// otherwise falls back to whatever is provided in the static data file.
		/// </summary>
		/// <value>The name of the item.</value>
		public string ItemName
		{
			get
			{
				if (LanguageManager.Instance.IsInitialized)
				{
					string lang = Localization.language;
					ItemLocalization local;
					if (localizations != null && localizations.TryGetValue(lang, out local))
					{
						return local.name;
					}
					else
					{
						string key = string.Concat("vgood.", id, ".name");
						string result = Localization.Get(key);
						// Localization.Get returns the key itself when no entry is found. In that
						// case the name from the data is used.
						return (key.Equals(result)) ? name : result;
					}
				}
				else
				{
					return name;
				}
			}
		}

		/// <summary>
		/// Gets the description of the item. Will be localized if an XL file exists,
		/// otherwise falls back to whatever is provided in the static data file.
		/// </summary>
		/// <value>The description of the item.</value>
		public string ItemDescription
		{
			get
			{
				if (LanguageManager.Instance.IsInitialized)
				{
					string lang = Localization.language;
					ItemLocalization local;
					if (localizations != null && localizations.TryGetValue(lang, out local))
					{
						string result = local.description;
						// autocreate of package-specific desc text
						if (type == VirtualGoodType.PACKAGE)
						{
							System.Text.StringBuilder sb = new System.Text.StringBuilder(result);
							sb.AppendLine();
							for (int i = 0, n = packageContents.Count; i < n; i++)
							{
								VGPackageItem item = packageContents[i];
								string text = item.GetFulfillmentTaskText();
								if (!string.IsNullOrEmpty(text))
								{
									sb.AppendLine();
									sb.Append(text);
								}
							}
							result = sb.ToString();
						}
						return result;
					}
					else
					{
						string key = string.Concat("vgood.", id, ".desc");
						string result = Localization.Get(key);
						return (key.Equals(result)) ? description : result;
					}
				}

				return description;
			}
		}


		/// <summary>
		/// Gets banner text, if available. Not all virtual goods have
		/// associated messaging and will thus return null.
		/// </summary>
		/// <returns>The banner text, if applicable.</returns>
		public string BannerText
		{
			get
			{
				string result = null;
				if (LanguageManager.Instance.IsInitialized)
				{
					string lang = Localization.language;
					ItemLocalization local;
					if (localizations != null && localizations.TryGetValue(lang, out local))
					{
						result = local.banner;
					}
					if (string.IsNullOrEmpty(result) && type == VirtualGoodType.PACKAGE)
					{
						result = Localization.Get("virtualgood.banner_text");
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Gets the build time in seconds.
		/// </summary>
		/// <value>The build time.</value>
		public int BuildTime
		{
			get { return 0; }
		}

		/// <summary>
		/// Gets the build costs.
		/// </summary>
		/// <value>The build costs.</value>
		public IList<ResourceCost> BuildCosts
		{
			get
			{
				IList<ResourceCost> result = GetUnalteredBuildCosts();
				if (attributes != null && attributes.ContainsKey(ATTR_COST_MOD))
				{
					// The modifier is applied to a copy made in GetUnalteredBuildCosts, so the
					// stored retail cost is unchanged and the sale price is recomputed on each
					// read.
					result[0].cost = (int)MathHelperUtils.ApplyModifier(result[0].cost, attributes.GetString(ATTR_COST_MOD));
				}
				return result;
			}
		}

		private IList<ResourceCost> GetUnalteredBuildCosts()
		{
			List<ResourceCost> result = new List<ResourceCost>();

			for (int i = 0; i < resourceCost.Count; i++)
			{
				result.Add(new ResourceCost(resourceCost[i].resource, resourceCost[i].cost));
			}
			// The default cost keeps index 0 valid for callers that read BuildCosts[0].
			if (result.Count == 0)
			{
				result.Add(new ResourceCost());
			}
			if (type == VirtualGoodType.GOLD || type == VirtualGoodType.IRONITE)
			{
				ResourceCurrency currency = (type == VirtualGoodType.GOLD) ? ResourceCurrency.GOLD : ResourceCurrency.IRONITE;
				int amount = GetResourceBoostAmount(currency, attributes);
				// The crystal price for gold and ironite is derived from the boost amount, so it
				// follows storage capacity. Any stored cost entry is replaced here.
				result[0].cost = Singleton<Tweakables>.Instance.GetCrystalsForResource(amount);
				result[0].resource = ResourceCurrency.CRYSTAL;
			}
			return result;
		}

		/// <summary>
		/// Gets the sprite identifier. Used by the BuyButton to find the
		/// sprite associated with this item.
		/// </summary>
		/// <value>The sprite identifier.</value>
		public string SpriteId
		{
			get
			{
				string result = string.IsNullOrEmpty(icon) ? Id : icon;
				Faction fac = PlayerDataManager.Instance.GetActiveRealm().faction;
				string factionKey = string.Format("icon.{0}", fac.ToString());
				if (attributes.ContainsKey(factionKey))
				{
					result = attributes[factionKey].ToString();
				}
				return result;
			}
		}

		/// <summary>
		/// Gets the tracking code for this package.
		/// </summary>
		/// <value>The tracking code.</value>
		public string TrackingCode
		{
			get
			{
				return (attributes != null) ? attributes.GetString(ATTR_TRACKING_CODE, null) : null;
			}
		}

		/// <summary>
		/// Gets the shop panel on which this item should display in the menu.
		/// </summary>
		/// <value>The shop panel.</value>
		public Shop Shop
		{
			get { return shopPanel; }
		}

		/// <summary>
		/// Determines the relative display order of this item within an inventory.
		/// Not necessarily sorted in any particular order; value only indicates
		/// whether or not this item is to be displayed before or after another item.
		/// </summary>
		/// <value>The display order, with 0 as first element.</value>
		public int ShopOrder
		{
			get { return shopOrder; }
		}

		/// <summary>
		/// Gets the faction for which this item may be purchased. Only base towers
		/// may be restricted to buildings. Virtual goods are always accessable.
		/// </summary>
		/// <value>The faction.</value>
		public Faction Faction
		{
			get { return Faction.ALL; }
		}

		/// <summary>
		/// Gets the maximum number of times this item may be purchased
		/// at a given level. Virtual Goods may be purchased many times.
		/// </summary>
		/// <returns>The build limit.</returns>
		/// <param name="strongholdLevel">Stronghold level.</param>
		public int GetBuildLimit(int strongholdLevel)
		{
			return -1;
		}

		/// <summary>
		/// Initiates the purchase. For virtual goods there will most likely
		/// be a crystal/ iridium trade up. Cash goods will require a separate
		/// verification step that the player has the cash available.
		/// </summary>
		public IEnumerator InitiatePurchase()
		{
			bool closeStoreOnCompletion = true;
			DialogManager dialogManager = Singleton<DialogManager>.Instance;
			BaseBuildingManager baseBuildingManager = Singleton<BaseBuildingManager>.Instance;
			ResourceController resourceController = (baseBuildingManager != null) ? baseBuildingManager.resources : null;
			if (dialogManager == null || baseBuildingManager == null || resourceController == null)
			{
				// for whatever reason we can't do this right now
				yield return false;
				yield break;
			}
			IList<ResourceCost> buildCosts = BuildCosts;
			if (buildCosts.Count > 1)
			{
				Debug.LogError(ItemName + " should only have 1 cost. Currently has " + buildCosts.Count);
			}
			if (buildCosts.Count == 0)
			{
				Debug.LogError(ItemName + " doesn't have a cost. Bailing.");
				yield return false;
				yield break;
			}
			ResourceCost buildCost = buildCosts[0];
			Coroutine<PopUpDialogBox.Button> result;
			if (buildCost.resource == ResourceCurrency.CASH)
			{
				// Show the cost as a formatted currency, not an integer.
				ELNERO_IAPProduct iapData = IAPManager.Instance.GetProduct(this);
				if (iapData == null)
				{
					Debug.LogError("IAPData is null, failed to get product info from Apple");
					yield return false;
					yield break;
				}
				result = baseBuildingManager.StartCoroutine<PopUpDialogBox.Button>(dialogManager.WaitForDialog(GetPurchaseDialogTitle(), GetPurchaseDialogMessage(), iapData.formattedPrice, true));
			}
			else
			{
				result = baseBuildingManager.StartCoroutine<PopUpDialogBox.Button>(dialogManager.WaitForDialog(GetPurchaseDialogTitle(), GetPurchaseDialogMessage(), buildCost.cost, buildCost.resource, true));
			}
			yield return result.coroutine;
			// Only Button1 proceeds. Any other answer skips the spend and returns
			// closeStoreOnCompletion, which is still true.
			if (result.Value == PopUpDialogBox.Button.Button1)
			{
				IEnumerator spender = null;
				// This branch reads cost, which is the modified first entry of BuildCosts. For
				// gold and ironite that resource is CRYSTAL, the same as buildCost.
				if (cost.resource == ResourceCurrency.CASH)
				{
					// For cash purchases the store stays open unless spending succeeds. Completion
					// is left to the IAP flow.
					closeStoreOnCompletion = false;
					spender = IAPManager.Instance.PerformPurchase(this);
				}
				else if (cost.resource == ResourceCurrency.CRYSTAL)
				{
					CurrencySpend reason = new CurrencySpend(BIManager.MapVirtualGoodToReason(type));
					spender = resourceController.TrySpendCrystals(buildCost.cost, reason, this);
				}
				else
				{
					List<ResourceCost> costs = new List<ResourceCost>(1);
					CurrencySpend reason = new CurrencySpend(BIManager.MapVirtualGoodToReason(type));
					costs.Add(buildCost);
					spender = resourceController.TrySpendResources(costs, reason, false);
				}
				if (spender != null)
				{
					Coroutine<bool> spendResult = baseBuildingManager.StartCoroutine<bool>(spender);
					yield return spendResult.coroutine;
					if (spendResult.Value)
					{
						Coroutine applyResult = baseBuildingManager.StartCoroutine(ApplyPayload(type, attributes));
						yield return applyResult;
						closeStoreOnCompletion = true;
					}
				}
			}
			yield return closeStoreOnCompletion;
		}

		/// <summary>
		/// Gets a value indicating whether this <see cref="GameData.VirtualGoodTemplate"/> is
		/// is a limited time sale/ bonus item.
		/// </summary>
		/// <value><c>true</c> if is on sale; otherwise, <c>false</c>.</value>
		public bool IsOnSale
		{
			get { return ResourceManager.Instance.ShopDatabase.HasAnySales() && (attributes.ContainsKey(ATTR_COST_MOD) || attributes.ContainsKey(ATTR_AMOUNT_MOD)); }
		}

		/// <summary>
		/// Gets the sale text. This is populated through localization strings.
		/// If we need to pass in variable values they can be done through a
		/// published data module.
		/// Will return an empty string when not on sale.
		/// </summary>
		/// <value>The sale text.</value>
		public string SaleText
		{
			get
			{
				if (attributes.ContainsKey(ATTR_AMOUNT_MOD))
				{
					string modValue = attributes.GetString(ATTR_AMOUNT_MOD);
					// A modifier of the form "*N" is shown as "Nx". Example: "*2" is displayed as
					// "2x".
					if (modValue.StartsWith("*"))
					{
						modValue = string.Format("{0}{1}", modValue.Substring(1), "x");
					}

					ResourceCurrency currency = ResourceCurrency.UNDEFINED;
					switch (type)
					{
						case VirtualGoodType.GOLD: currency = ResourceCurrency.GOLD; break;
						case VirtualGoodType.IRONITE: currency = ResourceCurrency.IRONITE; break;
						case VirtualGoodType.CRYSTAL: currency = ResourceCurrency.CRYSTAL; break;
						default:
							Debug.LogError("SaleText not implemented for " + type.ToString() + " bonuses.");
							break;
					}
					string resourceName = string.Empty;
					if (currency == ResourceCurrency.CRYSTAL)
					{
						resourceName = LanguageManager.TryAndGetLocString("common.crystal.plural", "Crystals");
					}
					else
					{
						resourceName = LanguageManager.TryAndGetResourceString(currency, currency.ToString());
					}
					return string.Format(Localization.Get("shop.sale.bonus"), modValue, resourceName);
				}
				if (attributes.ContainsKey(ATTR_COST_MOD))
				{
					ResourceCost oldCost = GetUnalteredBuildCosts()[0];
					ResourceCost modCost = BuildCosts[0];
					// The fraction is computed before the check below. A modified cost of zero or
					// less shows as a 100% discount, so it is not printed from this division.
					float discount = 1f - (modCost.cost / (float)oldCost.cost);
					if (modCost.cost <= 0)
					{
						Debug.LogWarning("Virtual Good Item is free?");
						discount = 1f;
					}
					return string.Format(Localization.Get("shop.sale.discount"), Mathf.RoundToInt(discount * 100));
				}
				return string.Empty;
			}
		}
		/// <summary>
		/// Indicates whether this item should hide its sale timer.
		/// </summary>
		/// <value><c>true</c> if should hide sale timer; otherwise, <c>false</c>.</value>
		public bool ShouldHideSaleTimer
		{
			get { return attributes.GetBool(ATTR_SALE_HIDE_TIMER, false); }
		}

		/// <summary>
		/// Gets a value indicating whether this <see cref="GameData.VirtualGoodTemplate"/> is a new item.
		/// </summary>
		/// <value><c>true</c> if is new item; otherwise, <c>false</c>.</value>
		public bool IsNewItem
		{
			get { return attributes.GetBool("new", false); }
		}

		/// <summary>
		/// Gets a value indicating whether this <see cref="GameData.VirtualGoodTemplate"/> to
		/// animate the pinwheel. For piņatas.
		/// </summary>
		/// <value><c>true</c> if animate pinwheel; otherwise, <c>false</c>.</value>
		public bool AnimatePinwheel
		{
			get { return attributes.GetBool("spinny", false); }
		}

		/// <summary>
		/// Gets a value indicating whether this <see cref="GameData.VirtualGoodTemplate"/> to
		/// hide the item's title from its shop button.
		/// </summary>
		/// <value><c>true</c> if hide title; otherwise, <c>false</c>.</value>
		public bool HideTitle
		{
			get { return attributes.GetBool("hideTitle", false); }
		}

		/// <summary>
		/// Gets the shop button style.
		/// </summary>
		/// <value>The shop button style.</value>
		public string ShopButtonStyle
		{
			get { return attributes.GetString("btnStyle", null); }
		}

		/// <summary>
		/// Determines whether this virtual good is eligible to be purchased.
		/// Building Requirements are specified using the format TAG OPERATOR VALUE.
		/// Example: swarmhut = 1 would allow purchase only if the player
		/// has one swarmhut built. Use the tag reference as defined in the tags
		/// entry of data_building.json.
		/// </summary>
		/// <returns><c>true</c> if this instance is eligible to purchase; otherwise, <c>false</c>.</returns>
		public bool IsEligibleToPurchase(GarleVel.Realm.Realm realm)
		{
			string rule = attributes.GetString(ATTR_BUILDING_REQUIREMENTS, null);
			if (!String.IsNullOrEmpty(rule))
			{
				string[] tokens = rule.Split(' ');
				// A rule must have exactly three tokens separated by single spaces, for example
				// "swarmhut >= 1".
				if (tokens.Length != 3)
				{
					Debug.LogError("Bad building rule for item: " + rule);
					return false;
				}
				string tag = tokens[0];
				string op = tokens[1];
				int count = 0;
				if (int.TryParse(tokens[2], out count))
				{
					IList<BuildingInstance> haveBuildings = realm.BuildingManager.GetBuildingsWithTag(tag);
					if (op.Equals("="))
					{
						return haveBuildings.Count == count;
					}
					else if (op.Equals(">"))
					{
						return haveBuildings.Count > count;
					}
					else if (op.Equals("<"))
					{
						return haveBuildings.Count < count;
					}
					else if (op.Equals(">="))
					{
						return haveBuildings.Count >= count;
					}
					else if (op.Equals("<="))
					{
						return haveBuildings.Count <= count;
					}
				}
				else
				{
					Debug.LogError("Bad building rule for item: " + rule + ", unable to parse numeric value");
					return false;
				}
			}
			// A parsed rule with an operator not in this list falls through to here and allows the
			// purchase.
			return true;
		}

		/// <summary>
		/// Gets the purchase tracking code for this purchasable item.
		/// Used by the UI to determine what purchase the player is
		/// confirming in the pop up and what they are being charged for.
		/// </summary>
		/// <value>The purchase tracking code.</value>
		public string PurchaseTrackingCode
		{
			get
			{
				return (attributes != null && attributes.ContainsKey(ATTR_TRACKING_CODE)) ? attributes.GetString(ATTR_TRACKING_CODE) : id;
			}
		}

		/// <summary>
		/// Encode the current state into a Dictionary-like format.
		/// </summary>
		public IDictionary<string, object> Encode()
		{
			IDictionary<string, object> result = new Dictionary<string, object>();
			result["id"] = id;
			result["name"] = name;
			result["description"] = description;
			result["productId"] = productId;
			result["type"] = type.ToString();
			result["shop"] = shopPanel;
			result["shopOrder"] = shopOrder;
			if (cost != null)
			{
				result["cost"] = cost.Encode();
			}
			if (attributes != null)
			{
				result["attrs"] = attributes.Encode();
			}
			if (packageContents != null)
			{
				result["contents"] = VGPackageItem.ConvertToObjectList(packageContents);
			}
			return result;
		}

		/// <summary>
		/// Get the crystal cost of this good.
		/// </summary>
		/// <returns>The cost in crystals to purchase this good.</returns>
		public int CrystalCost()
		{
			ResourceCost crystals = BuildCosts[0];
			return (crystals.resource == ResourceCurrency.CRYSTAL) ? crystals.cost : 0;
		}

		/// <summary>
		/// Get the crystal value in possession if this good is purchased.
		/// </summary>
		/// <returns>The crystal value for this purchase.</returns>
		/// <param name="attr">Purchase's customized payload attributes.</param>
		public int CrystalValue(AttributeMap attr)
		{
			return (type == VirtualGoodType.CRYSTAL) ? attr.GetInt(ATTR_AMOUNT) : 0;
		}
 
		/// <summary>
		/// Overload for CrystalValue() without parameters. Uses the default
		/// attributes settings for this VGood.
		/// </summary>
		public int CrystalValue()
		{
			return CrystalValue(this.attributes);
		}

		private string GetPurchaseDialogTitle()
		{
			string key = string.Format("virtualgood.{0}.title", id);
			if (!Localization.Exists(key))
			{
				key = string.Format(LanguageManager.TryAndGetLocString("shop.confirmBuy.title", "Buy {0}"), ItemName);
			}
			return key;
		}

		private string GetPurchaseDialogMessage()
		{
			string key = string.Format("virtualgood.{0}.message", id);
			if (!Localization.Exists(key))
			{
				key = string.Format(LanguageManager.TryAndGetLocString("shop.confirmBuy.message", "Would you like to buy {0}?"), ItemName);
			}
			return key;
		}

		/// <summary>
		/// Applies the payload of the Virtual Good. Virtual Goods
		/// may do different things with their payload calls.
		/// </summary>
		/// <param name="good">Good.</param>
		/// <param name="attr">Attributes. Alternate invocation for package items.</param>
		private IEnumerator ApplyPayload(VirtualGoodType good, AttributeMap attr)
		{
			switch (good)
			{
				case VirtualGoodType.PROTECTION:
					Dispatcher.FireEvent<VGPurchaseEvent>(this, new VGPurchaseEvent(ResourceManager.Instance.TemplateDatabase.ShopDatabase.StoreId, this, 1, CrystalCost()));
					ApplyProtection(attr);
					break;
				case VirtualGoodType.GOLD:
					Dispatcher.FireEvent<VGPurchaseEvent>(this, new VGPurchaseEvent(ResourceManager.Instance.TemplateDatabase.ShopDatabase.StoreId, this, 1, CrystalCost()));
					// The currency comes from the name of the VirtualGoodType, so GOLD and IRONITE
					// must have matching names in ResourceCurrency.
					ApplyResourceBoost((ResourceCurrency)System.Enum.Parse(typeof(ResourceCurrency), good.ToString()), attr);
					break;
				case VirtualGoodType.IRONITE:
					Dispatcher.FireEvent<VGPurchaseEvent>(this, new VGPurchaseEvent(ResourceManager.Instance.TemplateDatabase.ShopDatabase.StoreId, this, 1, CrystalCost()));
					ApplyResourceBoost((ResourceCurrency)System.Enum.Parse(typeof(ResourceCurrency), good.ToString()), attr);
					break;
				case VirtualGoodType.CRYSTAL:
					ApplyCrystalPurchase(attr);
					break;
				case VirtualGoodType.BUILDING:
					ApplyBuildingPayload(attr);
					break;
				case VirtualGoodType.PACKAGE:
					// A package applies only its own attributes. A package nested inside package
					// contents is logged and not expanded.
					if (attr == this.attributes)
					{
						IEnumerator packer = ApplyPackage();
						while (packer.MoveNext())
						{
							yield return packer.Current;
						}
					}
					else
					{
						Debug.LogError("Invalid virtual good package detected!");
					}
					break;
				default:
					Debug.LogError(type.ToString() + " virtual good not implemented");
					break;
			}
		}

		private static void ApplyCrystalPurchase(AttributeMap attr)
		{
			PlayerAccount pa = PlayerDataManager.Instance.GetAccount();
			// The new total is set from the current balance, so the amount is added and does not
			// replace the balance.
			pa.UpdateCrystalBalance(pa.GetCrystalBalance() + attr.GetInt(ATTR_AMOUNT), CurrencySpend.Undefined);
		}

		private void ApplyProtection(AttributeMap attr)
		{
			Realm realm = PlayerDataManager.Instance.GetActiveRealm();
			RealmInstance realmInstance = realm.data;
			int numDays = attr.GetInt("duration");
			// The shield is only ever extended, never shortened. Buying a shorter duration while a
			// longer shield is active changes nothing.
			DateTime expiry = DateTime.UtcNow + new TimeSpan(numDays, 0, 0, 0);
			if (realmInstance.shieldExpiry < expiry)
			{
				realmInstance.shieldExpiry = expiry;
				realm.MarkDirty(this, RealmChangedEventArgs.Priority.High);
			}
		}

		private static void ApplyResourceBoost(ResourceCurrency currency, AttributeMap attr)
		{
			Realm realm = PlayerDataManager.Instance.GetActiveRealm();
			RealmInstance realmInstance = realm.data;
			int amount = GetResourceBoostAmount(currency, attr);
			realmInstance.AddResource(currency, amount, null);
		}

		private static void ApplyBuildingPayload(AttributeMap attr)
		{
			ApplyBuildingPayload(attr, false);
		}

		private static BuildingPayloadReport ApplyBuildingPayload(AttributeMap attr, bool dryRun)
		{
			BuildingPayloadReport result = default(BuildingPayloadReport);
			Realm realm = PlayerDataManager.Instance.GetActiveRealm();
			BaseBuildingManager bbm = Singleton<BaseBuildingManager>.Instance;
			BaseInitialBuildingPlacementStateController bibpc = BaseInitialBuildingPlacementStateController.Instance;
			// Without a placement controller, nothing is read and the default report is returned,
			// so template stays null and every count is 0.
			if (bibpc != null)
			{
				string templateID = attr.GetString(realm.faction.ToString(), null);
				result.level = attr.GetInt("level", 1);
				result.count = attr.GetInt("num", 0);
				// Levels outside 1..10 and a num of zero or less are rejected. When that happens,
				// the report keeps template null with all counts at 0.
				if (!String.IsNullOrEmpty(templateID) && result.count > 0 && result.level > 0 && result.level <= 10)
				{
					result.template = ResourceManager.Instance.TemplateDatabase.LookupBuilding(templateID);
					if (result.template != null)
					{
						List<BuildingInstance> similars = realm.BuildingManager.FindAllBuildingsByTemplateID(templateID);
						// The sort is ascending, so the lowest-level buildings are upgraded first.
						// When only some units are granted, they go to the buildings that gain the
						// most.
						similars.Sort(BuildingLevelSorter);

						if (result.template.HasTag("workshop"))
						{
							int buildLimit = result.template.GetBuildLimit(10);
							// This limits a workshop grant to the free slots. The result can be
							// zero or negative when the player is at or over the limit, and then
							// built clamps to 0.
							result.count = Mathf.Min(result.count, buildLimit - similars.Count);
						}
						else
						{
							// Since we've sorted the buildings in this category, we can be sure of the following special cases:
							// 1) If the building is higher level than the purchase, we get a no-op and continue
							for (int i = 0, n = Mathf.Min(result.count, similars.Count); i < n; i++)
							{
								BuildingInstance instance = similars[i];
								if (instance.level >= result.level)
								{
									result.nullop++;
									continue;
								}
								// 2) Otherwise the building is upgraded to the purchased level.
								result.upgraded++;
								if (!dryRun)
								{
									bbm.constructor.UpgradeBuildingToLevel(instance, result.level, true);
									if (instance.buildingTile != null)
									{
										instance.buildingTile.PlayCompletedEffect();
									}
									// This stores the running total after each upgrade. The value
									// written last equals the number of buildings upgraded in this
									// call.
									attr["upgraded"] = result.upgraded;
								}
							}
						}
					}
					else
					{
						Debug.LogError(string.Format("Template not found: {0}", templateID));
					}
				}
				else
				{
					Debug.LogError(string.Format("Error parsing payload: bid={0}, level={1}, num={2}", templateID, result.level, result.count));
				}
			}
			return result;
		}

		private IEnumerator ApplyPackage()
		{
			PlayerAccount playerAccount = PlayerDataManager.Instance.GetAccount();
			Realm playerRealm = PlayerDataManager.Instance.GetActiveRealm();

			// Package handling: 
			// Handle explicit, during-purchase items first.
			// Order of explicit purchases does not matter.
			IList<VirtualGoodFulfillment> activeFulfillments = playerAccount.PendingFulfillments;
			if (packageContents != null)
			{
				for (int i = 0; i < packageContents.Count; i++)
				{
					VGPackageItem candidate = packageContents[i];
					// Crystal items are credited here once, at purchase time. Their amount comes
					// from the item's own attributes.
					int amt = candidate.attributes == null ? 0 : candidate.attributes.GetInt(ATTR_AMOUNT, 0);
					if (candidate.type == VirtualGoodType.CRYSTAL && amt > 0)
					{
						// Explicit crystal purchasing
						PlayerAccount pa = PlayerDataManager.Instance.GetAccount();
						pa.UpdateCrystalBalance(pa.GetCrystalBalance() + amt, CurrencySpend.Undefined);
					}
				}
			}

			// locate our fullfillment object and tell it to verify its contents.
			VirtualGoodFulfillment fulfillment = null;
			for (int i = 0; i < activeFulfillments.Count; i++)
			{
				VirtualGoodFulfillment f = activeFulfillments[i];
				// Fulfillments are matched by both the realm and the template id, so the same
				// package bought in another realm is not picked.
				if (f.realmId == playerRealm.id && f.source.id == id)
				{
					fulfillment = f;
					break;
				}
			}
			if (fulfillment != null)
			{
				fulfillment.PerformAutomaticFulfillments();
				if (fulfillment.HasMoreStuff())
				{
					// The delay lets the automatic fulfillment results show before the continue
					// dialog opens.
					yield return new WaitForSeconds(Singleton<Tweakables>.Instance.UI.fulfillmentMessageDelay);
					// Alert user they should continue
					DialogManager dialogMan = Singleton<DialogManager>.Instance;
					dialogMan.ShowDialog("virtualgood.package_autofulfill.title", "virtualgood.package_autofulfill.message", "Continue");
				}
				playerRealm.RecordPackagePurchase(PurchaseTrackingCode);
			}
			yield break;
		}

		private static int GetResourceBoostAmount(ResourceCurrency currency, AttributeMap attr)
		{
			Realm realm = PlayerDataManager.Instance.GetActiveRealm();
			RealmInstance realmInstance = realm.data;
			float amountAsPercent = attr.GetFloat("fill");
			int maxCap = realmInstance.GetStorageCapacity(currency);
			// The fill fraction is multiplied by current storage capacity. Example: a fill of 0.25
			// with a capacity of 10000 gives 2500.
			int amount = Mathf.RoundToInt(amountAsPercent * maxCap);
			return amount;
		}

		///<summary>
		/// Gets the platform-specific product id if it
		/// exists for this purchasable good.
		///</summary>
		public string GetProductId()
		{
			return productId;
		}

		public bool ShouldEnable()
		{
			if (cost.resource == ResourceCurrency.CASH && IAPManager.Instance.GetProduct(this) == null)
			{
				return false;
			}
			else
			{
				// Disable gold/ iridium purchase if player storage is filled.
				if (type == VirtualGoodType.GOLD || type == VirtualGoodType.IRONITE)
				{
					ResourceCurrency currency = (type == VirtualGoodType.GOLD) ? ResourceCurrency.GOLD : ResourceCurrency.IRONITE;
					RealmInstance ri = PlayerDataManager.Instance.GetActiveRealm().data;
					// Boosts stay enabled while there is any free storage. The granted amount is
					// based on capacity, so part of it may not fit.
					return ri.GetAvailableStorage(currency) > 0;
				}
				else if (type == VirtualGoodType.PROTECTION)
				{
					RealmInstance ri = PlayerDataManager.Instance.GetActiveRealm().data;
					// A shield cannot be bought again until the current one has expired.
					return ri.shieldExpiry <= DateTime.UtcNow;
				}
				return true;
			}
		}

		/// <summary>
		/// Gets the disabled reason text. For virtual goods
		/// we should fallback to a generic store is full thing if
		/// they're disabled for any reason.
		/// </summary>
		/// <returns>The disabled reason.</returns>
		public string GetDisabledReason()
		{
			if (!ShouldEnable())
			{
				// The IAP check is repeated here so that a missing product takes precedence over
				// the type-specific reasons.
				if (cost.resource == ResourceCurrency.CASH && IAPManager.Instance.GetProduct(this) == null)
				{
					return Localization.Get(IAP_NOT_INITIALIZED);
				}
				switch (type)
				{
					case VirtualGoodType.GOLD:
					case VirtualGoodType.IRONITE:
						return Localization.Get(STORAGE_FULL);
					case VirtualGoodType.CRYSTAL:
						break;
					case VirtualGoodType.PROTECTION:
						return Localization.Get(ALREADY_SHIELDED);
					default:
						break;
				}
				return string.Empty;
			}
			return null;
		}

		private static int BuildingLevelSorter(BuildingInstance a, BuildingInstance b)
		{
			return a.level.CompareTo(b.level);
		}
	}
}
