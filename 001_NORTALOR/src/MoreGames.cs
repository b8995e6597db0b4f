/*
 * Fills up to three fixed slots with the first three more-games banners, hides slots that have no
 * banner and reports an impression for each filled slot. Unlike the interstitial, it does not
 * filter banners by cached image. Each slot's button opens its stored link and reports a click;
 * closing only fires the Dismiss animation trigger, and Destroy removes the object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace NORTALOR {
	public class MoreGames : MonoBehaviour, IBannerVisual
	{
		string m_dismissTriggerName = "Dismiss";

		[SerializeField] Image m_banner1;
		[SerializeField] Image m_banner2;
		[SerializeField] Image m_banner3;

		[SerializeField] GameObject m_button1;
		[SerializeField] GameObject m_button2;
		[SerializeField] GameObject m_button3;

		[SerializeField] UnityEngine.UI.Text m_text1;
		[SerializeField] UnityEngine.UI.Text m_text2;
		[SerializeField] UnityEngine.UI.Text m_text3;

		[SerializeField] AudioSource m_audioSource;

		string m_link1;
		string m_link2;
		string m_link3;

		/// <summary>
		/// Holds the live list from BMS.Banners, which ParseConfig clears and refills in place, so
		/// the click handlers index it as it is at click time.
		/// </summary>
		IReadOnlyList<Banner> m_showList;

		BMS m_bmsInstance;

		System.Action m_onClose;
		OnBannerSnown m_onShown;
		OnBannerClicked m_onClicked;

		public void Setup(BMS bmsInstance, System.Action onClose, OnBannerSnown onShow, OnBannerClicked onClick) {
			m_bmsInstance = bmsInstance;
			m_onClose = onClose;
			m_onShown = onShow;
			m_onClicked = onClick;

			m_showList = bmsInstance.Banners(Banner.Type.MoreGames);

			// Each button is hidden first and shown only if the list reaches its index, and
			// banners past the third are never shown. Example: two banners fill slots 1 and 2 and
			// leave slot 3 hidden.
			m_button1.SetActive(false);
			if (m_showList.Count >= 1)
			{
				m_button1.SetActive(true);
				m_text1.text = m_showList[0].localizedText;
				m_banner1.sprite = bmsInstance.GetCachedImage(m_showList[0]);
				m_link1 = m_showList[0].url;
				m_onShown?.Invoke(m_showList[0].identifier, m_showList[0].advertiser, m_showList[0].campaign);
			}

			m_button2.SetActive(false);
			if (m_showList.Count >= 2)
			{
				m_button2.SetActive(true);
				m_text2.text = m_showList[1].localizedText;
				m_banner2.sprite = bmsInstance.GetCachedImage(m_showList[1]);
				m_link2 = m_showList[1].url;
				m_onShown?.Invoke(m_showList[1].identifier, m_showList[1].advertiser, m_showList[1].campaign);
			}

			m_button3.SetActive(false);
			if (m_showList.Count >= 3)
			{
				m_button3.SetActive(true);
				m_text3.text = m_showList[2].localizedText;
				m_banner3.sprite = bmsInstance.GetCachedImage(m_showList[2]);
				m_link3 = m_showList[2].url;
				m_onShown?.Invoke(m_showList[2].identifier, m_showList[2].advertiser, m_showList[2].campaign);
			}
		}

		void PlayClickSound()
		{
			if (m_bmsInstance.soundEnabled)
			{
				m_audioSource.Play();
			}
		}

		// Button control
		public void OnBanner1()
		{
			// Opens the link stored at Setup, while the click report reads m_showList as it is at
			// click time.
			Application.OpenURL(m_link1);
			PlayClickSound();

			m_onClicked?.Invoke(m_showList[0].identifier, m_showList[0].advertiser, m_showList[0].campaign);
		}

		public void OnBanner2()
		{
			Application.OpenURL(m_link2);
			PlayClickSound();

			m_onClicked?.Invoke(m_showList[1].identifier, m_showList[1].advertiser, m_showList[1].campaign);
		}

		public void OnBanner3()
		{
			Application.OpenURL(m_link3);
			PlayClickSound();

			m_onClicked?.Invoke(m_showList[2].identifier, m_showList[2].advertiser, m_showList[2].campaign);
		}

		public void OnClose()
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
