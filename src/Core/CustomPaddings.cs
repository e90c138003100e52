/*
 * Holds a shared horizontal inset value of 30 for iOS.
 */
namespace Core;

public static class CustomPaddings {
	public static readonly int IOSHorizontalSafeArea = 30;
}
