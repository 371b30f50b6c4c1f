/*
 * Scrolls the level map panel vertically only, driven by NGUI's OnPress and OnDrag messages. A
 * press clears momentum and builds a drag plane through the touch point. Each drag projects the
 * touch onto that plane, removes the local x and z parts, moves the panel and adds to the
 * momentum. After release, LateUpdate coasts on that momentum. RestrictWithinBounds keeps the
 * world y of topClamp and bottomClamp near 1 and -1, and its spring flag lets Update ease an
 * overshooting edge back. Every move shifts the panel's clipOffset the opposite way, so the clip
 * region stays put while the content slides.
 */
using UnityEngine;

//Note: Hack that duplicates as much of the existing UIDragPanel functionality as possible, ignoring horizonal pan

public class UILevelMapPan : MonoBehaviour
{
	
	/// <summary>
	/// Scales drag offsets into momentum. At 35 the factor is 0.01 × 35 = 0.35 before the blend in
	/// OnDrag.
	/// </summary>
	public float momentumAmount = 35f;
	/// <summary>
	/// Overscroll allowed past the bounds, multiplied by the panel's local y scale.
	/// </summary>
	public float springLength = 0.8f;
	public Transform topClamp, bottomClamp;
	
	protected Plane mPlane;
	protected Vector3 mLastPos;
	protected bool mPressed = false;
	protected Vector3 mMomentum = Vector3.zero;
	protected float mScroll = 0f;
	/// <summary>
	/// Set on press and cleared in LateUpdate once momentum and spring have both stopped. It gates
	/// dragging and coasting.
	/// </summary>
	protected bool mShouldMove = false;
	protected bool mDragStarted = false;

	/// <summary>
	/// True while Update is easing an edge back to its bound.
	/// </summary>
	private bool spring = false;
	
	// For dragging the UI
	protected Vector2 mDragStartOffset = Vector2.zero;
	
	/// <summary>
	/// True only while a press is held and at least one drag event has arrived.
	/// </summary>
	public bool isDragging{
		get{
			return mPressed && mDragStarted;
		}
	}
	
	// Panel that manages the clipping of this scroll view
	UIPanel Panel{
		get{
			// Looks the component up on every access.
			return GetComponent<UIPanel>();
		}
	}
	
	private void Awake(){
		Panel.clipping = UIDrawCall.Clipping.ConstrainButDontClip;
	}

	/// <summary>
	/// A hard clamp runs first. With springLength 0.8 and scale 1, bottomClamp may rise no higher
	/// than -0.2. If it sits at 0.1, the panel moves by -0.3. The top is likewise held at or above
	/// 0.2. The return value is always false.
	/// </summary>
	public bool RestrictWithinBounds(bool applySpring)
	{
		float topPos = topClamp.position.y;
		float bottomPos = bottomClamp.position.y;
		
		float topBounds = 1;
		float bottomBounds = -1;
		float clampLength = springLength * this.transform.localScale.y;

		if (bottomPos > bottomBounds + clampLength)
		{
			float move = (bottomBounds+clampLength-bottomPos);
			MoveAbsolute(new Vector3(0f,move,0f));
			
		}
		else if (topPos < topBounds - clampLength)
		{
			float move = (topBounds-clampLength-topPos);
			MoveAbsolute(new Vector3(0f,move,0f));
		}
		
		if (applySpring)
		{
			// A spring starts only when applySpring is set and an edge lies inside the screen
			// bounds of ±1.
			if (bottomPos > bottomBounds){
				spring = true;
			}else if (topPos < topBounds){
				spring = true;
			}
		}
		return false;

	}
	
	/// <summary>
	/// Apply a spring motion effect at the end of a drag momentum.
	/// </summary>
	
	void Update ()
	{
		// Applying spring motion.
		if (spring)
		{
			// The spring closes the remaining gap to the exact bound. SpringLerp shrinks the gap,
			// the panel moves by the result, and the spring stops once a frame's step is under
			// 0.01. Bottom is checked before top, so only one edge is corrected per frame.
			float topPos = topClamp.position.y;
			float bottomPos = bottomClamp.position.y;
			
			float topBounds = 1;
			float bottomBounds = -1;

			if (bottomPos > bottomBounds)
			{	
				float move = (bottomBounds-bottomPos);
				move = NGUIMath.SpringLerp(move, 0f, 80f, RealTime.deltaTime);
				MoveAbsolute(new Vector3(0f,move,0f));
				if (Mathf.Abs(move) < 0.01f)spring = false;
			}
			else if (topPos < topBounds)
			{
				float move = (topBounds-topPos);
				move = NGUIMath.SpringLerp(move, 0f, 80f, RealTime.deltaTime);
				MoveAbsolute(new Vector3(0f,move,0f));
				if (Mathf.Abs(move) < 0.01f)spring = false;
			}
		}
	}
	
	/// <summary>
	/// Move the panel by the specified relative amount.
	/// </summary>
	
	public void MoveRelative (Vector3 relative)
	{
		// The offset is scaled into parent space. clipOffset moves the opposite way so the visible
		// area stays fixed on screen.
		relative = Vector3.Scale(relative, transform.localScale);
		transform.localPosition += relative;
		Vector2 co = Panel.clipOffset;
		co.x -= relative.x;
		co.y -= relative.y;
		Panel.clipOffset = co;
	}
	
	/// <summary>
	/// Move the panel by the specified absolute amount.
	/// </summary>
	
	public void MoveAbsolute (Vector3 absolute)
	{
		// Turns a world-space displacement into local space by differencing two
		// inverse-transformed points, which treats it as a vector rather than a position.
		Vector3 a = transform.InverseTransformPoint(absolute);
		Vector3 b = transform.InverseTransformPoint(Vector3.zero);
		MoveRelative(a - b);
	}
	

	public void OnPress (bool pressed)
	{
		if (pressed)
		{
			// Drag tracking resets on every press, even when the component is disabled.
			mDragStarted = false;
			mDragStartOffset = Vector2.zero;
		}

		if (enabled && NGUITools.GetActive(gameObject))
		{
			mShouldMove = true;
			mPressed = pressed;
			
			if (pressed)
			{
				// Remove all momentum on press
				mMomentum = Vector3.zero;
				mScroll = 0f;
				
				
				// Set the initial point
				mLastPos = UICamera.lastWorldPosition;
				
				// Create the plane to drag along
				mPlane = new Plane(transform.rotation * Vector3.back, mLastPos);
				UpdatePosition();
			}
			else
			{
				// On release, clamp and start a spring if an edge ended up inside the bounds.
				RestrictWithinBounds(true);
			}
		}
	}
	
	/// <summary>
	/// Round the panel's clipping offset and local position.
	/// </summary>
	private void UpdatePosition ()
	{
		
		// Round the clipping rect values
		Vector2 co = Panel.clipOffset;
		// Rounds the clip offset and position to whole units so the content starts from integer
		// values.
		co.x = Mathf.Round(co.x);
		co.y = Mathf.Round(co.y);
		Panel.clipOffset = co;
		
		Vector3 v = transform.localPosition;
		v.x = Mathf.Round(v.x);
		v.y = Mathf.Round(v.y);
		transform.localPosition = v;
	}
	
	public void OnDrag (){
		if (enabled && NGUITools.GetActive(gameObject) && mShouldMove)
		{
			// Lets NGUI judge from the drag distance whether the release still counts as a click.
			UICamera.currentTouch.clickNotification = UICamera.ClickNotification.BasedOnDelta;
			
			if (!mDragStarted){
				mDragStarted = true;
				// On the first drag, the touch position minus totalDelta maps back to the press
				// point, so movement made before the drag began is dropped and the first offset is
				// near zero.
				mDragStartOffset = UICamera.currentTouch.totalDelta;
			}
			
			Ray ray = UICamera.currentCamera.ScreenPointToRay(UICamera.currentTouch.pos - mDragStartOffset);

			float dist = 0f;
			if (mPlane.Raycast(ray, out dist)){
				Vector3 currentPos = ray.GetPoint(dist);
				Vector3 offset = currentPos - mLastPos;
				mLastPos = currentPos;

				// Converting to local space and zeroing x and z keeps only vertical motion before
				// converting back to world space.
				if (offset.x != 0f || offset.y != 0f || offset.z != 0f){
					offset = transform.InverseTransformDirection(offset);

					offset.x = 0;
					offset.z = 0;

					offset = transform.TransformDirection(offset);
				}

				// Adjust the momentum
				mMomentum = Vector3.Lerp(mMomentum, mMomentum + offset * (0.01f * momentumAmount), 0.67f);
				MoveAbsolute(offset);
			}
		}
	}
	
	void LateUpdate ()
	{
		float delta = RealTime.deltaTime;
		// The hard clamp, without spring, runs every frame even when the panel is idle.
		RestrictWithinBounds(false);
		if (!mShouldMove){
			return;
		}
		// Apply momentum
		if (!mPressed){
			if (mMomentum.magnitude > 0.0001f || mScroll != 0f){
				mMomentum -= transform.TransformDirection( new Vector3(mScroll *0.05f, mScroll * 0.05f, 0.0f));
				mScroll = NGUIMath.SpringLerp(mScroll, 0f, 20f, delta);
				// SpringDampen decays the momentum and returns this frame's step, which is applied
				// and then clamped with spring.
				Vector3 offset = NGUIMath.SpringDampen(ref mMomentum, 9f, delta);
				MoveAbsolute(offset);
				RestrictWithinBounds(true);
			}else{
				mScroll = 0f;
				mMomentum = Vector3.zero;
				// Motion tracking switches off only after any running spring has finished.
				if(!spring){
					mShouldMove = false;
				}else{
					return;
				}
			}
		}else{
			// While held, momentum keeps decaying, so a pause before release leaves little to
			// coast on.
			mScroll = 0f;
			NGUIMath.SpringDampen(ref mMomentum, 9f, delta);
		}
	}
}
