/*
 * Each frame this moves the main camera and sets its orthographic size by blending three camera
 * candidates that follow a smoothed dog position. Init must run before Advance, because it looks
 * up the level and builds the candidates. A free-zoom factor blends the zoomed-in and zoomed-out
 * candidates: it heads towards zoomed out while the pointer was held off UI within the last 100
 * Advance calls, or when a global setting asks for it. A close-zoom factor then pulls the result
 * towards the very-close candidate at the start of a level and once it is completed.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CameraTracking: MonoBehaviour {
	Level level;
	Vector2 dogTrackPoint;

	CameraTransform veryCloseCamera;
	CameraTransform zoomedInCamera;
	CameraTransform zoomedOutCamera;

	// Close Zoom
	float closeZoom = 1f;
	float closeZoomSpeed;
	// 0 = normal (zoomedIn, zoomedOut)
	// 1 = very close
	// Free Zoom
	float zoomedInFactor;
	float zoomedInFactorSpeed;
	/// <summary>
	/// Counts Advance calls since the last drag. It starts far above 100, so the level opens zoomed
	/// in.
	/// </summary>
	int lastDraggedTime = 100000;
	/// <summary>
	/// Once the toy has been dragged, the opening close-up ends early, even before frame 140.
	/// </summary>
	bool everGrabbedBone = false;

	public void Init() {
		level = GameObject.FindObjectOfType<Level>();
		dogTrackPoint = level.Dog.PositionWithSmoothStairs();
		veryCloseCamera = new CameraTransform(
			level,
			dogTrackPoint,
			1f
		);
		zoomedInCamera = new CameraTransform(
			level,
			dogTrackPoint,
			IdealZoomLevels().min
		);
		zoomedOutCamera = new CameraTransform(
			level,
			dogTrackPoint,
			IdealZoomLevels().max
		);
		ApplyCameraTransform(veryCloseCamera);
	}

	public void Advance() {
		UpdateDogTrackPoint();
		// Figure out whether to zoom in or out
		bool mouseDown = Input.GetMouseButton(0);
		bool isOverButton = EventSystem.current.IsPointerOverGameObject();
		if (mouseDown && !isOverButton) {
			lastDraggedTime = 0;
		} else {
			lastDraggedTime++;
		}
		// Update the cameras
		veryCloseCamera.AdvanceVeryClose(dogTrackPoint);
		zoomedInCamera.Advance(dogTrackPoint);
		zoomedOutCamera.Advance(dogTrackPoint);
		// Free Zoom: smoothly interpolate between zoomedOut and zoomedIn
		// By default zoom in but if dragged zoom out
		float zoomedInFactorTarget = 0f;
		if (lastDraggedTime < 100 || Global.Data.alwaysZoomOut) {
			zoomedInFactorTarget = 1;
		}
		// Compute zoom factor, accelerating towards target
		zoomedInFactorSpeed += Util.DeceleratingSweep(
			zoomedInFactor,
			zoomedInFactorTarget,
			zoomedInFactorSpeed,
			0.001f
		);
		zoomedInFactor += zoomedInFactorSpeed;
		// Compute target box. Allows the player to control zoom factor.
		CameraTransform freeZoomCamera = CameraTransform.Lerp(zoomedInCamera, zoomedOutCamera, zoomedInFactor);
		if (level.Toy.Dragging) {
			everGrabbedBone = true;
		}
		// Close Zoom: Close up at the start of the level
		float closeZoomTarget = 0f;
		if (
			(!everGrabbedBone && level.FrameNumber < 140) ||
			level.Completed
		) {
			closeZoomTarget = 1f;
		}
		// Blending stops once both the target and the factor are at zero, and then the free-zoom
		// camera is used unchanged.
		if (closeZoomTarget > 0 || closeZoom > 0) {
			closeZoomSpeed += Util.DeceleratingSweep(closeZoom, closeZoomTarget, closeZoomSpeed, 0.001f);
			closeZoom += closeZoomSpeed;
			freeZoomCamera = CameraTransform.Lerp(freeZoomCamera, veryCloseCamera, closeZoom);
		}
		ApplyCameraTransform(freeZoomCamera);
	}

	/// <summary>
	/// Setting 10000, which is at least 100, sends the free-zoom target back to zoomed in on the
	/// next Advance.
	/// </summary>
	public void ResetLastDraggedTime() {
		lastDraggedTime = 10000;
	}

	struct Bounds {
		public Vector2 min;
		public Vector2 max;
	}
	struct MinMaxFloat {
		public float min;
		public float max;
	}

	/// <summary>
	/// Exponential smoothing that closes 30% of the gap each call. For example, a point at 0 with
	/// the dog at 10 moves to 3, then to 5.1.
	/// </summary>
	void UpdateDogTrackPoint() {
		Vector2 target = level.Dog.PositionWithSmoothStairs();
		dogTrackPoint = 0.7f * dogTrackPoint + 0.3f * target;
	}

	/// <summary>
	/// For 10 rows the range is 2 to 5. For 3 rows, max starts at 1.5, is raised to 2, and is then
	/// widened to 2.2.
	/// </summary>
	MinMaxFloat IdealZoomLevels() {
		MinMaxFloat o;
		o.max = level.TileSystem.Rows * 0.5f;
		o.min = 2;
		if (o.max < 2) {
			o.max = 2;
		}
		// Make sure there are at least some options
		if (o.max < o.min + 0.2f) {
			o.max = o.min + 0.2f;
		}
		return o;
	}

	void ApplyCameraTransform(CameraTransform t) {
		transform.position = new Vector3(
			t.position.x,
			t.position.y,
			transform.position.z
		);
		Camera.main.orthographicSize = t.orthographicSize;
	}

	/// <summary>
	/// The rectangle spans the zoomed-out camera's full width, which is twice the half width, and
	/// the level's usable vertical range rather than the camera's height.
	/// </summary>
	public Sky.CameraData GetSkyCameraData() {
		CameraTransform camera = zoomedOutCamera;
		float halfWidth = camera.orthographicSize * Camera.main.aspect;
		float visibleAreaZoomedOutLeft = camera.position.x - halfWidth;
		float visibleAreaZoomedOutRight = camera.position.x + halfWidth;
		CameraTransform.MinMaxFloat boundsY = CameraTransform.FindUsableVerticalBoundsIgnoringCamera(level);
		return new Sky.CameraData() {
			visibleAreaZoomedOut = new Rect(
				visibleAreaZoomedOutLeft,
				boundsY.min,
				visibleAreaZoomedOutRight - visibleAreaZoomedOutLeft,
				boundsY.max - boundsY.min
			),
			orthographicSizeZoomedOut = IdealZoomLevels().max
		};
	}
}

/// <summary>
/// Each instance places one camera view: it maps the track point onto the range of centres that
/// keep the view inside the level, then shifts vertically so the toy stays on screen.
/// </summary>
public class CameraTransform {
	public Level level;
	public Vector2 position;
	public float orthographicSize;

	/// <summary>
	/// Smoothed vertical shift and its per-frame speed. Both persist between Advance calls. Lerp
	/// does not copy them.
	/// </summary>
	public float offsetYToMeetBone;
	public float offsetYDelta;

	public CameraTransform(Level level, Vector2 position, float orthographicSize) {
		this.level = level;
		this.position = position;
		this.orthographicSize = orthographicSize;
	}

	/// <summary>
	/// Has no bounds check; it stays half a unit above the track point.
	/// </summary>
	public void AdvanceVeryClose(Vector2 trackPoint) {
		position = trackPoint + new Vector2(0f, 0.5f);
	}

	public void Advance(Vector2 trackPoint) {
		Bounds bounds = FindBounds();
		// Extract camera percent
		float percentX = (
			(trackPoint.x - level.TileSystem.FirstFilledColumn) /
			(level.TileSystem.Columns - level.TileSystem.FirstFilledColumn)
		);
		float percentY = (
			(trackPoint.y - 0.5f) /
			(level.TileSystem.Rows - 1) // use -1 because first row is helper workspace
		);
		percentX = Mathf.Clamp01(percentX);
		percentY = Mathf.Clamp01(percentY);
		// Find camera position, accounting for bounds
		Vector2 idealPosition;
		idealPosition.x = bounds.min.x + (bounds.max.x - bounds.min.x) * percentX;
		idealPosition.y = bounds.min.y + (bounds.max.y - bounds.min.y) * percentY;
		// Place the bone in the middle of the screen, moving the camera
		var grabbedY = level.Toy.transform.position.y;
		if (level.Toy.Dragging == false && level.Toy.InSquare != null) {
			grabbedY = level.Toy.GroundY + level.Toy.InSquare.GridY();
		}
		// The band of camera centres that keeps the toy 0.2 units inside the top and bottom edges
		// of the view.
		var minY = grabbedY - orthographicSize + 0.2f;
		var maxY = grabbedY + orthographicSize - 0.2f;
		float bonusOffset = 0;
		if (idealPosition.y > maxY) {
			bonusOffset = maxY - idealPosition.y;
		}
		if (idealPosition.y < minY) {
			bonusOffset = minY - idealPosition.y;
		}
		// But do not look off anchor:
		if (bonusOffset + idealPosition.y < bounds.min.y) {
			bonusOffset = bounds.min.y - idealPosition.y;
		}
		else if (bonusOffset + idealPosition.y > bounds.max.y) {
			bonusOffset = bounds.max.y - idealPosition.y;
		}
		// Smoothly apply this bonus offset
		offsetYDelta += Util.DeceleratingSweep(offsetYToMeetBone, bonusOffset, offsetYDelta, 0.004f);
		offsetYToMeetBone += offsetYDelta;
		idealPosition.y += offsetYToMeetBone;

		position = idealPosition;
	}

	Bounds FindBounds() {
		// Find camera width bounds
		float halfWidth = orthographicSize * Camera.main.aspect;
		float minX = level.TileSystem.FirstFilledColumn + halfWidth;
		float maxX = level.TileSystem.Columns - halfWidth;
		if (maxX < minX) {
			minX = maxX = (maxX + minX) / 2; // just settle with the average
		}
		// Find camera height bounds
		MinMaxFloat boundsY = FindUsableVerticalBoundsIgnoringCamera(level);
		float halfHeight = orthographicSize;
		boundsY.min += halfHeight;
		boundsY.max -= halfHeight;
		// If they contradict each other, resolve
		if (boundsY.max < boundsY.min) {
			boundsY.max = boundsY.min;
		}
		return new Bounds {
			min = new Vector2(minX, boundsY.min),
			max = new Vector2(maxX, boundsY.max)
		};
	}

	public static MinMaxFloat FindUsableVerticalBoundsIgnoringCamera(Level level) {
		MinMaxFloat o = new MinMaxFloat();
		o.min = -0.22f;
		o.max = level.TileSystem.Rows;
		return o;
	}

	/// <summary>
	/// The result takes its level from a and starts with zero vertical offsets.
	/// </summary>
	public static CameraTransform Lerp(CameraTransform a, CameraTransform b, float s) {
		return new CameraTransform(
			a.level,
			Vector3.Lerp(a.position, b.position, s),
			Mathf.Lerp(a.orthographicSize, b.orthographicSize, s)
		);
	}

	struct Bounds {
		public Vector2 min;
		public Vector2 max;
	}

	public struct MinMaxFloat {
		public float min;
		public float max;
	}
}
