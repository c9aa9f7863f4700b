/*
 * Waits two seconds after load() is called and then loads the MainGame scene additively. Each
 * frame it sets the progress object's x scale to interpCP().
 */
using UnityEngine;

public class LevelLoader : MonoBehaviour {

    public const float mean = 132f;
    public const float stdev = 6.5f;

    public GameObject progress;

    private float start = -1;

    public void load() {
        print("Loading");
        start = Time.time;
    }

    void Update() {
        if (start != -1 && Time.time > start + 2) {
            start = -1;
            Application.LoadLevelAdditive("MainGame");
        }
        if (GameCtrl.me != null && progress != null) {
           progress.transform.localScale = new Vector3(interpCP(), 1, 1);
        }
    }

    /// <summary>
    /// Returns 0 without a GameCtrl and 1 when cpNum is -1. Below 132 the result rises linearly as
    /// cp/138.5. Above that it closes on 1 exponentially. Both pieces give about 0.953 at cp = 132.
    /// </summary>
    public static float interpCP() {
        if (GameCtrl.me == null) {
            return 0;
        }
        if (GameCtrl.me.cpNum == -1) {
            return 1;
        }
        float cp = GameCtrl.me.cpNum;
        if (cp < mean) {
            return cp / (mean + stdev);
        }
        return 1 - stdev / (mean + stdev) * Mathf.Exp((mean - cp) / stdev);
    }
}
