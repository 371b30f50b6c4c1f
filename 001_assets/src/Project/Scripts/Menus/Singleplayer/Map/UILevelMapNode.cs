/*
 * Displays one round on the singleplayer level map as a node with a number label, a locked or
 * unlocked sprite, a shadow, a button and a row of earned stars. Assigning round clears the cached
 * save data and skin, then calls Refresh, which applies the saved state without animation and
 * updates the stars and number. ChangeState sends each state to Hide, Lock or Unlock. The animated
 * paths move the node under the animated container while a scale tween plays, then move it back to
 * the static container when the tween ends. A click hands the node to the level map's
 * OnRoundSelected.
 */
using UnityEngine;
using System;
using System.Collections;


public class UILevelMapNode : UIsingletonAccess
{

	/// <summary>
	/// Parent used while the node animates. RevealStarAnim, Lock and Unlock reparent the node here
	/// for the tween, then return it to staticContainer.
	/// </summary>
	public Transform nonstaticContainer{
		get{
			return UI.modeMenu.singleplayerMenu.levelMap.animatedNodesContainer;
		}
	}
	public Transform staticContainer{
		get{
			return UI.modeMenu.singleplayerMenu.levelMap.nodesContainer.transform;
		}
	}

	/// <summary>
	/// Asks GameManager again on every access, unlike roundData, which caches the result.
	/// </summary>
	public RoundDatabase.Round.SaveData RoundData{
		get{
			return GameManager.Instance.GetRoundData(round);
		}
	}

	public UILabel numLabel;
	public GameObject starsContainer;
	public GameObject[] stars;
	public GameObject lockedSprite;
	public UI2DSprite unlockedSprite;
	public UIButton btn;
	public UIWidget widget;

	public Transform portraitAnchor;

	public GameObject shadow;

	[NonSerialized] Skin _skin;

	/// <summary>
	/// Lazily looks up the entry in levelMap.nodeSkins indexed by the round's nodeSkin cast to int,
	/// so round must be set first. The round setter clears the cache.
	/// </summary>
	public Skin skin{
		get{
			if(_skin == null){
				_skin = UI.modeMenu.singleplayerMenu.levelMap.nodeSkins[(int)round.nodeSkin];
			}

			return _skin;
		}
	}
	[NonSerialized] RoundDatabase.Round _round;

	public RoundDatabase.Round round{
		get{
			return _round;
		}
		// Clearing both caches makes roundData and skin fetch again for the new round before
		// Refresh reads them.
		set{
			_round = value;
			_roundData = null;
			_skin = null;
			Refresh();
		}
	}

	[NonSerialized] RoundDatabase.Round.SaveData _roundData;

	/// <summary>
	/// Cached on first read and cleared whenever round is reassigned.
	/// </summary>
	public RoundDatabase.Round.SaveData roundData{
		get{
			if(_roundData == null){
				_roundData = GameManager.Instance.GetRoundData(round);
			}
			return _roundData;
		}
	}

	public void Refresh(){
		// A node with no round is hidden instantly and skips the stars and label, which would need
		// round data.
		if(this.round == null){
			ChangeState(RoundDatabase.Round.State.hidden,false);
			return;
		}
		ChangeState(roundData.state, false);
		RefreshStars ();
		numLabel.text = round.roundNumber.ToString ();
	}

	void RefreshStars(){
		for(int i=0; i<this.stars.Length;i++){
			// With roundData.stars = 2 and three star objects, indexes 0 and 1 are shown and index
			// 2 is hidden.
			bool active = roundData.stars > i;
			stars[i].SetActive(active);
		}
	}

	public void RevealStars () {
		// The coroutine is started by name, so this string must match the method name exactly.
		StartCoroutine ("RevealStarAnim");
	}

	IEnumerator RevealStarAnim(){
		transform.parent = nonstaticContainer;
		// Tells the widget its parent changed after the reparent so it picks up the new hierarchy.
		widget.ParentHasChanged();
		foreach(GameObject star in stars){
			// Every star starts at zero scale before the one-second pause, so earned stars can
			// grow in from nothing.
			star.transform.localScale = Vector3.zero;
		}
		yield return new WaitForSeconds(1f);
		for(int i=0; i<stars.Length; i++){
			if(roundData.stars > i){
				// The wait grows with the index. Earned stars at indexes 0, 1 and 2 wait 0, 0.1
				// and 0.2 seconds, so the third appears 0.3 seconds after the first.
				yield return new WaitForSeconds(i*0.1f);
				stars[i].transform.localScale = Vector3.zero;
                stars[i].SetActive(true);
				Go.to(stars[i].transform, 1f, new GoTweenConfig().scale(1f,true).setEaseType(GoEaseType.ElasticOut));
			}else{
				stars[i].SetActive(false);
			}
		}
		// The four-second wait outlasts the one-second star tweens before the node goes back to
		// the static container.
		yield return new WaitForSeconds(4f);
		transform.parent = staticContainer;
		widget.ParentHasChanged();
	}

	void OnClick(){
		UI.modeMenu.singleplayerMenu.levelMap.OnRoundSelected(this);
	}

	/// <summary>
	/// Hide ignores animated. A state outside the three cases does nothing, and action is not
	/// called. For Lock and Unlock, action runs right after the tween starts, not when it ends.
	/// </summary>
	public void ChangeState(RoundDatabase.Round.State state, bool animated = true, Action action = null){
		switch(state){
		case RoundDatabase.Round.State.hidden:
			Hide (action);
			break;
		case RoundDatabase.Round.State.locked:
			Lock (animated,action);
			break;
		case RoundDatabase.Round.State.unlocked:
			Unlock (animated,action);
			break;
		}
	}
	private void Hide(Action OnComplete){
		// Clearing the colour hides the number while keeping its text.
		this.numLabel.color = Color.clear;
		this.lockedSprite.SetActive(false);
		this.unlockedSprite.gameObject.SetActive(false);
		this.starsContainer.SetActive(false);
		this.shadow.SetActive(false);

		btn.isEnabled = false;

		if(OnComplete!=null){
			OnComplete();
		}
	}
    /// <summary>
    /// Lock leaves the button disabled and the stars hidden, but still shows the shadow.
    /// </summary>
    private void Lock(bool animated, Action OnComplete){
		numLabel.color = Color.clear;
		this.unlockedSprite.gameObject.SetActive(false);
		this.starsContainer.SetActive(false);
		this.shadow.SetActive(true);

		btn.isEnabled = false;

		if(animated){
			transform.parent = nonstaticContainer;
			widget.ParentHasChanged();
			this.lockedSprite.transform.localScale = Vector3.zero;
			lockedSprite.SetActive(true);
			// The tween's completion callback moves the node back under the static container.
			Go.to(this.lockedSprite.transform, 1f, new GoTweenConfig().scale(1f, true).setEaseType(GoEaseType.ElasticOut).onComplete((tween)=>{
				transform.parent = staticContainer;
				widget.ParentHasChanged();
			}));
		}else{
			lockedSprite.transform.localScale = Vector3.one;
			lockedSprite.SetActive(true);
		}

		if(OnComplete!=null){
			OnComplete();
		}
	}

	private void Unlock(bool animated, Action OnComplete){
		// The number colour comes from the round's skin, so this needs round to be set.
		numLabel.color = skin.NumColor;


		if(animated){
			transform.parent = nonstaticContainer;
			widget.ParentHasChanged();
			this.unlockedSprite.transform.localScale = Vector3.zero;
			// The button's normal sprite is set from the skin before the sprite is shown.
			btn.normalSprite2D = skin.sprite;
			unlockedSprite.gameObject.SetActive(true);
			Go.to(this.unlockedSprite.transform, 1f, new GoTweenConfig().scale(1f, true).setEaseType(GoEaseType.ElasticOut).onComplete((tween)=>{
				
				transform.parent = staticContainer;
				widget.ParentHasChanged();
			}));

			// Stars, shadow and the enabled button appear at once, without waiting for the sprite
			// tween.
			starsContainer.SetActive(true);
			shadow.SetActive(true);
			
			btn.isEnabled = true;
		}else{
			btn.normalSprite2D = skin.sprite;
			unlockedSprite.gameObject.SetActive(true);
			starsContainer.SetActive(true);
			shadow.SetActive(true);

			btn.isEnabled = true;
		}

		if(OnComplete!=null){
			OnComplete();
		}
	}

	/// <summary>
	/// Serializable, so the nodeSkins entries can be edited in the inspector. NumColor defaults to
	/// black.
	/// </summary>
	[System.Serializable]
	public class Skin
	{
		public Sprite sprite;
		public Color NumColor = Color.black;
	}
}
