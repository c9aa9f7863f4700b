/*
 * Drives lobby buttons. Each frame it copies both player names into the host and opponent labels
 * and shows the settings button to the server. The start button is shown to the server once
 * connected is true, and both buttons are hidden on clients. Hovering grows the label's font by 3
 * and leaving shrinks it back. A click runs cmd: "start" broadcasts the match settings, and
 * "leave" clears names, disconnects and returns to menu screen 0.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Lobby : MonoBehaviour {

    private Transform p1Name, p2Name, settingsbtn, startbtn;

    public String cmd;
    public static bool connected = false;

    private static Dictionary<string, int> dk;

	// Use this for initialization
	void Start () {
        // Siblings are looked up by name, so this object's parent must hold children named
        // hostname, opponentname, settingsbtn and startbtn.
        p1Name = transform.parent.FindChild("hostname");
        p2Name = transform.parent.FindChild("opponentname");
        settingsbtn = transform.parent.FindChild("settingsbtn");
        startbtn = transform.parent.FindChild("startbtn");
	}
	
	// Update is called once per frame
	void Update () {
        p1Name.GetComponent<TextMesh>().text = GameProperties.playernames[0];
        p2Name.GetComponent<TextMesh>().text = GameProperties.playernames[1];

        if(Network.isServer) {
            settingsbtn.GetComponent<TextMesh>().renderer.enabled = true;
            settingsbtn.GetComponent<BoxCollider>().enabled = true;
            if(connected) {
                startbtn.GetComponent<TextMesh>().renderer.enabled = true;
                startbtn.GetComponent<BoxCollider>().enabled = true;
            }
        } else {
            settingsbtn.GetComponent<TextMesh>().renderer.enabled = false;
            settingsbtn.GetComponent<BoxCollider>().enabled = false;
            startbtn.GetComponent<TextMesh>().renderer.enabled = false;
            startbtn.GetComponent<BoxCollider>().enabled = false;
        }
	}

    void OnMouseEnter() {
        transform.GetComponent<TextMesh>().fontSize += 3;
    }
    void OnMouseExit() {
        transform.GetComponent<TextMesh>().fontSize -= 3;
    }
    void OnMouseDown() {
        switch (cmd) {
            case "start":
                GameProperties.seed = UnityEngine.Random.seed;
                // AllBuffered runs startGame on this host too and replays it to peers that connect
                // later, so every peer receives the same seed and settings.
                NetworkCtrl.me.networkView.RPC("startGame", RPCMode.AllBuffered, GameProperties.seed, GameProperties.mapsize, GameProperties.terrainFactor, GameProperties.fog, GameProperties.distributionType);
                break;

            case "leave":
                if (Network.isClient) {
                    // A client clears only its own slot 1, while a host clears both slots. Because
                    // setPlayerName is buffered, peers joining later also see the cleared name.
                    GameProperties.playernames[1] = String.Empty;
                    NetworkCtrl.me.networkView.RPC("setPlayerName", RPCMode.OthersBuffered, 1, String.Empty);
                    Network.Disconnect();
                } else if (Network.isServer) {
                    GameProperties.playernames[0] = String.Empty;
                    GameProperties.playernames[1] = String.Empty;
                    NetworkCtrl.me.networkView.RPC("setPlayerName", RPCMode.OthersBuffered, 0, String.Empty);
                    Network.Disconnect();
                } else {
                    // With no connection at all there is nothing to notify, so only the
                    // NetworkCtrl reference is dropped.
                    NetworkCtrl.me = null;
                }

                MainMenuScript.me.goTo(0);
                break;
        }
    }
}
