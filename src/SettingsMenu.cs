/*
 * Each settings button carries a cmd. A click steps one GameProperties setting up or down within
 * the bounds of its table, and then updateDisplays writes the values back and refreshes every
 * label. The sibling labels are found by name under the parent. sizeIndex and tFactorIndex are
 * static, so all button instances share them. Each instance's Start re-derives them from
 * GameProperties. The volume settings step through PauseGUI.musicVolumes, using PauseGUI.index to
 * find the current position.
 */
using UnityEngine;
public class SettingsMenu : MonoBehaviour {
    public string cmd="mapsize_up";

    public static int sizeIndex=1;
    public static int tFactorIndex=1;
    public static int camSenseIndex=1;
    public static int MvolIndex=2;

    private TextMesh FoWToggle;
    private TextMesh mapsizeDisplay;
    private TextMesh heightDisplay;
    private TextMesh terrainDisplay;
    private TextMesh camSensitivityDisplay;
    private TextMesh musicVolumeDisplay;
    private TextMesh effectsVolumeDisplay;
    private TextMesh voiceVolumeDisplay;

    /// <summary>
    /// mapSizes and mapSizeV are parallel arrays, and so are terrainFactors and terrainFactorV. For
    /// example, index 1 shows "Medium" and sets mapsize 15.
    /// </summary>
    private string [] mapSizes=new string[]{"Small","Medium","Large","Huge","Collosal"};
    private int [] mapSizeV=new int[]{10,15,20,25,30};
    private string [] terrainFactors=new string[]{"Flat","Hilly","Rugged","Steep","Why??"};
    private float [] terrainFactorV=new float[]{0.1f,4.0f,8.0f,12.0f,16.0f};
    private string[] terrainTypes=new string[]{"Standard","Great Plains","Mountainous","Forested","Wetlands","High Seas","Great Desert","P.I.T.A."};

    private void Start()
    {
        FoWToggle=transform.parent.FindChild("FoWToggle").GetComponent<TextMesh>();
        mapsizeDisplay=transform.parent.FindChild("size").GetComponent<TextMesh>();
        heightDisplay=transform.parent.FindChild("height").GetComponent<TextMesh>();
        terrainDisplay=transform.parent.FindChild("terrain").GetComponent<TextMesh>();
        camSensitivityDisplay=transform.parent.FindChild("sensitivity").GetComponent<TextMesh>();
        musicVolumeDisplay=transform.parent.FindChild("musicVol").GetComponent<TextMesh>();
        effectsVolumeDisplay=transform.parent.FindChild("effectsVol").GetComponent<TextMesh>();
        voiceVolumeDisplay=transform.parent.FindChild("voiceVol").GetComponent<TextMesh>();

        FoWToggle.text=GameProperties.fog?"On":"Off";
        // If GameProperties.mapsize matches no entry, sizeIndex keeps its old value, 1 by default.
        // updateDisplays then overwrites mapsize from the table, so a mapsize of 12 becomes 15.
        for(int i=0;i<mapSizeV.Length;i++)
        {
            if(mapSizeV[i]==GameProperties.mapsize)
            {
                sizeIndex=i;break;
            }
        }
        for(int i=0;i<terrainFactorV.Length;i++)
        {
            // The float comparison is exact. It matches values that were stored from this same
            // table; any other value falls back as described above.
            if(terrainFactorV[i]==GameProperties.terrainFactor)
            {
                tFactorIndex=i;break;
            }
        }
        updateDisplays();
    }

    private void updateDisplays()
    {
        // The settings are written before the labels, so the labels show what is stored.
        GameProperties.mapsize=mapSizeV[sizeIndex];
        GameProperties.terrainFactor=terrainFactorV[tFactorIndex];

        mapsizeDisplay.text=mapSizes[sizeIndex];
        heightDisplay.text=terrainFactors[tFactorIndex];
        // distributionType and camSense are used directly as indices. Only the bounds checks in
        // OnMouseDown keep them in range.
        terrainDisplay.text=terrainTypes[GameProperties.distributionType];
        camSensitivityDisplay.text=PauseGUI.sensitivityLevels[GameProperties.camSense];
        musicVolumeDisplay.text=PauseGUI.musicVolumeLevels[PauseGUI.index(GameProperties.musicVolume)];
        effectsVolumeDisplay.text=PauseGUI.musicVolumeLevels[PauseGUI.index(GameProperties.effectVolume)];
        voiceVolumeDisplay.text=PauseGUI.musicVolumeLevels[PauseGUI.index(GameProperties.voiceVolume)];
        // Music volume is applied at once to the camera's AudioSource, scaled by 0.3: a
        // musicVolume of 1 gives 0.3.
        MainMenuScript.me.cam.GetComponent<AudioSource>().volume=0.3f*GameProperties.musicVolume;
    }

    private void OnMouseEnter()
    {
       transform.GetComponent<TextMesh>().fontSize+=3;   
    }
    private void OnMouseExit()
    {
        transform.GetComponent<TextMesh>().fontSize-=3;
    }
    private void OnMouseDown()
    {
        switch(cmd){
            case "mapsize_up":
                // Clicks past an end change nothing but still refresh the labels. For example, at
                // index 4 ("Collosal") mapsize_up leaves sizeIndex at 4.
                if(sizeIndex<mapSizeV.Length-1)sizeIndex++;
                updateDisplays();
                break;
            case "mapsize_down":
                if(sizeIndex>0)sizeIndex--;
                updateDisplays();
                break;
            case "FoW":
                GameProperties.fog=!GameProperties.fog;
                // FoW skips updateDisplays because only this label changes.
                FoWToggle.GetComponent<TextMesh>().text=GameProperties.fog?"On":"Off";
                break;
            case "height_up":
                if(tFactorIndex<terrainFactorV.Length-1)tFactorIndex++;
                updateDisplays();
                break;
            case "height_down":
                if(tFactorIndex>0)tFactorIndex--;
                updateDisplays();
                break;
            case "terrain_up":
                if(GameProperties.distributionType<terrainTypes.Length-1)GameProperties.distributionType++;
                updateDisplays();
                break;
            case "terrain_down":
                if(GameProperties.distributionType>0)GameProperties.distributionType--;
                updateDisplays();
                break;
            case "sense_down":
                if(GameProperties.camSense>0)GameProperties.camSense--;
                updateDisplays();
                break;
            case "sense_up":
                if(GameProperties.camSense<PauseGUI.sensitivityLevels.Length-1)GameProperties.camSense++;
                updateDisplays();
                break;
            case "mVol_down":
                // C# switch sections share one scope, so i, j and k are declared in the _down
                // cases and only assigned in the _up cases. Effects and voice use the same
                // musicVolumes table as music.
                int i=PauseGUI.index(GameProperties.musicVolume);
                if(i>0)GameProperties.musicVolume=PauseGUI.musicVolumes[i-1];
                updateDisplays();break;
            case "mVol_up":
                i=PauseGUI.index(GameProperties.musicVolume);
                if(i<PauseGUI.musicVolumes.Length-1)GameProperties.musicVolume=PauseGUI.musicVolumes[i+1];
                updateDisplays();break;
            case "effects_down":
                int j=PauseGUI.index(GameProperties.effectVolume);
                if(j>0)GameProperties.effectVolume=PauseGUI.musicVolumes[j-1];
                updateDisplays();break;
            case "effects_up":
                j=PauseGUI.index(GameProperties.effectVolume);
                if(j<PauseGUI.musicVolumes.Length-1)GameProperties.effectVolume=PauseGUI.musicVolumes[j+1];
                updateDisplays();break;
            case "voice_down":
                int k=PauseGUI.index(GameProperties.voiceVolume);
                if(k>0)GameProperties.voiceVolume=PauseGUI.musicVolumes[k-1];
                updateDisplays();break;
            case "voice_up":
                k=PauseGUI.index(GameProperties.voiceVolume);
                if(k<PauseGUI.musicVolumes.Length-1)GameProperties.voiceVolume=PauseGUI.musicVolumes[k+1];
                updateDisplays();break;
        }
        
    }
}
