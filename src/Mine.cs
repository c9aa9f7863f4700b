/*
 * A capturable structure that starts unowned, with player -1. The first capture starts a looping
 * drilling animation and a mining sound, and later captures move the sight from the old owner to
 * the new one. It never dies, and its sound volume follows the effects setting every frame.
 */
using UnityEngine;
using System.IO;

public class Mine : Structure {
    public Mine() { }
    /// <summary>
    /// Loaded on the first capture and shared by every mine.
    /// </summary>
    static AudioClip miningSnd = null;

    public void capture(int play) {
        // Only a capture from the unowned state starts the drill and the sound; a recapture
        // removes the previous owner's sight before player changes.
        if(player == -1) {
            animation["Drilling"].wrapMode = WrapMode.Loop;
            animation.CrossFade("Drilling");
            if(miningSnd == null)
                miningSnd = (AudioClip)Resources.Load("Sounds/mining_loop");
            audio.clip = miningSnd;
            audio.Play();
        } else {
            removeSight();
        }
        player = play;
        changeSight(sight, true);
        transform.FindChild("Spotlight").light.color = GameProperties.mineColors[player];
    }

    protected override void Update() {
        base.Update();        
        audio.volume = GameProperties.effectVolume;
    }

    public override void Die() { } //always remains

    public override void load(BinaryReader br) { //requires player to be -1 to avoid removal problems
        base.load(br);
        // Resetting player first makes capture take the unowned path, which restores the animation
        // and sound without removing sight that was never granted.
        int p = player;
        if(p != -1) {
            player = -1;
            capture(p);
        }
    }
}
