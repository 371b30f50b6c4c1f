/*
 * Classifies the screen into a layout type by its long-to-short side ratio, so portrait and
 * landscape give the same result.
 */
using System;
using UnityEngine;

public static class Device {
	// by aspect ratio: 16:9 (and wider) -> iphoneWide, 3:2 -> iphone, 4:3 -> ipad
	public static ScreenType screenType {
		get {
			float aspect = (float)Math.Max(Screen.width, Screen.height) / Math.Max(1, Math.Min(Screen.width, Screen.height));
			if (aspect >= 1.64f) {
				return ScreenType.iphoneWide;
			}
			if (aspect >= 1.42f) {
				return ScreenType.iphone;
			}
			return ScreenType.ipad;
		}
	}
}
