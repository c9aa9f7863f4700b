using System;
using UnityEngine;

public class CameraCtrl : MonoBehaviour {
    public bool freezeCamera, freezeMouseScroll;
    public Vector3 deltaPosition;      // delta from position
    private Vector3 target;            // target focus (the thing we are looking at)
    private Vector3 velocity;             // a holder of the tracking velocity
    private Quaternion baseRotation;    // the forward vector of the camera
    
    private float drag = 10f;               // after applying an acceleration, how quickly the camera decelerates. lower is gooey
    private float sweepDrag = 15f;          // how quickly we ease the camera back to the unit, on follow down
    private float rotVel;                   // holder of the rotational velocity
    private int scrollDistance = 2;         // how many pixels from the edge of the screen before camera starts to trisweep
    private float scrollSpeed;              // how fast the camera moves, density-independent
    private float rotSpeed;                 // how fast the camera rotates, density-independent
    /// <summary>
    /// Indexed by GameProperties.camSense, which must be 0, 1 or 2.
    /// </summary>
    private float[] sensitivityScroll = { 12f, 25f,  35f };
    private float[] sensitivityRot =    {240f, 480f, 540f};
    
    private Transform following;
    
    private float sqrRange;     // length of the squared bounds of the map
    private float minH, maxH;   // soft boundaries in the camera's movement
    private float clampMinH, clampMaxH;
    private float height;
    private float shake, goalShake, shakeAccel;

    private float neutral;          // if the game controller wants the camera to go to space
    private float time;             // time with respect to this camera
    void Start () {
        scrollSpeed = sensitivityScroll[GameProperties.camSense];
        rotSpeed = sensitivityRot[GameProperties.camSense];
    }
    
    public void Init(Point focus, Vector3 forward) {
        target = GameCtrl.me.map.HexPosition3D(focus);
        baseRotation = Quaternion.LookRotation(forward);
        
        sqrRange = GameProperties.tilesize * GameProperties.mapsize; sqrRange *= sqrRange;
        clampMinH = 0.5f; clampMaxH = 20f;
        minH = 1f; maxH = 10f; height = 5f;
        neutral = 0f;
        deltaPosition = Vector3.zero;
        
        Vector3 relPos = relativePosition(height);
        target.y = .5f + GameCtrl.me.map.InterpolateHeight(GameCtrl.me.map.GetIJ(relPos / 2 + target));
        transform.position = relPos + target;
        transform.LookAt(target);
    }

    void Update () {
        if (GameCtrl.me.paused || GameCtrl.me.loading || freezeCamera) return;
        // Advances slowly; one full turn of the splash-screen spin per 100 seconds.
        time += 0.01f * Time.deltaTime;
        camSensitivity(GameProperties.camSense);
        Vector3 accel = new Vector3();
        Vector3 mousePos = Input.mousePosition;
        float rotAccel;
        
        // ACCELERATION CALCULATION
        accel.x = Input.GetAxis("Horizontal");
        bool shouldTriSweep = GameCtrl.me.focused;
        // Edge scrolling works only while the game window has focus.
        if (shouldTriSweep && mousePos.x < scrollDistance) accel.x--;
        if (shouldTriSweep && mousePos.x >= Screen.width - scrollDistance) accel.x++;
        accel.y = Input.GetAxis("Height");
        // Scroll wheel zooms: scrolling up is negative height acceleration, scaled by 20 to match
        // keyboard axes.
        if (!freezeMouseScroll) accel.y -= 20 * Input.GetAxis("Mouse ScrollWheel");
        accel.z = Input.GetAxis("Vertical");
        if (shouldTriSweep && mousePos.y < scrollDistance) accel.z--;
        if (shouldTriSweep && mousePos.y >= Screen.height - scrollDistance) accel.z++;
        rotAccel = Input.GetAxis("Rotation");
        
        // THRESHOLD
        Vector3 flatForward = (baseRotation * Vector3.forward);
        flatForward.y = 0;
        Quaternion yaw = Quaternion.LookRotation(flatForward, Vector3.up);
        Quaternion inverseYaw = Quaternion.Inverse(yaw);
        Vector3 localTarget = inverseYaw * target;
        localTarget.y = 0;
        bool inBounds = target.sqrMagnitude < sqrRange;
        // Soft limits stop further acceleration past minH or maxH, while existing velocity can
        // still carry height into the hard clamp range.
        if (accel.y < 0 && height < minH) accel.y = 0;
        if (accel.y > 0 && height > maxH) accel.y = 0;
        // Outside the map radius, the outward component of the push is removed, so the camera can
        // only travel back toward the centre.
        if (!inBounds && Vector3.Dot(localTarget, accel) > 0) accel -= Vector3.Project(accel, localTarget);
        // Any player input cancels following a transform.
        if (accel.sqrMagnitude > 1e-8) following = null;
        else if (following != null) goTo(following.position, false);
        
        // DRAG CALCULATION
        float posD = Mathf.Exp(-drag * Time.deltaTime);
        // Squared deltaTime with exponential drag gives velocity roughly proportional to input
        // regardless of frame rate.
        rotVel += rotAccel * rotSpeed * Time.deltaTime * Time.deltaTime;
        rotVel *= posD; baseRotation *= Quaternion.Euler(0, rotVel, 0);
        // Pan speed scales with height, so a zoomed-out view covers more ground per frame.
        velocity += (yaw * accel * scrollSpeed * Time.deltaTime * Time.deltaTime) * height;
        
        // CLAMPING
        height += velocity.y;
        if (height < clampMinH) height = clampMinH;
        else if (height > clampMaxH) height = clampMaxH;
        
        // HEIGHT ADJUSTING
        Vector3 relPos = relativePosition(height);
        // Ground height is sampled halfway between target and camera, plus 0.5 clearance.
        Vector3 estTarget = target; estTarget.y = .5f + GameCtrl.me.map.InterpolateHeight(GameCtrl.me.map.GetIJ(relPos / 2 + target));
        // Vertical target correction is damped by height; at height 5 only a sixth of the gap
        // closes per frame.
        Vector3 finalVert = velocity; finalVert.y = (estTarget.y - target.y) / (height + 1);
        
        // TRI-SWEEP CALCULATION
        float sweepD = Mathf.Exp(-sweepDrag  * Time.deltaTime);
        // While the splash is up, neutral eases toward 1; otherwise it decays to 0.
        if (GameCtrl.me.splashup) neutral = 1 - posD * (1f - neutral);
        else neutral *= posD;
        // Moves a fraction of the remaining offset each frame; at 60 fps about 22% of
        // deltaPosition.
        Vector3 trisweep = (1 - sweepD) * deltaPosition;
        deltaPosition -= trisweep;
        
        // UPDATING STUFF
        target += finalVert + trisweep;
        velocity *= posD;
        transform.position = relPos + target;
        transform.LookAt(target);
        // baseRotation follows the actual view so the next frame's yaw matches what is on screen.
        baseRotation = transform.rotation;
        if (neutral > 1e-7f) {
            transform.position = Vector3.Lerp(transform.position, Vector3.up * 10, neutral);
            // Blends toward looking straight down from 10 units up, spinning with time.
            transform.rotation = Quaternion.Euler(Vector3.Lerp(transform.rotation.eulerAngles, new Vector3(-90f, time * 360 - 180f, 0), neutral));
        } else time %= 1;
        shake += shakeAccel * (goalShake - shake);
        // Shake adds a random rotation each frame proportional to shake; 1e-7 skips negligible
        // shaking.
        if (shake > 1e-7f) transform.rotation *= Quaternion.Lerp(Quaternion.identity, UnityEngine.Random.rotation, shake);
    }

    public void camSensitivity(int index) {
        scrollSpeed = sensitivityScroll[index];
        rotSpeed = sensitivityRot[index];
    }

    private Vector3 relativePosition(float height) {
        Vector3 rotUp = baseRotation * -Vector3.forward;
        rotUp.y = 0; rotUp.Normalize();
        // Offset back from the target grows sublinearly; at height 4 it is 2.5 * (2 + 0.6) = 6.5
        // units.
        return Vector3.up * height + 2.5f * rotUp * (Mathf.Sqrt(height) + .15f * height);
    }
    public Vector3 goal { get { return target + deltaPosition; } set { goTo(value); } }
    public void snapToGoal() { time %= 1; target += deltaPosition; deltaPosition = Vector3.zero; }
    
    // jumps to a given position and returns what the old goal position is.
    private Vector3 goTo(Vector3 pos, bool nofollow = true) {
        Vector3 old = target + deltaPosition;
        // Only horizontal offset is stored; height follows the terrain.
        deltaPosition = pos - target;
        deltaPosition.y = 0;
        if (nofollow) following = null;
        return old;
    }
    
    public void follow(Transform t) { following = t; }
    
    public void setCameraShake(float val, float accel) {
        goalShake = val; shakeAccel = accel;
        // An accel of 1 jumps straight to the goal shake.
        if (accel == 1) shake = goalShake;
    }
}
