using UnityEngine;

/// <summary>
/// A camera looking straight down on the whole map, shown inside the map frame at the bottom right,
/// with an icon over each visible unit and structure in its owner's colour.
/// </summary>
public class MinimapCam : MonoBehaviour {

	public MinimapCam Init() {
		// A square view in the window of the map frame drawn at GUI (w-460,h-467,512,512), above
		// its day label and end-turn button.
		camera.pixelRect = new Rect(Screen.width - 400, 90, 340, 340);
		camera.clearFlags = CameraClearFlags.SolidColor;
		camera.backgroundColor = Color.black;
		camera.fieldOfView = 60;
		// The map is a hexagon around the origin reaching mapsize*tilesize at most, so with a 60
		// degree view (tan 30 = 1/sqrt 3) that height frames it.
		float radius = GameProperties.mapsize * GameProperties.tilesize;
		transform.position = new Vector3(0, radius * 1.7320508f, 0);
		// Looking down with +z at the top of the view.
		transform.rotation = Quaternion.Euler(90, 0, 0);
		return this;
	}

	void OnGUI() {
		if (GameCtrl.me.loading || GameCtrl.me.splashup || !camera.enabled)
			return;
		GUI.depth = 2;
		foreach (Entity e in GameCtrl.me.entities) {
			if (e == null || !e.visible)
				continue;
			int dx, dy, s;
			Texture2D icon = e.minimapIcon(out dx, out dy, out s);
			Vector3 q = camera.WorldToScreenPoint(e.transform.position);
			GUI.color = e.player < 0 ? GameProperties.selNull : GameProperties.selColors[e.player];
			GUI.DrawTexture(new Rect(q.x - dx, Screen.height - q.y - dy, s, s), icon);
		}
		GUI.color = Color.white;
	}
}
