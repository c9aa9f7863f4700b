/*
 * Lists every .rok file in the persistent saves folder as a clickable text entry under this
 * object. Each entry gets a TextMesh, a 40×3×2 BoxCollider and a MouseSelector holding the file
 * path, command "load" and index 4. Entries stack upward 0.08 units apart, starting at -0.26. Any
 * exception, such as a missing folder, is printed and leaves the list empty or partly built.
 */
using UnityEngine;
using System.IO;
using System;

public class LoadFiles : MonoBehaviour {

    public Font fontface;
    public Material fontMat;

    // Use this for initialization
    void Start() {
        try {
            string path = Application.persistentDataPath + "/saves/";
            string[] files = System.IO.Directory.GetFiles(path, "*.rok");
            int i = 0;
            foreach (string file in files) {
                // Keeps the text after the last '/' and drops the four-character extension, e.g.
                // "saves/game1.rok" gives "game1".
                string name = file.Substring(file.LastIndexOf('/') + 1);
                name = name.Substring(0, name.Length - 4);
                GameObject obj = new GameObject();
                obj.name = name;
                TextMesh t = obj.AddComponent<TextMesh>();
                obj.AddComponent<MeshRenderer>();
                BoxCollider b = obj.AddComponent<BoxCollider>();
                MouseSelector m = obj.AddComponent<MouseSelector>();
                m.index = 4;
                m.data = file;
                m.cmd = "load";
                b.center = Vector3.zero;
                b.size = new Vector3(40, 3, 2);
                t.text = name;
                t.anchor = TextAnchor.MiddleCenter;
                t.fontSize = 30;
                t.font = fontface;
                t.renderer.material = fontMat;
                obj.transform.parent = transform;
                obj.transform.localPosition = new Vector3(0, i * 0.08f - 0.26f, 0);
                i++;
            }
        } catch(Exception e) {
            print(e.ToString());
        }
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
