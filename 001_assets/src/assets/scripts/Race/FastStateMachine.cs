/// <summary>
/// A small state machine: each state has enter, update(deltaTime) and exit callbacks.
/// </summary>
public class FastStateMachine
{
	/// <summary>
	/// A named state whose three callbacks are each optional; null ones are skipped.
	/// </summary>
	public class State
	{
		public delegate void StateEntryDelegate();
		public delegate void StateUpdateDelegate(float deltaTime);
		public delegate void StateExitDelegate();

		public string Name { get; private set; }

		readonly StateEntryDelegate onEnter;
		readonly StateUpdateDelegate onUpdate;
		readonly StateExitDelegate onExit;

		public State(string name, StateEntryDelegate enter, StateUpdateDelegate update, StateExitDelegate exit)
		{
			Name = name;
			onEnter = enter;
			onUpdate = update;
			onExit = exit;
		}

		internal void Enter()
		{
			if (onEnter != null)
			{
				onEnter();
			}
		}

		internal void Update(float deltaTime)
		{
			if (onUpdate != null)
			{
				onUpdate(deltaTime);
			}
		}

		internal void Exit()
		{
			if (onExit != null)
			{
				onExit();
			}
		}
	}

	public State CurrentState { get; private set; }

	// Seconds spent in the current state
	public float CurrentStateTime { get; private set; }

	public FastStateMachine(State initialState)
	{
		CurrentState = initialState;
		initialState.Enter();
	}

	public void Update(float deltaTime)
	{
		// Time is added before the state's update, so even its first update sees a positive time,
		// e.g. 0.016 after one frame.
		CurrentStateTime += deltaTime;
		CurrentState.Update(deltaTime);
	}

	public void ChangeState(State newState)
	{
		// Exit runs before the new state's enter; changing to the current state runs its exit and
		// enter again and resets the timer.
		CurrentState.Exit();
		CurrentStateTime = 0;
		CurrentState = newState;
		newState.Enter();
	}
}
