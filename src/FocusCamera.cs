using UnityEngine;

/// <summary>
/// A small view that follows one entity: the castle view shows the active player's fortress inside
/// the fortress frame, the portrait shows the selected unit or structure inside its frame. With no
/// target it renders nothing.
/// </summary>
public class FocusCamera : MonoBehaviour {
	/// <summary>
	/// Set right after AddComponent, so it is read in Start.
	/// </summary>
	public bool castleCam;
	private Entity target;

	void Start () {
		camera.depth = 2;
		camera.clearFlags = CameraClearFlags.Skybox;
		if (castleCam) {
			// Inside the fortress frame drawn at GUI (0,0,441,303), clear of its buttons and labels.
			camera.pixelRect = guiRect(50, 10, 290, 145);
		} else {
			placePortrait();
		}
		camera.enabled = target != null;
	}

	/// <summary>
	/// Follows a Fortress, Unit or Structure; null stops rendering.
	/// </summary>
	public void switchTarget(Entity e) {
		target = e;
		camera.enabled = e != null;
		if (!castleCam)
			placePortrait();
		Update();
	}

	void Update () {
		if (target == null) {
			camera.enabled = false;
			return;
		}
		// viewDistance.x is the distance in front of the target, viewDistance.y the height.
		Transform t = target.transform;
		transform.position = t.position + target.viewDistance.x * t.forward + target.viewDistance.y * Vector3.up;
		transform.LookAt(t.position + 0.5f * target.viewDistance.y * Vector3.up);
	}

	/// <summary>
	/// Bottom left, inside the unit frame (GUI (0,h-512,512,512), within the arc of its buttons)
	/// or the structure frame (GUI (0,h-162,352,162), left of its buttons).
	/// </summary>
	private void placePortrait() {
		int h = Screen.height;
		camera.pixelRect = target is Structure ? guiRect(10, h - 152, 140, 142) : guiRect(20, h - 150, 150, 114);
	}

	/// <summary>
	/// A pixel rect from GUI coordinates: GUI y counts from the top, pixel y from the bottom.
	/// </summary>
	private static Rect guiRect(float x, float y, float w, float h) {
		return new Rect(x, Screen.height - y - h, w, h);
	}
}
