/// <summary>
/// Three device screen kinds, declared in order, so their values are 0, 1 and 2.
/// </summary>
public enum ScreenType {
	iphoneWide,
	iphone,
	ipad
}
