using UnityEngine;
using UWDataImport.UWData;

/// <summary>
/// How bright the world is for the player: the brightest of the carried light, the light of
/// spells and enchantments, the level's (or tile's) minimum and the roaming sight. The level is a
/// row of SHADES.DAT; 5 is the night vision's, which the renderer shows in monochrome. Sits on the
/// level loader's object.
/// </summary>
public sealed class UWLighting : MonoBehaviour
{
    /// <summary>The light the roaming sight sees the level in.</summary>
    public const int RoamingSightLevel = 4;

    private int miCarried;

    /// <summary>The brightest carried light by its unlit id; -1 for none (what the remastered look lights the player with).</summary>
    public int CarriedLightId { get; private set; } = -1;

    /// <summary>The light the spells and worn things give (UWArmourProtection's brightness).</summary>
    public int MagicBrightness { get; set; }

    /// <summary>The least light the level or the tile stood on has (UW2's DL.DAT).</summary>
    public int LevelMinimum { get; set; }

    /// <summary>Set while the roaming sight flies.</summary>
    public bool RoamingSightLight { get; set; }

    /// <summary>Everything drawn at full brightness, whatever the light (the debug keys' full bright).</summary>
    public bool IsBright { get; set; }

    /// <summary>The light level the game's rules see: what decides the shades and how far the player sees.</summary>
    public int GameLightLevel
    {
        get
        {
            int liLevel = Mathf.Max(miCarried, Mathf.Max(MagicBrightness, LevelMinimum));
            return RoamingSightLight ? Mathf.Max(liLevel, RoamingSightLevel) : liLevel;
        }
    }

    /// <summary>The light level the world is drawn in.</summary>
    public int LightLevel
    {
        get { return GameLightLevel; }
    }

    /// <summary>Takes the brightest carried light, by its unlit id; -1 for none.</summary>
    public void SetCarriedLight(int piObjectId)
    {
        miCarried = fLevelOf(piObjectId);
        CarriedLightId = piObjectId;
    }

    /// <summary>The palette light level a light source shines with, as the rules list it; 0 for none.</summary>
    private static int fLevelOf(int piObjectId)
    {
        UWRulesLights.SourceRules lOSources = UWRules.Current.Lights.Sources;
        for (int liAt = 0; liAt < lOSources.Ids.Length && liAt < lOSources.PaletteLightLevel.Length; liAt++)
        {
            if (lOSources.Ids[liAt] == piObjectId)
            {
                return lOSources.PaletteLightLevel[liAt];
            }
        }
        return 0;
    }
}
