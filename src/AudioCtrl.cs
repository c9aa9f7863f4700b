/*
 * Loads every .ogg file from a music folder, plays a random loaded song whenever the music source
 * falls silent, and sends effects and unit voice lines through their own sources. Init must run
 * before Update or any play call, since it builds the song list, starts the background loading and
 * creates the three sources. Voice lines are kept from overlapping through isVoicing, which stays
 * set for one clip's length. Rockslide loops are kept one per tile in a dictionary and fade out
 * through the Rockslide component before the object is destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Random = UnityEngine.Random;

public class AudioCtrl : MonoBehaviour {
    public AudioSource music, effects, voice;
    public AudioClip[] songs;
    public bool isVoicing;
    private static string songsPath = Application.dataPath + "/";
    private List<string> songNames;
    private Dictionary<Tile, Rockslide> rockslides;
    private AudioClip rockClip;

    /// <summary>
    /// On the OS X and Windows players the music folder sits one level above the data folder; on
    /// any other platform, the editor included, it sits inside the data folder.
    /// </summary>
    static AudioCtrl() {
        switch (Application.platform) {
            case RuntimePlatform.OSXPlayer:
            case RuntimePlatform.WindowsPlayer:
                songsPath += "../";
                break;
        }
        songsPath += "music/";
    }

    public void Init() {        
        DirectoryInfo songsDir = new DirectoryInfo(songsPath);
        songNames = new List<string>();
        foreach (FileInfo fi in songsDir.GetFiles()) {
            if (fi.Name.EndsWith(".ogg")) {
                 songNames.Add(fi.Name);
            }
        }

        // Each slot stays null until its clip loads, and Update skips null slots.
        songs = new AudioClip[songNames.Count];
        StartCoroutine(LoadClips());


        music = gameObject.AddComponent<AudioSource>();
        music.loop = false;
        music.volume = 0.4f * GameProperties.musicVolume;
        music.playOnAwake = false;
        music.panLevel = 0f;

        effects = gameObject.AddComponent<AudioSource>();
        effects.volume = GameProperties.effectVolume;
        effects.playOnAwake = false;
        effects.panLevel = 0f;

        voice = gameObject.AddComponent<AudioSource>();
        voice.volume = GameProperties.voiceVolume;
        voice.playOnAwake = false;
        voice.panLevel = 0f;

        rockslides = new Dictionary<Tile, Rockslide>();
    }
    
    private IEnumerator LoadClips() {
        if (songs.Length == 0) yield break;
        // A randomly chosen song loads first. The loop then visits every index, and LoadClip skips
        // any slot already filled, so no song is fetched twice.
        yield return StartCoroutine(LoadClip(Mathf.Abs(Random.seed) % songs.Length));
        for (int i = 0; i < songs.Length; i++) yield return StartCoroutine(LoadClip(i));
    }
    private IEnumerator LoadClip(int index) {
        if (songs[index] == null) {
            WWW www = new WWW("file://" + songsPath + songNames[index]);
            yield return www;
            // On an error the slot stays null, so that song is never chosen to play.
            if (www.error == null) {
                songs[index] = www.GetAudioClip(false, false, AudioType.OGGVORBIS);
            }
            www.Dispose();
        }
    }
    
    private void Update() {
        if (!GameCtrl.me.loading && GameCtrl.me.focused) {
            if (!music.isPlaying && songs.Length > 0) {
                // If the chosen slot is still null, nothing plays this frame and a new pick is
                // made on the next one.
                int i = Random.Range(0, songs.Length);
                if (songs[i] != null) {
                    music.clip = songs[i];
                    music.Play();
                }
            }
        }
    }
    
    public void startRockslide(Tile tile) {
        // A second start on the same tile is ignored, so each tile has at most one rockslide
        // sound.
        if (rockslides.ContainsKey(tile)) return;
        
        if (rockClip == null) rockClip = (AudioClip)Resources.Load("Sounds/rockslide");
        
        GameObject go = new GameObject("rockslide", new Type[]{typeof(AudioSource)});
        go.audio.clip = rockClip;
        go.audio.volume = GameProperties.effectVolume;
        go.audio.minDistance = 3f;
        go.audio.Play();
        go.transform.parent = tile.transform;
        go.transform.position = GameCtrl.me.map.HexPosition3D(tile.p);
        rockslides.Add(tile, go.AddComponent<Rockslide>());
    }
    
    public void stopRockslide(Tile tile) {
        if (!rockslides.ContainsKey(tile)) return;
        Rockslide r = rockslides[tile];
        // The entry leaves the dictionary at once, so a new start on this tile can create a fresh
        // sound while the old one is still fading.
        r.dying = true;
        rockslides.Remove(tile);
        GameObject.Destroy(r.gameObject, Rockslide.decay);
    }
    
    public void playEffect() {
        string[] names = new string[]{"levelup"};
        effects.clip = (AudioClip)Resources.Load("Sounds/"+names[Random.Range(0, names.Length)]);
        effects.Play();
    }
    
    public void playVoice() {
        UnitClass[] unitClasses = (UnitClass[])Enum.GetValues(typeof(UnitClass));
        playSound(unitClasses[Random.Range(0, unitClasses.Length)], null, VoiceType.Train, null, false);
    }
    
    public void playSound(Unit u, VoiceType t, bool atPoint = false) { playSound(u.classID, u.gameObject, t, null, atPoint); }
    public void playSound(Unit u, Spells sp, bool atPoint) { playSound(u.classID, u.gameObject, VoiceType.Spell, sp, atPoint); }
    private void playSound(UnitClass c, GameObject g, VoiceType t, Spells? sp, bool atPoint) {
        // A level-up plays the effect and then still goes on to try a voice line.
        if (t == VoiceType.LevelUp) {
            effects.clip = (AudioClip)Resources.Load("Sounds/levelup");
            effects.Play();
        }
        
        int[] indices = EntityStats.voice(c, t, sp);
        // While a voice line is playing, new ones are dropped rather than queued.
        if (indices.Length == 0 || isVoicing) return;
        int i = indices[Random.Range(0, indices.Length)];
        // The clip name is the unit's name followed by the chosen index: index 2 gives the name
        // plus "2".
        AudioClip clip = (AudioClip)Resources.Load("Sounds/voice/"+EntityStats.name(c)+i);
        if (clip == null) return;
        
        isVoicing = true;
        StartCoroutine(delayUnset(clip.length));

        AudioSource source = voice;
        // With atPoint, the sound plays from the unit's own object, so it fades with distance
        // between 3 and 40 units.
        if (atPoint) {
            source = g.GetComponent<AudioSource>() ?? g.AddComponent<AudioSource>();
            source.minDistance = 3f;
            source.maxDistance = 40f;
        }
        source.clip = clip;
        source.volume = GameProperties.voiceVolume;
        source.loop = false;
        source.Play();
    }
    private IEnumerator delayUnset(float t) { yield return new WaitForSeconds(t); isVoicing = false; }
}

class Rockslide : MonoBehaviour {
    public bool dying;
    public const float decay = 1f;
    void FixedUpdate() {
        // The volume falls by effectVolume/decay each second. With decay 1 and an effect volume of
        // 0.8, it drops 0.8 per second and reaches zero about when stopRockslide destroys the
        // object.
        if (dying) audio.volume -= GameProperties.effectVolume * Time.deltaTime / decay;
    }
}
