/*
 * Maps the downloaded XML onto banner objects with XmlSerializer and gives each banner helpers
 * that go through the owning BMS for images and the locale. A Banner's BMS reference is set only
 * by SetupBMSInstance, which ParseConfig calls for each banner before use.
 */
using System.Xml;
using System.Xml.Serialization;

namespace NORTALOR {
	[System.Serializable]
	[XmlRoot("remotedata")]
	public class RemoteData
	{
		public Banner[] banners;
	}

	[XmlType("banner")]
	public class Banner
	{
		public enum Type
		{
			Unknown,
			InterstitialRoulette,
			MoreGames
		}

		[XmlAttribute("id")]
		public string identifier;

		[XmlAttribute("image_id")]
		public string imageId;

		[XmlAttribute("type")]
		public string type;

		[XmlElement("url")]
		public string url;

		[XmlElement("advertiser")]
		public string advertiser;

		[XmlElement("campaign")]
		public string campaign;

		[XmlElement("text")]
		public Text text;

		BMS m_bms;

		internal Type bannerType
		{
			get
			{
				// Strings other than the two known ones map to Unknown, which BMS does not keep.
				switch (type)
				{
					case "interstitial_roulette":
						return Type.InterstitialRoulette;
					case "more_games_gallery":
						return Type.MoreGames;
					default:
						return Type.Unknown;
				}
			}
		}

		internal void SetupBMSInstance(BMS bms)
		{
			m_bms = bms;
		}

		internal bool hasImageCached
		{
			get
			{
				return m_bms.HasCachedImage(this);
			}
		}

		internal UnityEngine.Sprite cachedImage {
			get
			{
				return m_bms.GetCachedImage(this);
			}
		}

		internal string localizedText
		{
			get
			{
				return text.Localized(m_bms.locale);
			}
		}
	}

	[XmlType("text")]
	public class Text
	{
		/// <summary>
		/// Collects every child element of text; each element's name is matched as a locale.
		/// </summary>
		[XmlAnyElement]
		public System.Xml.XmlNode[] localizations;

		internal string Localized(string locale)
		{
			string defaultText = "Download";
			// A text element with no children leaves this array null, and the default stays.
			foreach (var localization in localizations ?? new System.Xml.XmlNode[0])
			{
				// A locale match returns at once, while an "en" entry is only a fallback. Example:
				// locale "fr" with en and de children returns the en text.
				if (locale.Equals(localization.Name))
				{
					return localization.InnerText;
				}

				if ("en".Equals(localization.Name))
				{
					defaultText = localization.InnerText;
				}
			}

			return defaultText;
		}
	}
}
