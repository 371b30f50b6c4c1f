using UnityEngine;
using BrameRel;

/// <summary>
/// A script that controls the component on the race hud that handles race results.
/// </summary>
public class UIRacerResult : MonoBehaviour
{
	public UILabel racePosition;
	public UILabel racerName;
	public UILabel award;
	public UI2DSprite awardIcon;
	
	/// <summary>
	/// Hash comes from the caller, not from the fields. Rows given the same value hash alike, while
	/// Equals still compares references.
	/// </summary>
	int hashCode;

	public override int GetHashCode()
	{
		return hashCode;
	}


	public void Initialise(bool finished, int pos, string name, int awardAmount, Color textColor, int hashCode)
	{
		this.hashCode = hashCode;

		// Racers still driving show "..." instead of a position.
		if (finished)
			racePosition.text = pos + ".";
		else // if live
			racePosition.text = "...";

		racerName.text = name;
		award.text = awardAmount.ToString();
		// The award amount and its icon are hidden for zero or negative awards.
		awardIcon.gameObject.SetActive(awardAmount > 0);
		award.gameObject.SetActive(awardAmount > 0);
		racePosition.color = textColor;
		racerName.color = textColor;
		award.color = textColor;
		
		gameObject.SetActive(true);
	}
}
