/*
 * Shows a carousel of the interstitial banners whose images are cached, one at a time, with arrows
 * that wrap around and a row of crumbs marking the current one. Setup filters the banners from BMS
 * and builds the crumbs before showing the first; ShowBannerAtIndex updates the image, text, link
 * and crumbs and reports each impression. Closing only fires the Dismiss animation trigger, and
 * Destroy removes the object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace NORTALOR {
	public class Interstitial : MonoBehaviour, IBannerVisual
	{
		string m_dismissTriggerName = "Dismiss";

		[SerializeField] AspectRatioFitter m_aspectFitter;

		[SerializeField] Image m_banner;
		[SerializeField] UnityEngine.UI.Text m_text;
		[SerializeField] GameObject m_leftArrow;
		[SerializeField] GameObject m_rightArrow;
		[SerializeField] GameObject m_crumbs;
		[SerializeField] AudioSource m_audioSource;

		string m_url;

		int m_currentShowIndex = 0;
		List<Banner> m_showList = new List<Banner>();
		List<Image> m_crumbList = new List<Image>();
		BMS m_bmsInstance;

		System.Action m_onClose;
		OnBannerSnown m_onShow;
		OnBannerClicked m_onClick;

		public void Setup(BMS bmsInstance, System.Action onClose, OnBannerSnown onShow, OnBannerClicked onClick) {
			m_bmsInstance = bmsInstance;
			m_onClose = onClose;
			m_onShow = onShow;
			m_onClick = onClick;

			foreach (var banner in bmsInstance.Banners(Banner.Type.InterstitialRoulette))
			{
				if (banner.hasImageCached)
				{
					m_showList.Add(banner);
				}
			}

			// The first child of m_crumbs serves as the template, and one copy is added for each
			// further banner, so crumb i matches banner i.
			var crumbPrefab = m_crumbs.transform.GetChild(0).GetComponent<Image>();

			m_crumbList.Add(crumbPrefab);
			for (int i = 1; i < m_showList.Count; i++)
			{
				m_crumbList.Add(Instantiate(crumbPrefab, m_crumbs.transform));
			}

			ShowBannerAtIndex(0);
		}

		void ShowBannerAtIndex(int index)
		{
			var sprite = m_showList[index].cachedImage;
			// The aspect fitter takes the texture's width over its height; for example, 600 by 300
			// gives 2.
			var aspect = (float)sprite.texture.width / sprite.texture.height;
			m_aspectFitter.aspectRatio = aspect;
			m_banner.sprite = sprite;

			m_text.text = m_showList[index].localizedText;

			m_url = m_showList[index].url;

			bool moreBanners = m_showList.Count >= 2;
			m_leftArrow.SetActive(moreBanners);
			m_rightArrow.SetActive(moreBanners);
			m_crumbs.SetActive(moreBanners);

			// All crumbs are dimmed to half alpha, and then only the current one is made fully
			// white.
			foreach (var crumb in m_crumbList)
			{
				crumb.color = new Color(1, 1, 1, 0.5f);
			}

			m_crumbList[index].color = Color.white;

			m_onShow?.Invoke(m_showList[index].identifier, m_showList[index].advertiser, m_showList[index].campaign);
		}

		void PlayClickSound()
		{
			if (m_bmsInstance.soundEnabled)
			{
				m_audioSource.Play();
			}
		}

		// Button control
		public void OnClickThrough()
		{
			Application.OpenURL(m_url);
			PlayClickSound();

			// m_url was set by the last ShowBannerAtIndex, which always received
			// m_currentShowIndex, so the opened link and the reported banner match.
			m_onClick?.Invoke(m_showList[m_currentShowIndex].identifier, m_showList[m_currentShowIndex].advertiser, m_showList[m_currentShowIndex].campaign);
		}

		public void OnLeftArrow()
		{
			// Adding Count before the modulo keeps the result non-negative: with 3 banners, index
			// 0 wraps to (0 - 1 + 3) % 3 = 2.
			m_currentShowIndex = (m_currentShowIndex - 1 + m_showList.Count) % m_showList.Count;
			ShowBannerAtIndex(m_currentShowIndex);
			PlayClickSound();
		}

		public void OnRightArrow()
		{
			m_currentShowIndex = (m_currentShowIndex + 1) % m_showList.Count;
			ShowBannerAtIndex(m_currentShowIndex);
			PlayClickSound();
		}

		public void OnCloseButton()
		{
			GetComponent<Animator>().SetTrigger(m_dismissTriggerName);

			m_onClose?.Invoke();
			PlayClickSound();
		}

		// Animation control
		public void Destroy()
		{
			GameObject.Destroy(gameObject);
		}
	}
}
