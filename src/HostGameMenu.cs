using UnityEngine;
using System;
public class HostGameMenu : MonoBehaviour {
	private TextField nameDisplay;
	private TextField portDisplay;
    private bool current;
    
	void Start () {
        nameDisplay=GameObject.Find("editname").GetComponent<TextField>();
        portDisplay=GameObject.Find("editport").GetComponent<TextField>();
        nameDisplay.text="My Game";
        portDisplay.text="21067";
        portDisplay.isNumeric=true;
        current=false;
	}
	
	void Update () {
	}

    /// <summary>
    /// Clicking the menu background ends editing of the name field.
    /// </summary>
    private void OnMouseDown()
    {
        nameDisplay.SetSelected(false);
    }
    public void ServerButton(){
        // The port text holds only digits; empty text or a value too large for an int starts no
        // server and leaves the page open.
        int port;
        if(!int.TryParse(portDisplay.text, out port)) return;
        NetworkCtrl.create().init(true,port,nameDisplay.text);
        GameProperties.playernames[0]=GameProperties.username;
		MainMenuScript.me.goTo(10);
    }
    /// <summary>
    /// Stops a running server only when the page changes from current to not current.
    /// </summary>
    public void SetCurrent(bool curr){
        if(current!=curr){
            current=curr;
            if(!current && Network.isServer){
                NetworkCtrl.me.stopServer();
            }
        }
	}
}
