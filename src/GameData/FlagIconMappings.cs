/*
 * Turns country codes into flag texture paths and language codes into flag sprite names through
 * two fixed tables. Both lookups upper-case their input first, so the tables hold upper-case keys
 * only. Both return null, not a fallback, when a code is not listed. GetTexture prefixes the
 * shared flag directory, while GetSpriteForLang returns the bare sprite name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameData
{
    public static class FlagIconMappings
    {
        /// <summary>
        /// Keys are two-letter upper-case country codes, and values are texture names without a
        /// directory, which GetTexture joins to flagTextureDirectory.
        /// </summary>
        private static readonly Dictionary<string, string> countryCodeToTexture = new Dictionary<string, string>()
        {
			{ "AD", "flag_andorra" },
			{ "AE", "flag_united_arab_emirates" },
			{ "AF", "flag_afghanistan" },
			{ "AG", "flag_ant_barb" },
			{ "AI", "flag_anguilla" },
			{ "AL", "flag_albania" },
			{ "AM", "flag_armenia" },
			{ "AO", "flag_angola" },
			{ "AR", "flag_argentina" },
			{ "AS", "flag_amer_samoa" },
			{ "AT", "flag_austria" },
			{ "AU", "flag_australia" },
			{ "AW", "flag_aruba" },
			{ "AZ", "flag_azerbaijan" },
			{ "BA", "flag_boz_herz" },
			{ "BB", "flag_barbados" },
			{ "BD", "flag_bangladesh" },
			{ "BE", "flag_belgium" },
			{ "BF", "flag_burkina_faso" },
			{ "BG", "flag_bulgaria" },
			{ "BH", "flag_bahrain" },
			{ "BI", "flag_burundi" },
			{ "BJ", "flag_benin" },
			{ "BM", "flag_bermuda" },
			{ "BN", "flag_brunei" },
			{ "BO", "flag_bolivia" },
			{ "BR", "flag_brazil" },
			{ "BS", "flag_bahamas" },
			{ "BT", "flag_bhutan" },
			{ "BV", "flag_bouvet_island" },
			{ "BW", "flag_botswana" },
			{ "BY", "flag_belarus" },
			{ "BZ", "flag_belize" },
			{ "CA", "flag_canada" },
			{ "CF", "flag_central_afr_rep" },
			{ "CH", "flag_switzerland" },
			{ "CK", "flag_cook_islands" },
			{ "CL", "flag_chile" },
			{ "CM", "flag_cameroon" },
			{ "CN", "flag_china" },
			{ "CO", "flag_colombia" },
			{ "CR", "flag_costa_rica" },
			{ "CU", "flag_cuba" },
			{ "CX", "flag_christmas_island" },
			{ "CZ", "flag_czech" },
			{ "DE", "flag_germany" },
			{ "DJ", "flag_djibouti" },
			{ "DK", "flag_denmark" },
			{ "DM", "flag_dominica" },
			{ "DO", "flag_dominican" },
			{ "DZ", "flag_algeria" },
			{ "EC", "flag_ecuador" },
			{ "EE", "flag_estonia" },
			{ "EG", "flag_egypt" },
			{ "ER", "flag_eritrea" },
			{ "ES", "flag_spain" },
			{ "ET", "flag_ethiopia" },
			{ "FI", "flag_finland" },
			{ "FJ", "flag_fiji" },
			{ "FK", "flag_falkland_isl" },
			{ "FO", "flag_faroe_isl" },
			{ "FR", "flag_france" },
			{ "GA", "flag_gabon" },
			{ "GB", "flag_GB" },
			{ "GD", "flag_grenada" },
			{ "GE", "flag_georgia" },
			{ "GG", "flag_guernsey" },
			{ "GH", "flag_ghana" },
			{ "GI", "flag_gibraltar" },
			{ "GL", "flag_greenland" },
			{ "GM", "flag_gambia" },
			{ "GR", "flag_greece" },
			{ "GT", "flag_guatemala" },
			{ "GU", "flag_guam" },
			{ "GY", "flag_guyana" },
			{ "HK", "flag_hong_kong" },
			{ "HN", "flag_honduras" },
			{ "HR", "flag_croatia" },
			{ "HT", "flag_haiti" },
			{ "HU", "flag_hungary" },
			{ "ID", "flag_indonesia" },
			{ "IE", "flag_ireland" },
			{ "IL", "flag_israel" },
			{ "IM", "flag_isle_of_man" },
			{ "IN", "flag_india" },
			{ "IQ", "flag_iraq" },
			{ "IR", "flag_iran" },
			{ "IS", "flag_iceland" },
			{ "IT", "flag_italy" },
			{ "JE", "flag_jersey" },
			{ "JM", "flag_jamaica" },
			{ "JO", "flag_jordan" },
			{ "JP", "flag_japan" },
			{ "KE", "flag_kenya" },
			{ "KG", "flag_kyrgystan" },
			{ "KH", "flag_cambodia" },
			{ "KI", "flag_kiribati" },
			{ "KP", "flag_north_korea" },
			{ "KR", "flag_south_korea" },
			{ "KW", "flag_kuwait" },
			{ "KY", "flag_cayman_islands" },
			{ "KZ", "flag_kazakhstan" },
			{ "LB", "flag_lebanon" },
			{ "LI", "flag_liechtenstein" },
			{ "LK", "flag_sri_lanka" },
			{ "LR", "flag_liberia" },
			{ "LS", "flag_lesotho" },
			{ "LT", "flag_lithuania" },
			{ "MA", "flag_morocco" },
			{ "MC", "flag_monaco" },
			{ "ME", "flag_montenegro" },
			{ "MG", "flag_madagascar" },
			{ "MH", "flag_marshall_islands" },
			{ "MK", "flag_macedonia" },
			{ "ML", "flag_mali" },
			{ "MN", "flag_mongolia" },
			{ "MO", "flag_macau" },
			{ "MT", "flag_malta" },
			{ "MU", "flag_mauritus" },
			{ "MV", "flag_maldives" },
			{ "MX", "flag_mexico" },
			{ "MY", "flag_malaysia" },
			{ "MZ", "flag_mozambique" },
			{ "NA", "flag_nanibia" },
			{ "NE", "flag_niger" },
			{ "NG", "flag_nigeria" },
			{ "NI", "flag_nicaragua" },
			{ "NL", "flag_netherlands" },
			{ "NO", "flag_norway" },
			{ "NP", "flag_nepal" },
			{ "NR", "flag_nauru" },
			{ "NU", "flag_niue" },
			{ "NZ", "flag_new_zealand" },
			{ "OM", "flag_oman" },
			{ "PA", "flag_panama" },
			{ "PE", "flag_peru" },
			{ "PH", "flag_philippines" },
			{ "PK", "flag_pakistan" },
			{ "PL", "flag_poland" },
			{ "PN", "flag_pitcaim_isl" },
			{ "PR", "flag_puerto_rico" },
			{ "PT", "flag_portugal" },
			{ "PW", "flag_palau" },
			{ "PY", "flag_paraguay" },
			{ "QA", "flag_qatar" },
			{ "RO", "flag_romania" },
			{ "RS", "flag_serbia" },
			{ "RU", "flag_russia" },
			{ "RW", "flag_rwanda" },
			{ "SA", "flag_saudi_arabia" },
			{ "SB", "flag_solomon_isl" },
			{ "SC", "flag_seychelles" },
			{ "SD", "flag_sudan" },
			{ "SE", "flag_sweden" },
			{ "SG", "flag_singapore" },
			{ "SI", "flag_slovenia" },
			{ "SL", "flag_sierra_leone" },
			{ "SM", "flag_san_marino" },
			{ "SN", "flag_senegal" },
			{ "SO", "flag_somalia" },
			{ "SR", "flag_suriname" },
			{ "ST", "flag_sao_tome" },
			{ "SV", "flag_el_salvador" },
			{ "SY", "flag_syria" },
			{ "SZ", "flag_swaziland" },
			{ "TG", "flag_togo" },
			{ "TH", "flag_thailand" },
			{ "TJ", "flag_tajikistan" },
			{ "TN", "flag_tunisia" },
			{ "TO", "flag_tonga" },
			{ "TR", "flag_turkey" },
			{ "TT", "flag_trinidad" },
			{ "TW", "flag_taiwan" },
			{ "UA", "flag_ukraine" },
			{ "UG", "flag_uganda" },
			{ "US", "flag_united_states" },
			{ "UY", "flag_uraguay" },
			{ "UZ", "flag_uzbekistan" },
			{ "VE", "flag_venezuela" },
			{ "VU", "flag_vanuatu" },
			{ "WF", "flag_wallis_futuna" },
			{ "WS", "flag_samoa" },
			{ "YE", "flag_yemen" },
			{ "ZA", "flag_south_africa" },
			{ "ZM", "flag_zambia" },
			{ "ZW", "flag_zimbabwe" },
        };
		
		/// <summary>
		/// Example: "gb" is upper-cased to "GB", found as "flag_GB", and returned as
		/// "Textures/Flags/flag_GB".
		/// </summary>
		public static string GetTexture(string countryCode)
		{
			string textureName;
			// A null countryCode throws on ToUpper before the lookup is reached, and any code not
			// in the table takes the null branch.
			if (!countryCodeToTexture.TryGetValue(countryCode.ToUpper(), out textureName))
			{
				// Callers must handle null, since no default flag is substituted here.
				return null;
			}
			
			return flagTextureDirectory + textureName;
		}
		
		/// <summary>
		/// Maps upper-cased language codes to sprite names, reusing country flag names so that each
		/// language shows one country's flag, e.g. "ES" gives "flag_mexico" and "EN" gives
		/// "flag_us_uk".
		/// </summary>
		private static readonly Dictionary<string, string> languageCodeToSpriteName = new Dictionary<string, string>()
		{
			{ "EN", "flag_us_uk" },
			{ "FR", "flag_france" },
			{ "DE", "flag_germany" },
			{ "IT", "flag_italy" },
			{ "ES", "flag_mexico" },
			{ "KO", "flag_south_korea" },
			{ "ZH", "flag_china" },
		};
		
		// Returns null on failure
		public static string GetSpriteForLang(string languageCode)
		{
			string spriteName;
			// Follows the same case rule as GetTexture: "ko" and "KO" both give
			// "flag_south_korea", and a null languageCode throws on ToUpper.
			if (!languageCodeToSpriteName.TryGetValue(languageCode.ToUpper(), out spriteName))
			{
				return null;
			}
			
			// No directory prefix is added here, unlike GetTexture, so this value is a sprite name
			// and not a texture path.
			return spriteName;
		}
		
		/// <summary>
		/// Static field initializers finish before any static method of the class runs, so
		/// GetTexture sees this value even though it is declared last.
		/// </summary>
		private static readonly string flagTextureDirectory = "Textures/Flags/";
    }
}
