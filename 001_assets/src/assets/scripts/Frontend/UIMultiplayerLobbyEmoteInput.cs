/*
 * Turns a press and release on this widget into an emote direction sent to the menu. A release
 * within 100 units of the press point is Centre. Otherwise, a swipe whose vertical drift is under
 * 70 is Left or Right, one whose horizontal drift is under 70 is Up or Down, and a diagonal with
 * both at 70 or more sends nothing.
 */
using UnityEngine;

public class UIMultiplayerLobbyEmoteInput : MonoBehaviour {
	
	public UIMultiplayerMenu menu;
	
	public enum EmoteGroup {
		Centre,
		Left,
		Right,
		Up,
		Down
	}
	
	bool dragStarted = false;
	Vector3 dragStartOffset = Vector3.zero;
	
	Vector2 initialPos;
	
	public void OnPress (bool pressed)
	{
		if (pressed) {
			UICamera.currentTouch.clickNotification = UICamera.ClickNotification.Always;
			dragStarted = false;
			dragStartOffset = Vector2.zero;
			// Saved so the release can measure the swipe from where the touch began.
			initialPos = UICamera.currentTouch.pos;
		}
		else {

			Vector2 offset = (UICamera.currentTouch.pos - initialPos);
			
			if (offset.magnitude < 100) {
				menu.OnLocalEmote(EmoteGroup.Centre);
			}
			else if (Mathf.Abs(offset.y) < 70)
			{
				if (offset.x > 0)
				{
					menu.OnLocalEmote(EmoteGroup.Right);
				}
				else
				{
					menu.OnLocalEmote(EmoteGroup.Left);
				}
			}
			else if (Mathf.Abs(offset.x) < 70)
			{
				if (offset.y > 0)
				{
					menu.OnLocalEmote(EmoteGroup.Up);
				}
				else
				{
					menu.OnLocalEmote(EmoteGroup.Down);
				}
			}
		}
	}
}
