using UnityEngine;

/// <summary>
/// Shows each logo in turn with a fade, then loads the main menu; a key press skips the current
/// logo.
/// </summary>
public class CycleLogos : MonoBehaviour {

    public GUITexture[] logos;
    public float[] times;
    float time = 0;
    int index = 0;

    void Start() {

        //always landscape
        Screen.orientation = ScreenOrientation.LandscapeLeft;

        //set each logo to transparent
        foreach (GUITexture g in logos) {
            g.enabled = false;
            g.color = 0.5f * new Color(1f, 1f, 1f, 0);
        }

        //if there's at least one logo, fading begins
        if (logos[0] != null) {
            logos[0].enabled = true;
        } else {
            begin();
        }

        //if the background is too small, stretch it out
        float sizeRatio = (float)Screen.width / Screen.height;
        if (Screen.orientation == ScreenOrientation.LandscapeLeft) {
            sizeRatio = 1 / sizeRatio;
        }

        Vector3 scale = logos[logos.Length - 1].gameObject.transform.localScale;
        scale.y *= sizeRatio;
        logos[logos.Length - 1].gameObject.transform.localScale = scale;

        //and move it so it's centered
        if (scale.y > 1) {
            logos[logos.Length - 1].gameObject.transform.localPosition -= Vector3.up * (scale.y - 1) / 2;
        }

    }

    void Update() {

        //the cursor disappears
        Screen.showCursor = false;

        //time passes
        time += Time.deltaTime;
        
        // Logos without a matching entry in times last 2 seconds.
        float curTime = index >= times.Length ? 2 : times[index];

        //fade in, peak at .5 alpha, fade out
        logos[index].color = 0.5f * new Color(1f, 1f, 1f, fade(time / curTime));

        //if a key is pressed or enough time has passed, move to the next image
        if (Input.anyKeyDown || time > curTime) {
            logos[index].enabled = false;
            index++;
            //if we've reached the end, load the main menu
            if (index < logos.Length) {
                logos[index].enabled = true;
            } else {
                begin();
            }
            time = 0;
        }
    }

    //alpha
    private float fade(float t) {
        // Alpha rises over the first eighth of the duration, holds at 1, then falls over the last
        // quarter; for example t = 0.9 gives 0.4.
        return Mathf.Min(t * 8, Mathf.Min(4 * (1 - t), 1));
    }

    //goes to the main menu
    private void begin() {

        Application.LoadLevel("MainMenu");
    }
}
