/*
 * Groups the booster widgets and the skip-round button for one round. Init binds each configured
 * widget to a booster from the item database by index. Refresh(Round) then sets visibility from
 * the round's booster flags, and the Booster overloads redraw or animate only the widgets bound to
 * a given booster.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIBoostersController : MonoBehaviour {

	public UIskipRoundButton skipRoundBtn;
	public List<UIboosterWidgetTemplate> widgets;
	public UILabel headingLabel;


	[Serializable]
	public class UIboosterWidgetTemplate {
		public UIBoosterWidget controller;
		public int databaseId;
	}

	public void Init() {
		foreach(UIboosterWidgetTemplate widg in widgets) {
			widg.controller.booster = ItemDatabase.Instance.boosters[widg.databaseId];
		}
	}

	public void Refresh(RoundDatabase.Round round) {
		//show or hide the group
		bool isVisible = false;
		// Only the first three flags decide whether the heading shows.
		if (round.boosters[0] || round.boosters[1] || round.boosters[2]) {
			isVisible = true;
		}
		headingLabel.gameObject.SetActive(isVisible);

		RoundDatabase.Round.SaveData save = GameManager.Instance.GetRoundData(round);

		// Flag 0 belongs to the skip-round button, which is offered only while the round has no
		// saved stars.
		if (round.boosters[0] && save.stars == 0) {
			skipRoundBtn.Open();
		}
		else {
			skipRoundBtn.Close();
		}

		//Show or Hide
		int i = 1;
		foreach (UIboosterWidgetTemplate widg in widgets) {
			if (round.boosters[i++]) {
				widg.controller.Refresh();
			}
			else {
				widg.controller.Hide();
			}
		}
	}

	public void Refresh(Booster booster) {
		foreach(UIboosterWidgetTemplate widg in widgets) {
			if(widg.controller.booster == booster) {
				widg.controller.Refresh();
			}
		}
	}

	public void PostPurchaseAnim(Booster booster) {
		foreach(UIboosterWidgetTemplate widg in widgets) {
			if(widg.controller.booster == booster) {
				widg.controller.PlayPostPurchaseAnim();
			}
		}
	}
}
