/*
 * Animates one driver model in the multiplayer lobby through a small state machine of idle, stance
 * and emote states. Awake finds the child Animation, builds five states from their enter, update
 * and exit callbacks, starts the "Idle" clip and begins in Idle; Update then feeds each frame's
 * time to the machine. In Idle, once a random stance time has passed, a random emote from
 * emoteNames is tried if playRandomEmotes is set. PlayEmote only accepts a clip that exists while
 * the machine is in Idle, and it stores the name in emoteName for the Emote state, which hands
 * back to Idle near the clip's end. The stig, nervous and aggressive states each play a transition
 * in, loop their stance, and return to Idle after their stance time with a transition out.
 */
using UnityEngine;

public class UIMultiplayerLobbyDriver : MonoBehaviour {

	public Animation driver;
	
	/// <summary>
	/// Per-direction pools for PlayRandomEmote(EmoteGroup, ...), which picks one entry uniformly;
	/// an empty array would fail on the index.
	/// </summary>
	public string[] centreAnims = new string[] {
		"cheer"
		}; 
	
	public string[] leftAnims = new string[] {
		"looking around"
	}; 
	
	public string[] rightAnims = new string[] {
		"shaking head",
		};
	
	public string[] upAnims = new string[] {
		"cheer"
		};
	
	public string[] downAnims = new string[] {
		"bored tapping foot"
		}; 
	
	/// <summary>
	/// Gates the random emotes that the Idle update starts by itself.
	/// </summary>
	public bool playRandomEmotes = true;
	/// <summary>
	/// Read only in Start; when set, the first automatic emote comes after about 0.1 s instead of
	/// 2.5 to 6 s.
	/// </summary>
	public bool emoteOnSpawn = true;
	
	/// <summary>
	/// Pool for automatic emotes in Idle; a name with no matching clip is simply refused by
	/// PlayEmote.
	/// </summary>
	public string[] emoteNames = new string [] {
		"stig",
		"jesus left",
		"jesus right",
		"fonzie centre",
		"wave left",
		"wave right",
		"wave centre allround",
		"cheer",
		"taunt left",
		"taunt right",
		"taunt centre",
		"agressive stance",
		"dance"};
	
	/// <summary>
	/// Builds a new array on each call; PlayRandomEmote() and PlayEmote(int) index into it, so
	/// valid indices are 0 to 3.
	/// </summary>
	public static string[] GetAnimNames(){
		string[] anims = new string[] {
		"looking around",
		"bored tapping foot",
		"shaking head",
		"cheer"
		};
		return anims;
	}
	
	// State machine
	FastStateMachine stateMachine;
	
	FastStateMachine.State Idle;
	FastStateMachine.State IdleStig;
	FastStateMachine.State IdleNervous;
	FastStateMachine.State IdleAggressive;
	FastStateMachine.State Emote;
	
	/// <summary>
	/// Set by PlayEmote just before the change to Emote, because the Emote callbacks read the clip
	/// from it.
	/// </summary>
	string emoteName;
	/// <summary>
	/// Seconds the current idle state lasts before it acts, compared against the machine's
	/// CurrentStateTime.
	/// </summary>
	float stanceTime = 0;
	
	// Use this for initialization
	void Awake () {	
		driver = this.GetComponentInChildren<Animation>();		
		
		Idle = new FastStateMachine.State("Idle",
			new FastStateMachine.State.StateEntryDelegate(OnIdleStateEnter),
			new FastStateMachine.State.StateUpdateDelegate(OnIdleStateUpdate),
			new FastStateMachine.State.StateExitDelegate(OnIdleStateExit) );
		
		IdleStig = new FastStateMachine.State("IdleStig",
			new FastStateMachine.State.StateEntryDelegate(OnIdleStigStateEnter),
			new FastStateMachine.State.StateUpdateDelegate(OnIdleStigStateUpdate),
			new FastStateMachine.State.StateExitDelegate(OnIdleStigStateExit) );
		
		IdleNervous = new FastStateMachine.State("IdleNervous",
			new FastStateMachine.State.StateEntryDelegate(OnIdleNervousStateEnter),
			new FastStateMachine.State.StateUpdateDelegate(OnIdleNervousStateUpdate),
			new FastStateMachine.State.StateExitDelegate(OnIdleNervousStateExit) );
		
		IdleAggressive = new FastStateMachine.State("IdleAggressive",
			new FastStateMachine.State.StateEntryDelegate(OnIdleAggressiveStateEnter),
			new FastStateMachine.State.StateUpdateDelegate(OnIdleAggressiveStateUpdate),
			new FastStateMachine.State.StateExitDelegate(OnIdleAggressiveStateExit) );
		
		Emote = new FastStateMachine.State("Emote",
			new FastStateMachine.State.StateEntryDelegate(OnEmoteStateEnter),
			new FastStateMachine.State.StateUpdateDelegate(OnEmoteStateUpdate),
			new FastStateMachine.State.StateExitDelegate(OnEmoteStateExit) );
		
		driver.Play("Idle");
		stateMachine = new FastStateMachine(Idle);
	}
	
	void Start() {
		if (emoteOnSpawn) {
			// Start runs after Awake, so this replaces any stance time set while Awake built the
			// machine.
			stanceTime = 0.1f;
		}
	}
	
	/// <summary>
	/// The out name is filled even when playing is refused, for example outside Idle; an unknown
	/// group leaves it empty and returns false.
	/// </summary>
	public bool PlayRandomEmote(UIMultiplayerLobbyEmoteInput.EmoteGroup emoteGroup, out string emoteName) {
		
		emoteName = string.Empty;
		switch (emoteGroup) {
			case UIMultiplayerLobbyEmoteInput.EmoteGroup.Centre:
					emoteName = centreAnims[Random.Range(0, centreAnims.Length)]; break;
			case UIMultiplayerLobbyEmoteInput.EmoteGroup.Left:
					emoteName = leftAnims[Random.Range(0, leftAnims.Length)]; break;
			case UIMultiplayerLobbyEmoteInput.EmoteGroup.Right:
					emoteName = rightAnims[Random.Range(0, rightAnims.Length)]; break;
			case UIMultiplayerLobbyEmoteInput.EmoteGroup.Up:
					emoteName = upAnims[Random.Range(0, upAnims.Length)]; break;
			case UIMultiplayerLobbyEmoteInput.EmoteGroup.Down:
					emoteName = downAnims[Random.Range(0, downAnims.Length)]; break;
		}
		if (!string.IsNullOrEmpty(emoteName)) {
			return PlayEmote(emoteName);
		}
		
		return false;
	}
	
	[ContextMenu("Play random emote")]
	public bool PlayRandomEmote() {
		// The integer Random.Range excludes its upper bound, so this picks 0 to 3 of the four
		// GetAnimNames entries.
		return PlayEmote(Random.Range(0, GetAnimNames().Length));
	}
	
	public bool PlayEmote(int index) {
		string emote = GetAnimNames()[index];
		return PlayEmote(emote);
	}
	
	public bool PlayEmote(string animName) {
		float length;
		return PlayEmote(animName, out length);
	}
	
	public bool PlayEmote(string animName, out float animLength) {
		
		// Only accepted from Idle, so a running emote or stance is never cut short; the reported
		// length is the clip length plus 0.1 s, e.g. a 2.0 s clip gives 2.1.
		if ((driver != null) && (driver[animName] != null) && (stateMachine.CurrentState == Idle)) {
				animLength = driver[animName].length + 0.1f;
				// Stored before the state change because OnEmoteStateEnter reads it.
				emoteName = animName;
				stateMachine.ChangeState(Emote);
				return true;
			}
		
		// -1 marks a refused emote.
		animLength = -1;
		return false;
	}
	
	private void RandomizeStanceTime() {
		// Float Random.Range, so any value from 2.5 to 6.0 seconds.
		stanceTime = Random.Range(2.5f, 6.0f);
	}
	
	void Update () {
		stateMachine.Update(Time.deltaTime);
	}
	
	#region Idle
	
	void OnIdleStateEnter()
	{
		// Gives each return to idle a speed between 0.9 and 1.1.
		driver["Idle"].speed = Random.Range(0.9f,1.1f);
		// CompleteOthers queues the idle loop behind whatever is playing, so an emote or
		// transition clip finishes before idle fades in over 0.8 s.
		driver.CrossFadeQueued("Idle", 0.8f, QueueMode.CompleteOthers);
		RandomizeStanceTime();
	}

	void OnIdleStateUpdate(float dt)
	{
		// Once the stance time passes, this tries every frame; a pick that PlayEmote refuses is
		// retried next frame with a new random name.
		if ( playRandomEmotes && (stateMachine.CurrentStateTime > stanceTime) ) {
			int randomEmote = Random.Range(0, emoteNames.Length);
			PlayEmote(emoteNames[randomEmote]);
		}
	}

	void OnIdleStateExit()
	{
	}
	
	#endregion
	
	#region IdleStig
	
	void OnIdleStigStateEnter() {
		// The transition plays at once and the stance loop is queued to start after it completes.
		driver.CrossFadeQueued("idle to stig idle transition", 0.2f, QueueMode.PlayNow);
		driver.CrossFadeQueued("stig idle", 0.2f, QueueMode.CompleteOthers);
		RandomizeStanceTime();
	}
	
	void OnIdleStigStateUpdate(float dt) {
		if ( stateMachine.CurrentStateTime > stanceTime ) {
			stateMachine.ChangeState(Idle);
		}
	}
	
	void OnIdleStigStateExit() {
		// Plays the transition out at once; Idle's entry then queues its loop behind it.
		driver.CrossFadeQueued("stig idle to idle transition", 0.2f, QueueMode.PlayNow);
	}
	
	# endregion
	
	#region IdleNervous
	
	void OnIdleNervousStateEnter() {
		driver.CrossFadeQueued("idle stance to idle nervous", 0.2f, QueueMode.PlayNow);
		driver.CrossFadeQueued("idle nervous", 0.2f, QueueMode.CompleteOthers);
		RandomizeStanceTime();
	}
	
	void OnIdleNervousStateUpdate(float dt) {
		if ( stateMachine.CurrentStateTime > stanceTime ) {
			stateMachine.ChangeState(Idle);
		}
	}
	
	void OnIdleNervousStateExit() {
		driver.CrossFadeQueued("idle nervous to idle", 0.2f, QueueMode.PlayNow);
	}
	
	#endregion
	
	#region IdleAggressive
	
	void OnIdleAggressiveStateEnter() {
		driver.CrossFadeQueued("idle to agressive idle", 0.2f, QueueMode.PlayNow);
		driver.CrossFadeQueued("aggressive idle", 0.2f, QueueMode.CompleteOthers);
		RandomizeStanceTime();
	}
	
	void OnIdleAggressiveStateUpdate(float dt) {
		if ( stateMachine.CurrentStateTime > stanceTime ) {
			stateMachine.ChangeState(Idle);
		}
	}
	
	void OnIdleAggressiveStateExit() {
		driver.CrossFadeQueued("aggressive idle to idle", 0.2f, QueueMode.PlayNow);
	}
	
	#endregion
	
	#region Emote
	
	void OnEmoteStateEnter() {
		// The clip exists here, since PlayEmote checked it before entering this state.
		driver[emoteName].speed = Random.Range(0.9f,1.1f);
		driver.CrossFadeQueued(emoteName, 0.8f, QueueMode.PlayNow);
	}

	void OnEmoteStateUpdate(float dt) {
		// Leaves 0.9 s before the clip ends in clip time, e.g. a 3.0 s clip at 3.0 − 0.9 = 2.1 s,
		// or at once if the clip stopped early.
		if ( (driver[emoteName].time > (driver[emoteName].length - 0.9f)) || !driver.IsPlaying(emoteName) ) {
				this.stateMachine.ChangeState(Idle);
			}
	}

	void OnEmoteStateExit() {
	}
	
	#endregion 
}
