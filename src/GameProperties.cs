/*
 * Holds the game's global settings as static fields and properties. The settings that should
 * outlast a session are backed by PPLink wrappers over Unity PlayerPrefs. A PPLink reads its key
 * on first access and caches it, writes back only when the value changes, and deletes the key when
 * the default is set. The rest is static tables (terrain texture names indexed by terrain type,
 * per-player colors, terrain mix presets) plus helpers that classify a terrain index and give its
 * movement cost.
 */
using UnityEngine;
using System;

/// <summary>
/// Only int, float and string are read from or written to PlayerPrefs; any other T keeps its value
/// in the cached field for the session and reads back as the default on the next run.
/// </summary>
class PPLink<T> {
  private T defVal, _val;
  private bool isSet;
  private string name;

  public PPLink(string _name, T _defVal) {
    name = _name;
    defVal = _defVal;
    isSet = false;
  }

  public T val {
    get {
      // The first read loads the stored value, or the default when no key exists; afterwards isSet
      // makes every read return the cache without touching PlayerPrefs.
      if (!isSet) {
        if (!PlayerPrefs.HasKey(name))
          _val = defVal;
        else if (typeof(T) == typeof(int))
          _val = (T)(object)PlayerPrefs.GetInt(name);
        else if (typeof(T) == typeof(float))
          _val = (T)(object)PlayerPrefs.GetFloat(name);
        else if (typeof(T) == typeof(string))
          _val = (T)(object)PlayerPrefs.GetString(name);
        else
          _val = defVal;  //default (unsaved) behavior
      }
      isSet = true;
      return _val;
    }

    set {
      // Reading val here forces the lazy load first, so the comparison is against the stored value
      // and an unchanged write does no PlayerPrefs work.
      if (val.Equals(value))
        return;
      _val = value;
      // Deleting the key instead of saving the default means a later read finds no key and falls
      // back to defVal.
      if (_val.Equals(defVal))
        PlayerPrefs.DeleteKey(name);  //value being set is the default
      else if (typeof(T) == typeof(int))
        PlayerPrefs.SetInt(name, (int)(object)_val);
      else if (typeof(T) == typeof(float))
        PlayerPrefs.SetFloat(name, (float)(object)_val);
      else if (typeof(T) == typeof(string))
        PlayerPrefs.SetString(name, _val.ToString());
    }
  }
}

public static  class GameProperties {
  //properties
  static PPLink<int> _mapsize = new PPLink<int>("mapsize", 15),
  _fog = new PPLink<int>("fog", 1);

  static PPLink<float> _terrainFactor = new PPLink<float>("terrainFactor", 4);
  public static int camSense = 1;
  public static bool messages = true;
  public static int seed = 42;
  public static float tilesize = 2;
  public static string[] textures = {
    "mountain", "rockyground", "dirt", "scrubland", "grassfield", 
    "treeline", "forest", "swamp", "water"
  };

  public static int[] numPerTexture = {1, 2, 3, 6, 6, 6, 6, 4, 1};
  static PPLink<int> _distributionType = new PPLink<int>("distributionType", 0);
  public static string[] colorNames = {"Blue", "Red"};

  public static Color[] uiColors = {
    new Color(0.1f, 0.49f, 1), new Color(1, 0.27f, 0.13f)
  };
  
  public static Color uiNull = new Color(0.8f, 0.8f, 0.8f);
  
  public static Color[] selColors = {
    new Color(0, 0.8f, 1), new Color(1, 0, 0.3f)
  };

  public static Color[] mineColors = {
    new Color(0, 0.1f, 1), new Color(0.8f, 0, 0.2f)
  };
  
  public static Color selNull = new Color(0.8f, 0.8f, 0.8f);

  //player properties 
  public static string[] playernames = {string.Empty, string.Empty};
  public static bool loadGame = false;
  public static string loadFile = string.Empty;
  public static bool[] isAi = new bool[2];
  public static bool networked = false;

  /// <summary>
  /// The default is the operating system account name, read when the class is first initialised.
  /// </summary>
  static PPLink<string> _username = new PPLink<string>("username", Environment.UserName);
  public static int nPlayers = 2;

  static PPLink<float> _musicVolume = new PPLink<float>("musicVolume", 0.4f),
  _effectVolume = new PPLink<float>("effectVolume", 1.0f),
  _voiceVolume = new PPLink<float>("voiceVolume", 0.6f);

  public static bool showHealthBars = true;

  static PPLink<int> _dayNight = new PPLink<int>("dayNight", 0);

  //self explanatory functions for readable code
  //check for if index corresponds to specific terrain types
  public static bool isWater(int index) {
    // Water is the last entry, index 8 with the nine names listed, so adding a type after it would
    // move this check.
    return index == textures.Length - 1;
  }
  
  public static bool isMountain(int index) {
    return index == 0;
  }
  
  public static bool isForest(int index) {
    return index == 6;
  }

  public static bool isShrubland(int index) {
    return index == 3 || index == 4;
  }

  //returns number of action points needed to move across a specific index terrain
  public static int tileCost(int index) {
    // Water costs 0, the second-to-last entry (index 7) costs 2, and every other index costs 1;
    // for example index 6 gives 1.
    if (isWater(index)) return 0;
    return index == textures.Length - 2  //swamp
                   ? 2 : 1;
  }

  //returns true when render textures can be created (Unity Pro)
  public static bool IsPro() {
    var tmp = new RenderTexture(1, 1, 1);
    return tmp.Create();
  }

  //terrain type distributions
  public static float[] distribution() {
    return distribution(distributionType);
  }

  /// <summary>
  /// Each preset has nine weights, one per textures entry in the same order, and each set sums to
  /// 1.0; any type outside 0 to 7 returns null.
  /// </summary>
  public static float[] distribution(int type) {
    switch(type) {
      case 0: return new float[]
      {0.06f, 0.05f, 0.15f, 0.09f, 0.3f, 0.06f, 0.1f, 0.07f, 0.12f};
      case 1: return new float[]
      {0, 0, 0.1f, 0.2f, 0.5f, 0.15f, 0.05f, 0, 0};
      case 2: return new float[]
      {0.18f, 0.25f, 0.2f, 0.07f, 0.1f, 0.05f, 0.1f, 0, 0.05f};
      case 3: return new float[]
      {0.03f, 0.05f, 0.04f, 0.05f, 0.1f, 0.2f, 0.4f, 0.05f, 0.08f};
      case 4: return new float[]
      {0, 0, 0, 0.05f, 0.1f, 0.1f, 0.1f, 0.4f, 0.25f};
      case 5: return new float[]
      {0, 0, 0, 0, 0.3f, 0.05f, 0.1f, 0.05f, 0.5f};
      case 6: return new float[]
      {0.03f, 0.05f, 0.6f, 0.27f, 0, 0, 0, 0, 0.05f};
      case 7: return new float[]
      {0.18f, 0.05f, 0.02f, 0.02f, 0.03f, 0.05f, 0.1f, 0.3f, 0.25f};
    }
    return null;
  }

  public static int distributionType {
    get { return _distributionType.val; }
    set { _distributionType.val = value; }
  }

  public static int mapsize {
    get { return _mapsize.val; }
    set { _mapsize.val = value; }
  }

  public static float terrainFactor {
    get { return _terrainFactor.val; }
    set { _terrainFactor.val = value; }
  }

  public static string username {
    get { return _username.val; }
    set { _username.val = value; }
  }

  //Various adjustable sound properties set within the options menu screen
  public static float musicVolume {
    get { return _musicVolume.val; }
    set {
      _musicVolume.val = value;
      // The music source plays at 0.4 of the stored setting, so the default 0.4 gives 0.16; the
      // null checks let the value be set before a GameCtrl or its audio exists.
      if (GameCtrl.me != null && GameCtrl.me.aud != null)
        GameCtrl.me.aud.music.volume = .4f * musicVolume;
    }
  }

  public static float effectVolume {
    get { return _effectVolume.val; }
    set {
      _effectVolume.val = value;
      if (GameCtrl.me != null && GameCtrl.me.aud != null)
        GameCtrl.me.aud.effects.volume = effectVolume;
    }
  }

  public static float voiceVolume {
    get { return _voiceVolume.val; }
    set { _voiceVolume.val = value; }
  }

  public static bool fog {
    // Stored as the int 1 or 0 because PPLink only persists int, float and string; any nonzero
    // stored value reads as true.
    get { return _fog.val != 0; }
    set { _fog.val = value ? 1 : 0; }
  }

  public static DayNight dayNight {
    // The enum is stored as its int value, so reordering DayNight members would change what saved
    // settings mean.
    get { return (DayNight)_dayNight.val; }
    set { _dayNight.val = (int)value; }
  }
}
