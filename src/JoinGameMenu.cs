/*
 * While current is true, Update asks NetworkCtrl for the host list about once a second and passes
 * putHosts as the callback. putHosts keeps a pool of child text rows, one per host, and creates a
 * row only when the list is longer than any earlier one. Each row's MouseSelector gets cmd "join"
 * and the row's HostData, so clicking a row joins that host through MouseSelector.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
public class JoinGameMenu : MonoBehaviour {
	public Font fontface;
    public Material fontMat;
    public bool current;
    List<GameObject> curHosts;
    /// <summary>
    /// Starting at -60 makes the first check pass at once: at time 0, -60 &lt; 0 - 1.
    /// </summary>
    float lastRefresh=-60;

	void Start () {
        curHosts=new List<GameObject>();
	}
	
	void Update () {
        if(current && lastRefresh<Time.time-1.0f){
            lastRefresh=Time.time;
            NetworkCtrl.create().refreshHosts(putHosts);
        }
	}
    void putHosts(HostData[] hosts){
        // The callback can arrive after a scene change, so rows are built only while the main menu
        // is loaded and no level is loading.
        if(Application.isLoadingLevel || Application.loadedLevelName!="MainMenu")return;
        int i=0;
        GameObject g;
        MouseSelector ms;
        TextMesh t;
        foreach(HostData hd in hosts){
            if(i>=curHosts.Count){
                g=new GameObject();
                t=g.AddComponent<TextMesh>();
                g.AddComponent<MeshRenderer>();
                BoxCollider bc=g.AddComponent<BoxCollider>();
                ms=g.AddComponent<MouseSelector>();
                ms.index=i;
                ms.cmd="join";
                bc.center=Vector3.zero;
                bc.size=new Vector3(40,3,4);
                t.anchor=TextAnchor.MiddleCenter;
                t.fontSize=30;
                t.font = fontface;
                t.renderer.material = fontMat;
                g.transform.parent=transform;
                // Rows stack 0.08 local units apart, starting at -0.26: row 2 sits at 0.16 - 0.26
                // = -0.10.
                g.transform.localPosition=new Vector3(0,0.08f*i-0.26f,0);
                g.transform.localRotation=Quaternion.Euler(0,0,180);
                curHosts.Add(g);
            }else{
                g=curHosts[i];
                ms=g.GetComponent<MouseSelector>();
                t=g.GetComponent<TextMesh>();
            }
            t.text=hd.gameName;
            ms.data=hd;
            g.collider.enabled=true;g.renderer.enabled=true;
            i++;
        }
        // Rows left over from a longer earlier list are hidden and made unclickable, not
        // destroyed. With 5 rows and 2 hosts, rows 2 to 4 are hidden.
        for(;i<curHosts.Count;i++){
            g=curHosts[i];
            g.collider.enabled=false;g.renderer.enabled=false;
        }
	}
}
