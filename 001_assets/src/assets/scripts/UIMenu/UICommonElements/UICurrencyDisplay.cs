/*
 * Shows the player's coins and gems and animates changes to them with icons that fly to the
 * labels. The currencies array is indexed by the CurrencyType value, so its order must match the
 * enum. Refresh writes the saved balances into the labels unless ignoreChanges is set. The
 * count-up coroutine instead raises a label step by step as each flying icon lands. The label text
 * is also parsed back into numbers, which callers use as the start value of a count-up.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections;

public class UICurrencyDisplay : UItransition {
    public Transform flyingCurrencyContainer;
    public currencyTemplate[] currencies;
    public UI2DSprite coinDoublerSprite;
    public GameObject plusBtn;

    [Serializable]
    public class currencyTemplate {
        public UI2DSprite iconSprite;
        public UILabel label;
        public GameObject prefab;
        public Transform target;
        public Sprite icon;
        public string soundName;
    }

    /// <summary>
    /// Static, so it is shared by every instance; while it is true, Refresh leaves the labels
    /// alone. CancelAnimations clears it.
    /// </summary>
    public static bool ignoreChanges = false;

    public Sprite GetCurrencySprite(CurrencyType currency) {
        return currencies[(int)currency].icon;
    }

    public int coinsDisplayed {
        get {
            return DisplayedTextToInt(currencies[(int)CurrencyType.coins].label.text);
        }
    }

    public int gemsDisplayed {
        get {
            return DisplayedTextToInt(currencies[(int)CurrencyType.gems].label.text);
        }
    }

    /// <summary>
    /// Strips every character of the current locale's group separator and parses what remains,
    /// matching the N0 format written by SetLabelText; int.Parse throws if the label is empty or
    /// not numeric.
    /// </summary>
    private int DisplayedTextToInt(string text) {
        //removes the locale's group separator
        // 10,000 to 10000
        char[] splitChar = System.Globalization.NumberFormatInfo.CurrentInfo.NumberGroupSeparator.ToCharArray();
        int amount = 0;

        while ((amount = text.IndexOfAny(splitChar)) >= 0) {
            text = text.Remove(amount, 1);
        }

        amount = int.Parse(text);

        return amount;
    }

    public override void Open() {
        base.Open();
    }

    public override void Close(bool transition) {
        base.Close(transition);
    }

    public void Refresh() {
        if (ignoreChanges) return;

        SetLabelText(game.playerSettings.coins, CurrencyType.coins);
        SetLabelText(game.playerSettings.gems, CurrencyType.gems);

        RefreshCoinDoubler();
    }

    public void ActivatePlusBtn(bool state) {
        plusBtn.SetActive(state);
    }

    private void RefreshCoinDoubler() {
        if (game.playerSettings.coinDoubler) {
            coinDoublerSprite.alpha = 1;
        }
        else {
            coinDoublerSprite.alpha = 0;
        }
    }

    /// <summary>
    /// The balance goes up by one only when the icon lands, at the same moment its label pulses.
    /// </summary>
    public void AddSingleCurrency(Vector3 fromPos, CurrencyType type) {
        SpawnFlyingCurrency(fromPos, type, () => {
            PulseLabel(type);

            switch (type) {

                case CurrencyType.coins:
                    GameManager.Instance.playerSettings.AddCoins(1, true);
                    break;

                case CurrencyType.gems:
                    GameManager.Instance.playerSettings.gems += 1;
                    break;
            }
        });
    }

    public void AddCurrencyAnim(int FromAmount, Vector3 fromPos, CurrencyType type) {
        // A coroutine cannot start on an inactive object, so the count-up is skipped with a
        // warning; the balance itself is not touched here.
        if (gameObject.activeInHierarchy) {
            StartCoroutine(_AddCurrencyAnim(FromAmount, fromPos, type));
        }
        else {
            Debug.LogWarning("Could not start Coroutine _AddCurrencyAnim() becuase gameObject was inactive!");
        }
    }

    /// <summary>
    /// Stops the currency sounds, rewrites the labels from the saved balances and stops any running
    /// count-up.
    /// </summary>
    public void CancelAnimations() {
        AudioController.Stop("Coins27");
        AudioController.Stop("coins_multiple");
        AudioController.Stop("gem1");

        ignoreChanges = false;
        Refresh();

        StopAllCoroutines();
    }

    private IEnumerator _AddCurrencyAnim(int from, Vector3 spawnPt, CurrencyType type) {
        PulseLabel(type);
        AudioController.Play(currencies[(int)type].soundName);

		// The difference is split into about 80 steps of at least 1, rounded. Example: counting
		// from 1000 to 1500 gives 500 / 80 = 6.25, so steps of 6 every 0.025 s, about 84 ticks or
		// roughly 2 s.
		float amountPerFrame = (game.playerSettings.GetCurrencyAmount(type) - from) / 80f;
        int perFrame = Mathf.RoundToInt(Mathf.Clamp(amountPerFrame, 1, float.PositiveInfinity));
        
        while (from < game.playerSettings.GetCurrencyAmount(type)) {
            from += perFrame;
            // Clamping keeps the last step from passing the balance.
            from = Mathf.Clamp(from, 0, game.playerSettings.GetCurrencyAmount(type));

            // A zero spawn point spawns no icons, so the loop then writes no labels.
            if (spawnPt != Vector3.zero) {
                // The value is copied per step so each icon's callback writes the amount reached
                // when that icon spawned, not the final one.
                int amount = from;
                SpawnFlyingCurrency(spawnPt, type, () => {
                    SetLabelText(amount, type);
                });
            }
            yield return new WaitForSeconds(0.025f);
        }

        // The sound stops when counting ends, while the last icons may still be in flight.
        AudioController.Stop(currencies[(int)type].soundName);
    }

    //scale pulse the labels
    private void PulseLabel(CurrencyType type) {
        Transform labelTr = currencies[(int)type].label.transform;
        labelTr.localScale = Vector3.one;
        // Ping-pong over 2 iterations scales from 1 to 1.1 and back, 0.2 s in all.
        Go.to(labelTr,0.1f, new GoTweenConfig().scale(1.1f)
                      .setEaseType(GoEaseType.QuadIn)
                      .setIterations(2, GoLoopType.PingPong)
        );
    }

	void SetLabelText (int value, CurrencyType type) {
		currencies[(int)type].label.text = value.ToString("N0");
	}

    private void SpawnFlyingCurrency(Vector3 startPos, CurrencyType type, System.Action OnComplete) {
        //sscatter spwan pt
        startPos += UnityEngine.Random.onUnitSphere * 0.1f;

        Vector3 endPt = currencies[(int)type].target.position;
        endPt += UnityEngine.Random.onUnitSphere * 0.02f;
        
        //spawn it
        Transform flyingIcon = TrashMan.spawn(currencies[(int)type].prefab, startPos, Quaternion.identity).transform;
        flyingIcon.parent = flyingCurrencyContainer;
        flyingIcon.GetComponent<UI2DSprite>().ParentHasChanged();
        flyingIcon.position = startPos;
        flyingIcon.localScale = Vector3.one;
        
        // tween it
        Go.to(flyingIcon, 0.5f, new GoTweenConfig().scale(1)
                      .position(endPt)
                      .setEaseType(GoEaseType.QuadOut)
                      .onComplete((thisTween) => {
            // The icon is despawned before the callback runs.
            TrashMan.despawn(flyingIcon.gameObject);

            if (OnComplete != null) OnComplete();
        })
        );
    }

    public void OnBuyCashBtn() {
        UI.buyCurrencyMenu.Open();
    }
}
