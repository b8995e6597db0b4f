/*
 * Defines the impression and click callbacks, and the interface that BMS.Show uses to hand them to
 * a spawned banner prefab.
 */
namespace NORTALOR {
	public delegate void OnBannerSnown(string bannerId, string advertiser, string campaign);
	public delegate void OnBannerClicked(string bannerId, string advertiser, string campaign);

	internal interface IBannerVisual
	{
		void Setup(BMS bmsInstance, System.Action onClose, OnBannerSnown onShown, OnBannerClicked onClicked);
	}
}
