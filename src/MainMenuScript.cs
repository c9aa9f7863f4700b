using UnityEngine;

/// <summary>
/// The main menu. Its pages are the children of "MainMenu" named "n_Name"; goTo(n) shows page n and
/// hides the others, so that GameObject.Find sees only the current page's objects.
/// </summary>
public class MainMenuScript : MonoBehaviour {
	public static MainMenuScript me;
	/// <summary>
	/// The menu camera, carrying the menu's AudioListener and the music AudioSource.
	/// </summary>
	public Camera cam;
	public AudioSource music;
	public AudioClip clickSound;

	void Awake() {
		me = this;
	}

	void Start() {
		music.volume = 0.3f * GameProperties.musicVolume;
		music.loop = true;
		music.Play();
		goTo(0);
	}

	public void ClickSound() {
		music.PlayOneShot(clickSound, GameProperties.effectVolume);
	}

	/// <summary>
	/// The host page stays current in the lobby (page 10), which hosting opens, and in the settings
	/// that the lobby opens while hosting, so that the server stops only when the player leaves them.
	/// </summary>
	public void goTo(int page) {
		foreach (Transform child in transform) {
			if (!char.IsDigit(child.name[0])) continue;
			bool current = child.name.StartsWith(page + "_");
			child.gameObject.SetActive(current);
			HostGameMenu host = child.GetComponent<HostGameMenu>();
			if (host != null) {
				host.SetCurrent(current || page == 10 || (page == 6 && Network.isServer));
			}
			JoinGameMenu join = child.GetComponent<JoinGameMenu>();
			if (join != null) {
				join.current = current;
			}
		}
	}
}
