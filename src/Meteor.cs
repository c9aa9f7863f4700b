using UnityEngine;

/// <summary>
/// Flies the asteroid from the sky into the centre of its target tile, shakes the camera on
/// impact and removes itself. The caster deals the damage when the flight ends.
/// </summary>
public class Meteor : MonoBehaviour {
	/// <summary>
	/// Set right after AddComponent, so the flight is planned in Start.
	/// </summary>
	public Point target;
	private const float flightTime = 1.8f;
	private Vector3 start, end;
	private float time;

	void Start () {
		end = GameCtrl.me.map.HexPosition3D(target);
		start = end + new Vector3(-12, 30, 4);
		transform.position = start;
		// Facing the flight direction keeps the trail behind the rock.
		transform.rotation = Quaternion.LookRotation(end - start);
	}

	void Update () {
		time += Time.deltaTime;
		transform.position = Vector3.Lerp(start, end, time / flightTime);
		if (time >= flightTime) {
			// A jolt that dies away by a tenth per frame.
			GameCtrl.me.cam.setCameraShake(0.01f, 1);
			GameCtrl.me.cam.setCameraShake(0, 0.1f);
			Destroy(gameObject);
		}
	}
}
