/*
 * Fetches a banner configuration as XML from a remote server, caches it and each banner's image in
 * the app's temporary cache folder, and spawns UI prefabs that show the banners. Initialize must
 * run first: it creates the per-type lists, then LoadConfig parses any cached config at once and
 * starts a download when the saved timestamp is stale. Both paths feed ParseConfig, which refills
 * the shared lists and starts image downloads. Show checks readiness, instantiates the matching
 * prefab under a canvas and passes this instance through IBannerVisual, so the visual reads
 * banners, images, locale and sound back from here.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;

namespace NORTALOR {
	public class BMS : MonoBehaviour
	{
		public enum ServerEnvironment
		{
			Production,
			Demo,
		}

		public enum Game
		{
			DimaTestGame,
			MergeNommies,
			Custom,
		}

		public enum Store
		{
			IosAppStore,
			AndroidGooglePlay,
		}

		const string m_soundEnabledKey = "zepto_bms_enable_sound";
		const string m_timestampKey = "zepto_bms_config_timestamp";
		const string m_localeKey = "zepto_bms_locale";

		const string m_productionUrl = "https://bms.promo-banners.example/feeder";
		const string m_demoUrl = "https://demo.bms.promo-banners-dev.example/bms-feeder";

		ServerEnvironment m_environment;
		Store m_store;
		string m_gameCode = "empty";

		/// <summary>
		/// Only the two displayable types get a list; ParseConfig drops banners of any other type,
		/// and lookups with another key throw.
		/// </summary>
		Dictionary<Banner.Type, List<Banner>> m_cachedBanners;

		GameObject m_interstitialPrefab;
		GameObject m_moreGamesPrefab;

		Canvas m_nearestParentCanvas;

		public void Initialize(ServerEnvironment environment, Store store, string gameCode)
		{
			m_cachedBanners = new Dictionary<Banner.Type, List<Banner>>();
			m_cachedBanners[Banner.Type.InterstitialRoulette] = new List<Banner>();
			m_cachedBanners[Banner.Type.MoreGames] = new List<Banner>();

			m_environment = environment;
			m_store = store;
			m_gameCode = gameCode;

			LoadConfig();
		}

		void LoadConfig()
		{
			// This is the same path DownloadFreshConfig writes to, so a previous run's config is
			// shown before any network request.
			var cachePath = Path.Combine(Application.temporaryCachePath, "zeptobms/config.xml");
			if (File.Exists(cachePath))
			{
				var rawText = File.ReadAllText(cachePath);
				// A cached body that fails to deserialize is skipped, so the download below can
				// replace it.
				try
				{
					ParseConfig(rawText);
				}
				catch (System.InvalidOperationException e)
				{
					UnityEngine.Debug.Log(e.Message);
				}
			}

			float timeout = 10;
			// The timestamp is only written after a successful download, and the default of 0
			// makes the first run always download. Example: saved at 1000 s and now 1005 s gives
			// 5, so no download; at 1011 s it gives 11, above the 10 s timeout, so a download
			// starts.
			float configTimeStamp = PlayerPrefs.GetFloat(m_timestampKey, 0);
			if (((float)(System.DateTime.UtcNow - System.DateTime.UnixEpoch).TotalSeconds - configTimeStamp) > timeout)
			{
				StartCoroutine(DownloadFreshConfig());
			}
		}

		void ParseConfig(string rawText)
		{
			var serializer = new XmlSerializer(typeof(RemoteData));
			var stream = new MemoryStream(Encoding.UTF8.GetBytes(rawText));
			// DTDs are ignored and no resolver is set, so no external resources are fetched while
			// reading.
			var reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null });
			RemoteData remoteData = (RemoteData)serializer.Deserialize(reader);

			// The lists are cleared only after Deserialize succeeds, so a body that throws leaves
			// the previous banners in place; clearing makes a second parse replace the banners
			// instead of appending to them.
			foreach (var v in m_cachedBanners.Values)
			{
				v.Clear();
			}

			if (remoteData.banners != null)
			{
				foreach (var banner in remoteData.banners)
				{
					// The back-reference must be set before any banner property that reads images
					// or the locale is used.
					banner.SetupBMSInstance(this);

					if (!HasCachedImage(banner))
					{
						StartCoroutine(CacheImage(banner));
					}

					List<Banner> banners;
					if (m_cachedBanners.TryGetValue(banner.bannerType, out banners))
					{
						banners.Add(banner);
					}
				}
			}
		}

		public bool IsReadyToShow(Banner.Type type)
		{
			// TakeWhile counts only the leading banners with cached images, so this is true
			// exactly when the first banner of the type has its image on disk or has no image id;
			// an empty list gives false.
			return m_cachedBanners[type].TakeWhile(HasCachedImage).Count() >= 1;
		}

		GameObject interstitialPrefab
		{
			get
			{
				// Unity's null check reloads from Resources on each call until a load succeeds,
				// then reuses the loaded prefab.
				if (m_interstitialPrefab == null)
				{
					m_interstitialPrefab = Resources.Load("Interstitial/Interstitial") as GameObject;
				}

				return m_interstitialPrefab;
			}
		}

		GameObject moreGamesPrefab
		{
			get
			{
				if (m_moreGamesPrefab == null)
				{
					m_moreGamesPrefab = Resources.Load("MoreGames/MoreGames") as GameObject;
				}

				return m_moreGamesPrefab;
			}
		}

		Canvas nearestParentCanvas
		{
			get
			{
				if (m_nearestParentCanvas == null)
				{
					m_nearestParentCanvas = GetComponentInParent<Canvas>();
				}

				return m_nearestParentCanvas;
			}
		}

		public void Show(Banner.Type type, System.Action onClose, OnBannerSnown onShow, OnBannerClicked onClick)
		{
			Show(type, nearestParentCanvas, onClose, onShow, onClick);
		}

		public void Show(Banner.Type type, Canvas canvas, System.Action onClose, OnBannerSnown onShow, OnBannerClicked onClick)
		{
			// When the type is not ready the call does nothing and none of the callbacks fire.
			if (!IsReadyToShow(type))
			{
				return;
			}

			GameObject prefab = null;
			switch (type)
			{
				case Banner.Type.InterstitialRoulette:
					prefab = interstitialPrefab;
					break;
				case Banner.Type.MoreGames:
					prefab = moreGamesPrefab;
					break;
			}

			// The prefab root must carry a component implementing IBannerVisual; its Setup is what
			// fills the visual from this instance's banner lists.
			var instance = Instantiate(prefab, canvas.transform);
			instance.GetComponent<IBannerVisual>().Setup(this, onClose, onShow, onClick);
		}

		string serverUrl
		{
			get
			{
				switch (m_environment)
				{
					default:
					case ServerEnvironment.Production:
						return m_productionUrl;
					case ServerEnvironment.Demo:
						return m_demoUrl;
				}
			}
		}

		string bmsGameCode
		{
			get
			{
				return m_gameCode;
			}
		}

		string platform
		{
			get
			{
				switch (m_store)
				{
					case Store.IosAppStore:
						return "iphone";
					case Store.AndroidGooglePlay:
						return "android";
					// Store values not listed fall back to the Android value, here and in store
					// below.
					default:
						return "android";
				}
			}
		}

		string store
		{
			get
			{
				switch (m_store)
				{
					case Store.IosAppStore:
						return "appleAppStore";
					case Store.AndroidGooglePlay:
						return "google";
					default:
						return "google";
				}
			}
		}

		IEnumerator DownloadFreshConfig()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(serverUrl);
			sb.Append("/csp");
			sb.Append("?app=" + bmsGameCode);
			sb.Append("&fv=4");
			sb.Append("&platform=" + platform);
			sb.Append("&store=" + store);

			sb.Append("&d=more_games_gallery%3A600x220%2Cinterstitial_roulette%3A768x1136");
			Debug.Log(sb.ToString());

			var uri = new System.Uri(sb.ToString());

			using var www = UnityEngine.Networking.UnityWebRequest.Get(uri);
			yield return www.SendWebRequest();

			// On failure nothing is written and the timestamp keeps its old value, so the next
			// start tries again.
			if (www.isNetworkError || www.isHttpError)
			{
				UnityEngine.Debug.Log(www.error);
			}
			else
			{
				var text = www.downloadHandler.text;
				var savePath = Path.Combine(Application.temporaryCachePath, "zeptobms/config.xml");
				// The directory is created before writing, since WriteAllText does not create
				// missing folders.
				Directory.CreateDirectory(Path.Combine(Application.temporaryCachePath, "zeptobms"));
				File.WriteAllText(savePath, text);
				// The response is written to disk before parsing, so a body that fails to
				// deserialize stays cached until the next start skips it and downloads again.
				ParseConfig(text);

				// This is set only after ParseConfig returns, so a body that throws never
				// refreshes the timestamp.
				var timeStamp = (float)(System.DateTime.UtcNow - System.DateTime.UnixEpoch).TotalSeconds;
				PlayerPrefs.SetFloat(m_timestampKey, timeStamp);
			}
		}

		IEnumerator CacheImage(Banner banner)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(serverUrl);
			sb.Append("/images");
			sb.Append("?id=" + banner.imageId);

			var filePath = CachedImagePath(banner.imageId);
			// A null path means the image id would resolve outside the cache directory, and no
			// request is made.
			if (filePath == null)
			{
				yield break;
			}

			var uri = new System.Uri(sb.ToString());

			using var www = UnityEngine.Networking.UnityWebRequest.Get(uri);

			// Streams the body straight to the cache file; the file's presence is what
			// HasCachedImage later checks, so the body of a failed request is deleted.
			www.downloadHandler = new UnityEngine.Networking.DownloadHandlerFile(filePath);

			yield return www.SendWebRequest();

			if (www.isNetworkError || www.isHttpError)
			{
				UnityEngine.Debug.Log(www.error);
				File.Delete(filePath);
			}
		}

		/// <summary>
		/// Resolves the id against the cache directory and returns null if the result falls outside
		/// it. Example: "a.png" gives &lt;cache&gt;/zeptobms/a.png, while "../a.png" resolves to
		/// &lt;cache&gt;/a.png and returns null. The trailing separator on the prefix stops a
		/// sibling folder such as &lt;cache&gt;/zeptobms2 from matching.
		/// </summary>
		string CachedImagePath(string imageId)
		{
			var baseDir = Path.GetFullPath(Path.Combine(Application.temporaryCachePath, "zeptobms"));
			var prefix = baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseDir : baseDir + Path.DirectorySeparatorChar;
			var fullPath = Path.GetFullPath(Path.Combine(baseDir, imageId));
			return fullPath.StartsWith(prefix, System.StringComparison.Ordinal) ? fullPath : null;
		}

		internal bool HasCachedImage(Banner banner)
		{
			// A banner with no image id counts as cached, so it never triggers a download and can
			// make its type ready.
			if (banner.imageId == null)
			{
				return true;
			}

			var cachePath = CachedImagePath(banner.imageId);
			return cachePath != null && File.Exists(cachePath);
		}

		internal Sprite GetCachedImage(Banner banner)
		{
			var cachePath = CachedImagePath(banner.imageId);
			if (cachePath != null && File.Exists(cachePath))
			{
				var bytes = File.ReadAllBytes(cachePath);
				// The 1x1 texture is a placeholder that LoadImage resizes to the file's size; each
				// call builds a new texture and a new sprite with a centred pivot.
				Texture2D tex = new Texture2D(1, 1);
				tex.LoadImage(bytes);
				return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
			}

			// Returns null when the id resolves outside the cache or the file is not on disk yet.
			return null;
		}

		public bool soundEnabled
		{
			get
			{
				// An unset key reads as 0, so sound stays off until a value is stored.
				return PlayerPrefs.GetInt(m_soundEnabledKey) > 0;
			}
			set
			{
				PlayerPrefs.SetInt(m_soundEnabledKey, value ? 1 : 0);
			}
		}

		internal IReadOnlyList<Banner> Banners(Banner.Type type)
		{
			// Returns the same list that ParseConfig refills, so holders of it see later
			// refreshes.
			return m_cachedBanners[type];
		}

		public string locale
		{
			get
			{
				return PlayerPrefs.GetString(m_localeKey, "en");
			}
			set
			{
				PlayerPrefs.SetString(m_localeKey, value);
			}
		}
	}
}
