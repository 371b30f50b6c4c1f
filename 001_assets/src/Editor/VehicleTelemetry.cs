/*
 * Draws debug windows in the editor for a vehicle: one window per entry in wheels, with its
 * lateral and longitudinal grip curves, the current slip and a weight bar, and one vehicle window
 * with RPM, speed, drag multiplier and an acceleration dot. Start turns the component off outside
 * the editor, finds the VehicleBase and, if no texture was assigned, builds a solid green one that
 * every cursor and plotted point reuses. OnGUI gives each wheel window its array index as window
 * ID, and DrawTyrePropertiesWindow uses that ID to look the wheel back up. When wheels is null,
 * only the vehicle window is shown.
 */
using UnityEngine;

public class VehicleTelemetry : MonoBehaviour {

	public class WheelTelemetry {
		public VehicleWheel sourceWheel;
		public string name;
		public Rect windowRect;

		public WheelTelemetry(string name, VehicleWheel wheel, float screenX, float screenY) {
			this.name = name;
			sourceWheel = wheel;
			// Width is graph plus four margins plus the 16-pixel weight bar; with the defaults
			// that is 100 + 36 + 16 = 152, and height is 72 + 200 = 272 for the two stacked
			// graphs.
			windowRect = new Rect(screenX,screenY, graphSize + margin * 2 + margin * 2 + 16, 72 + graphSize * 2);
		}
	}

	public Vector3 screnPosition;

	/// <summary>
	/// Static, so every instance and every WheelTelemetry window shares one graph size and margin.
	/// </summary>
	public static float graphSize = 100;
	public static float margin = 9;

	public WheelTelemetry[] wheels;

	public Texture uiVertical;

	private Rect windowRect;

	public VehicleBase sourceVehicle;
	public bool showGripCurves = true;

	void Start() {


		// Outside the editor the component disables itself, so OnGUI never draws.
		if (!UnityEngine.Application.isEditor) {
			enabled = false;
			return;
		}
		windowRect = new Rect(Screen.width - 300, 10, 256, 140);
		sourceVehicle = GetComponent<VehicleBase>();

		if (uiVertical == null) {
			//create line
			Texture2D t = new Texture2D(4, 128);
			uiVertical = t;
			
			Color[] colors = new Color[128*4];
			
			// Row-major fill, index y*4 + x, matching the pixel order SetPixels expects for a
			// 4-pixel-wide texture.
			for (int y = 0; y < 128; y++) {
				for(int x = 0; x < 4; x++) {
					colors[y*4 + x] = Color.green;
				}
			}
			
			t.SetPixels(colors);
			// Apply uploads the pixels; without it the texture would not show the green fill.
			t.Apply();
		}
	}

	void Update() {
	}

	void OnGUI() {

		if (wheels != null && showGripCurves) {
			for (int i = 0; i < wheels.Length; i++) {

				WheelTelemetry telemetry = wheels[i];

				// Window ID i is the array index that DrawTyrePropertiesWindow reads back.
				telemetry.windowRect = GUI.Window(i, telemetry.windowRect, DrawTyrePropertiesWindow, telemetry.name);
			}
		}

		windowRect = GUI.Window(4, windowRect, DrawVehiclePropertiesWindow, "Vehicle Telemetry");
	}

	private void DrawTyrePropertiesWindow(int windowID) {

		// The window ID is used as the index into wheels.
		WheelTelemetry telemetry = wheels[windowID];

		Rect labelRect = new Rect(margin, 14, 100, 18);
		GUI.Label(labelRect, "Lateral Force");

		Rect lateralRect = new Rect(margin, labelRect.yMax, graphSize, graphSize);
		GUI.Box(lateralRect, string.Empty);


		//current pos
		Rect cursorRect = new Rect(margin + graphSize/2 + ((telemetry.sourceWheel.LastLateralSlip) * graphSize/2) - 2, lateralRect.yMin + 4, 4, graphSize - 8);
		// Slip in -1..1 maps across the graph width; slip 0.5 gives x = 9 + 50 + 25 - 2 = 82, the
		// -2 centring the 4-pixel bar.
		GUI.DrawTexture(cursorRect, uiVertical);


		// With maxForce at 1 the curve values are used unscaled, and since GUI y grows downward a
		// value of 1 lands on the bottom edge of the box.
		float maxForce = 1;

		// Samples t from -1 to just under 1 in 0.005 steps, about 400 dots of 2x2 pixels, offset
		// by -1 to centre each dot.
		for (float t = -1; t < 1; t += 0.005f) {
			float f = telemetry.sourceWheel.LateralGripCurve.Evaluate(t)/maxForce;
			Rect r = new Rect(margin + graphSize/2 + t * graphSize/2 - 1, lateralRect.yMin + graphSize/2 + f * (graphSize/2) - 1, 2, 2);
			GUI.DrawTexture(r, uiVertical);
		}


		labelRect = new Rect(margin, lateralRect.yMax + 8, 100, 18);
		GUI.Label(labelRect, "Longitud Force");


		//longitudnal gfx
		Rect longitudRect = new Rect(margin, labelRect.yMax, graphSize, graphSize);
		GUI.Box(longitudRect, string.Empty);
		
		//current pos
		Rect longitudCursorRect = new Rect(margin + graphSize/2 + ((telemetry.sourceWheel.LastLongitudinalSlip) * graphSize/2) - 2, longitudRect.yMin + 4, 4, graphSize - 8);
		GUI.DrawTexture(longitudCursorRect, uiVertical);


		// When the longitudinal curve is null, only its box and slip cursor are drawn.
		if (telemetry.sourceWheel.LongitudinalGripCurve != null) {
			for (float t = -1; t < 1; t += 0.005f) {
				float f = telemetry.sourceWheel.LongitudinalGripCurve.Evaluate(t)/maxForce;
				Rect r = new Rect(margin + graphSize/2 + t * graphSize/2 - 1, longitudRect.yMin + graphSize/2 + f * (graphSize/2) - 1, 2, 2);
				GUI.DrawTexture(r, uiVertical);
			}
		}

		// The weight bar sits in a column to the right of the two graphs.
		float startX = margin + graphSize + margin;

		// Tall enough to span both graphs and the label between them: 2 * 100 + 32 = 232.
		float weightBarHeight = graphSize * 2 + 32;

		//draw weight progress
		Rect boxRect = new Rect(startX, labelRect.yMax, 16, weightBarHeight);
		GUI.Box(boxRect, "w");
		//cursor
		Rect progressCursor = new Rect(startX + 8 - 6, boxRect.yMin + weightBarHeight - (telemetry.sourceWheel.LastWeightMultiplier * weightBarHeight/2), 12, 4);
		GUI.DrawTexture(progressCursor, uiVertical);
	}
	
	private void DrawVehiclePropertiesWindow(int windowID) {
		
		float mpsSpeed = sourceVehicle.Speed;
		// Converts metres per second to kilometres per hour.
		float kphSpeed = mpsSpeed * 3.6f;

		// The acceleration graph starts 128 pixels in, to the right of the GUILayout labels.
		int graphLeft = 128;

		GUILayout.Label("RPM: " + sourceVehicle.RPM);
		GUILayout.Label("Speed  (MS): " + Mathf.RoundToInt(mpsSpeed));
		GUILayout.Label("Speed (KPH): " + Mathf.RoundToInt(kphSpeed));
		GUILayout.Label("Drag Multi : " + Mathf.RoundToInt(sourceVehicle.TrackCollider.trackSurface.dragMultiplier));
		
		//display acceleration gfx
		Rect labelRect = new Rect(graphLeft, 10, 100, 18);
		GUI.Label(labelRect, "Acceleration");
		
		Rect graphRect = new Rect(graphLeft, labelRect.yMax, VehicleTelemetry.graphSize, VehicleTelemetry.graphSize);
		GUI.Box(graphRect, string.Empty);

		float ax = sourceVehicle.lastAcceleration.x / 1;
		float az = sourceVehicle.lastAcceleration.z / 1;

		// Clamping pins larger accelerations to the edge of the box, so the dot stays inside it.
		ax = Mathf.Clamp(ax, -1f , 1f);
		az = Mathf.Clamp(az, -1f, 1f);

		Rect r = new Rect(graphLeft + VehicleTelemetry.graphSize/2 + ax * VehicleTelemetry.graphSize/2 - 2, graphRect.yMin + VehicleTelemetry.graphSize/2 + az * (VehicleTelemetry.graphSize/2) - 2, 4, 4);
		GUI.DrawTexture(r, uiVertical);
	}
}
