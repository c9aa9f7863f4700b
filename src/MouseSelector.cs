/*
 * A clickable menu label that grows its TextMesh by 3 while hovered. On click it plays
 * MainMenuScript's click sound and then acts on cmd. index is the menu page used by goto and the
 * start modes. data carries HostData for join and a file name for load. A cmd matching no case
 * does nothing beyond the sound.
 */
using UnityEngine;
public class MouseSelector : MonoBehaviour {
    public int index;
    public string cmd="goto";
    public object data;

    void OnMouseEnter()
    {
       transform.GetComponent<TextMesh>().fontSize+=3;   
    }
    void OnMouseExit()
    {
		transform.GetComponent<TextMesh>().fontSize-=3;
    }
    void OnMouseDown()
    {
        MainMenuScript ms=MainMenuScript.me;
        // With no MainMenuScript instance set, clicks are ignored entirely, sound included.
        if(ms==null) return;
        ms.ClickSound();
        switch(cmd){
            case "goto":
                ms.goTo(index);break;
            case "quit":
                Application.Quit();break;
            case "server":
                GameObject.Find("5_Host").GetComponent<HostGameMenu>().ServerButton();break;
            case "join":
                // data must be a HostData here, as JoinGameMenu.putHosts sets it; any other type
                // fails the cast. The joining side writes the local name into slot 1, and the host
                // writes it into slot 0.
                if(NetworkCtrl.me.Connect((HostData) data))
                {
                    print("connecting...");
                    GameProperties.playernames[1]=GameProperties.username;
                    ms.goTo(10);
                }else{
                    print("error connecting");
                }
                break;
            case "startAI":
                GameProperties.loadGame=false;
                // startAI and starthotseat differ only here: the second player is
                // computer-controlled in one and human in the other.
                GameProperties.isAi=new bool[]{false,true};
                GameProperties.networked=false;  
                ms.goTo(index);
                GameObject.Find("4_Play").GetComponent<LevelLoader>().load();
                break;
             case "starthotseat":
                GameProperties.loadGame=false;
                GameProperties.isAi=new bool[]{false,false};
                GameProperties.networked=false;  
                ms.goTo(index);
                GameObject.Find("4_Play").GetComponent<LevelLoader>().load();
                break;
            case "load":
				GameProperties.loadGame=true;
                // For load, data must be a string.
                GameProperties.loadFile=(string)data;
                ms.goTo(index);
                GameObject.Find("4_Play").GetComponent<LevelLoader>().load();
                break;
            case "back":
				// A server returns to page 10, the same page that hosting or joining leads to.
				// Everyone else returns to page 0.
				if(Network.isServer){
					ms.goTo(10);
				}else{
					ms.goTo(0);
				}
				break;
        }
    }
}
