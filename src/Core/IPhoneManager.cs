using iOS = Microsoft.Maui.Controls.PlatformConfiguration.iOS;
using iOSPage = Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific.Page;

namespace Core;

public static class IPhoneManager {
	// Keeps a page clear of the notch on iPhones that have one (models not in IPhoneModelNames.SafeAreaNotNeededList).
	public static void SetSafeZoneArea(Page page) {
		if (DeviceInfo.Current.Platform == DevicePlatform.iOS && !IPhoneModelNames.SafeAreaNotNeededList.Contains(DeviceInfo.Current.Model))
			iOSPage.SetUseSafeArea(page.On<iOS>(), true);
	}
}
