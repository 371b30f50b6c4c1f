/*
 * Builds and drives the single-player level map. Each child holder under the nodes container gets
 * one node, and each node is bound to a round. The current round is highlighted, panned into view
 * and marked by the local player's portrait. Init must run first, because it trims the node list
 * to the playable round count and assigns rounds in order. OnEnable then either pans to the
 * current node or, after SkipRoundOnEnable, awards that round. Refresh is the hub: while the
 * current round has stars it advances progress, and the reveal and unlock animations lead back
 * into Refresh to continue the chain.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class UILevelMapController : UIsingletonAccess
{
	public List<UILevelMapNode.Skin> nodeSkins;
	public GameObject nodePrefab;

	public GameObject nodesContainer;
	public Transform animatedNodesContainer;
	public GameObject backgroundContainer;

	public Transform highlight;
	public UILevelMapPan panningController;

	public UITexture driverTexture;
	public UIlevelMapPlayerPortraits portraits;
	public UIModeMenu modeMenu;

	bool skippingRound;

	/// <summary>
	/// The list is built lazily on first access and then cached. A prefab instance is placed at the
	/// origin of every descendant transform of the container, so the holder order after the sort
	/// becomes the node order and therefore the round order.
	/// </summary>
	List<UILevelMapNode> _nodes;
	public List<UILevelMapNode> nodes {
		get {
			if (_nodes == null)
			{
				_nodes = new List<UILevelMapNode>();
				List<Transform> nodeHolders = new List<Transform>(nodesContainer.GetComponentsInChildren<Transform>(true));
				// GetComponentsInChildren includes the container itself, which must not get a
				// node.
				nodeHolders.Remove(nodesContainer.transform);
				nodeHolders.Sort(x => x.name);
				
				foreach (var item in nodeHolders)
				{
					GameObject go = Instantiate(nodePrefab);
					go.transform.parent = item;
					go.transform.localPosition = Vector3.zero;
					go.transform.localRotation = Quaternion.identity;
					go.transform.localScale = Vector3.one;
					_nodes.Add(go.GetComponent<UILevelMapNode>());
				}
			}
			return _nodes;
		}
	}

	UILevelMapNode GetHighestAvailableNode()
	{
		return nodes.FindLast(node => node.RoundData.state == RoundDatabase.Round.State.unlocked);
	}

	UILevelMapNode GetCurrentNode()
	{
		UILevelMapNode currentNode = nodes.FindLast ( node => node.round == game.playerSettings.currentRound);
		if (currentNode != null && currentNode.round != game.playerSettings.currentRound)
			currentNode = nodes.FindLast ( node => node.round == game.playerSettings.currentRound);
		return currentNode;
	}

	UILevelMapNode GetNextNode(UILevelMapNode node)
	{
		int i = nodes.IndexOf(node) + 1;
		if (i >= nodes.Count)
			return null;
		else
			return nodes[i];
	}

	UILevelMapNode GetNodeFromRound(RoundDatabase.Round round)
	{
		return nodes.FindLast(n => n.round == round); 
	}

	public void Init()
	{
		int nodeCount = nodes.Count;
		int maxRoundNumber = GameManager.Instance.maxRoundPlayable;

		// if a new version has less levels
		if (nodeCount > maxRoundNumber)
		{
			for (int i = maxRoundNumber; i < nodeCount; i++)
				Destroy(nodes[i].gameObject);

			nodes.RemoveRange(maxRoundNumber, nodeCount - maxRoundNumber);
		}

		// set numbers
		int j =0;
		// Rounds are bound by position, so AllRounds needs at least as many entries as there are
		// remaining nodes.
		foreach (var item in nodes)
			item.round = roundDB.AllRounds[j++];

		// make sure its visible
		nodesContainer.SetActive(true);
		backgroundContainer.SetActive(true);
	}

	public void Open(UISingleplayerMenu.State state, UISingleplayerMenu.State previousState)
	{
		// set transform to visualy align with the bottom
		if (state == UISingleplayerMenu.State.halfScreen) 			
		{
			Vector3 pos = transform.localPosition;
			pos.x = 682;
			if (previousState != UISingleplayerMenu.State.halfScreen) 
				pos.y /= 2;
			transform.localPosition = pos;
			transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
		}
		else
		{
			Vector3 pos = transform.localPosition;
			pos.x = 0;
			if (previousState == UISingleplayerMenu.State.halfScreen) 
				pos.y *= 2;
			transform.localPosition = pos;
			transform.localScale = Vector3.one;
		}
		portraits.localPlayerPortrait.RefreshAsLocalPlayer();

		GameServices.RequestFriendsData();

		driverTexture.gameObject.SetActive(true);
		gameObject.SetActive(true);
	}

	public void Close()
	{
	}

	public void SkipRoundOnEnable()
	{
		skippingRound = true;
	}

	void OnEnable()
	{
		// While the tutorial runs, the map shows the first node and leaves any pending skip flag
		// set for a later enable.
		if (Tutorial.active)
		{
			Debug.Log("Level-map disabled becuase the tutorial is active");
			Refresh(nodes[0]);
			return;
		}

		if (skippingRound)
		{
			skippingRound = false;
			SkipRound();
		}
		else
		{
			MoveToCurrentNode();
		}
	}

	void MoveToCurrentNode()
	{
		UILevelMapNode currentNode = GetCurrentNode();
		if (currentNode != null)
		{
			MoveTo(currentNode);
			if (UI.modeMenu.state == UIModeMenu.State.singleplayerPostRace)
			{
				currentNode.RevealStars();
			}

			Refresh(currentNode);
		}
	}

	/// <summary>
	/// Three stars are written and saved before Refresh, so Refresh reads a starred round and
	/// advances to the next one.
	/// </summary>
	public void SkipRound()
	{
		game.playerSettings.CurrentRoundData.stars = 3;
		GameServices.Submit();

		game.playerSettings.Save();

		UILevelMapNode currentNode = GetCurrentNode();
		MoveTo(currentNode);
		currentNode.RevealStars();

		Refresh(currentNode);
		UImanager.Instance.common.socialSidebar.RefreshLocalPlayerScoreOnly();
	}

	/// <summary>
	/// Sets the current round, marks its save data unlocked, changes the node's state and moves the
	/// highlight, without the delays or portrait tween of UnlockNodeAnim.
	/// </summary>
	public void CheatMenuUnlockRound(RoundDatabase.Round round)
	{
		var saveData = GameManager.Instance.GetRoundData(round);
		var node = GetNodeFromRound(round);
		game.playerSettings.currentRound = node.round;
		saveData.state = RoundDatabase.Round.State.unlocked;
		node.ChangeState( saveData.state, false, null );
		HighlightNode(node);
	}

	// launch round from cheat menu
	public void CheatMenuLaunchRound(RoundDatabase.Round round)
	{
		var saveData = GameManager.Instance.GetRoundData(round);
		var node = GetNodeFromRound(round);
		game.playerSettings.currentRound = node.round;
		saveData.state = RoundDatabase.Round.State.unlocked;
		UI.modeMenu.ChangeStateTo(UIModeMenu.State.preRacePopup);
	}

	public void Refresh()
	{
		Refresh(GetCurrentNode());
	}

	/// <summary>
	/// Expects a non-null node. A node with at least one star advances progress: a hidden next node
	/// reveals its group and a locked one is unlocked. Nothing more happens when the next node is
	/// already unlocked or there is none.
	/// </summary>
	void Refresh(UILevelMapNode currentNode)
	{
		foreach (var node in nodes)
			node.Refresh();

		HighlightNode(currentNode);
		PlayerPortraitMoveTo(portraits.localPlayerPortrait.transform, currentNode.portraitAnchor);

		var currentNodeSaveData = GameManager.Instance.GetRoundData(currentNode.round);
		if (currentNodeSaveData.stars > 0)
		{
			var nextNode = GetNextNode(currentNode);
			if (nextNode != null) 
			{
				var nextNodeSaveData = GameManager.Instance.GetRoundData(nextNode.round);
				switch (nextNodeSaveData.state)
				{
					case RoundDatabase.Round.State.hidden:
						RevealGroupOfRounds();
						break;
					case RoundDatabase.Round.State.locked:
					UnlockNode(nextNode);
						break;
				}
			}
		}
	}

	void UnlockNode(UILevelMapNode node)
	{
		// The current round and save state are set before the coroutine starts, so they are
		// already in place if the animation is interrupted.
		game.playerSettings.currentRound = node.round;
		node.RoundData.state = RoundDatabase.Round.State.unlocked;
		StartCoroutine("UnlockNodeAnim", node);
	}

	/// <summary>
	/// Timeline: after 0.5 s the node switches to unlocked. 0.3 s later a 2 s portrait tween
	/// starts, and on arrival it highlights the node and hides the friend portrait on that round. 3
	/// s after the tween starts, a player still on the post-race screen is sent to this round's
	/// pre-race popup.
	/// </summary>
	System.Collections.IEnumerator UnlockNodeAnim(UILevelMapNode node)
	{
		yield return new WaitForSeconds(0.5f);

		node.ChangeState(RoundDatabase.Round.State.unlocked);

		yield return new WaitForSeconds(0.3f);

		PlayerPortraitMoveTo(portraits.localPlayerPortrait.transform, node.portraitAnchor, (thisTween) => 
			{
				HighlightNode(node);
				portraits.HideFriendPortraitOnRound(node.round.roundNumber);
			}
		);


		// wait a couple seconds so player sees the next level when unlocking
		yield return new WaitForSeconds(3f);

		// if we are still in the post-race screen, go to this level
		if (UI.modeMenu.state == UIModeMenu.State.singleplayerPostRace)
			OnRoundSelected(node);
	}

	void HighlightNode(UILevelMapNode node)
	{
		highlight.position = node.transform.position;
	}

	void MoveTo(UILevelMapNode node)
	{
		Vector3 moveAmount = new Vector3 (0, - node.transform.position.y, 0);
		panningController.MoveAbsolute(moveAmount);
		panningController.RestrictWithinBounds(true);
	}

	void PlayerPortraitMoveTo(Transform portrait, Transform target, Action<AbstractGoTween> onComplete)
	{
		// Killing running tweens first stops an earlier move from fighting this one.
		Go.killAllTweensWithTarget(portrait);
		// The target is expressed in this controller's local space and applied as the portrait's
		// local position.
		Vector3 target_localPos = transform.InverseTransformPoint(target.position);
		
		Go.to( portrait, 2f, 
		      new GoTweenConfig()
		      .localPosition(target_localPos)
		      .setEaseType(GoEaseType.QuartIn)
		      .onComplete(onComplete)
		      );
	}

	void PlayerPortraitMoveTo(Transform portrait, Transform target)
	{
		portrait.transform.position = target.position;
	}

	void RevealGroupOfRounds()
	{
		// reveal new group
		var nextRound = roundDB.GetNextRound(game.playerSettings.currentRound);
		var roundGroup = roundDB.GetSubGroupRounds(nextRound);
		
		foreach (var item in roundGroup)
		{
			var saveData = GameManager.Instance.GetRoundData(item);
			saveData.state = RoundDatabase.Round.State.locked;
		}

		StartCoroutine("GroupRevealAnim", roundGroup);
	}

	/// <summary>
	/// Nodes turn locked one at a time, 0.2 s apart. If the next node is among them, the closing
	/// Refresh finds it locked and unlocks it.
	/// </summary>
	System.Collections.IEnumerator GroupRevealAnim(List<RoundDatabase.Round> rounds)
	{
		foreach (var item in rounds)
		{
			GetNodeFromRound(item).ChangeState(RoundDatabase.Round.State.locked);
			yield return new WaitForSeconds(0.2f);
		}

		Refresh(GetCurrentNode());
	}

	public void OnDebugAwardStarBtn()
	{
		UILevelMapNode currentNode = GetCurrentNode();
		MoveTo(currentNode);
		game.playerSettings.CurrentRoundData.stars = 1;
		game.playerSettings.Save();
		Refresh(currentNode);
	}

	public void OnRoundSelected(UILevelMapNode node)
	{
		game.playerSettings.currentRound = node.round;
		UI.modeMenu.ChangeStateTo(UIModeMenu.State.preRacePopup);
	}

	public void OnClick()
	{
		// Clicks only matter in dual view, where they switch the menu to the single-player state.
		if (modeMenu.state == UIModeMenu.State.dualview)
			modeMenu.ChangeStateTo(UIModeMenu.State.singleplayer);
	}
}
