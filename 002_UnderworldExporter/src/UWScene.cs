using UnityEngine;
using UWDataImport.UWData;

/// <summary>
/// Where every script finds the scene's parts: the level loader and its object, the player and
/// the camera's components, the main menu. Each is looked up in the scene the first time it is
/// asked for and kept until it is destroyed (a scene reload ends them all); a part the scene does
/// not hold is looked for again at most once a frame.
/// </summary>
public static class UWScene
{
    private static UWLevelLoader msOLoader;
    private static UWIntroPlayer msOIntro;
    private static UWGameUI msOGameUi;
    private static UWCharacter msOCharacter;
    private static Interaction msOInteraction;
    private static UWItemDrag msOItemDrag;
    private static UWConversationController msOConversation;
    private static UWControlScheme msOScheme;
    private static UWPlayerMovement msOMovement;
    private static UWInventory msOInventory;
    private static UWPlayerTerrain msOTerrain;
    private static UWLighting msOLighting;
    private static UWMainMenu msOMenu;

    public static UWLevelLoader LevelLoader => fFind(ref msOLoader, 0);
    public static UWIntroPlayer IntroPlayer => fFind(ref msOIntro, 1);
    public static UWGameUI GameUi => fFind(ref msOGameUi, 2);
    public static UWCharacter Character => fFind(ref msOCharacter, 3);
    public static Interaction Interaction => fFind(ref msOInteraction, 4);
    public static UWItemDrag ItemDrag => fFind(ref msOItemDrag, 5);
    public static UWConversationController ConversationController => fFind(ref msOConversation, 6);
    public static UWControlScheme ControlScheme => fFind(ref msOScheme, 7);
    public static UWPlayerMovement PlayerMovement => fFind(ref msOMovement, 8);
    public static UWInventory Inventory => fFind(ref msOInventory, 9);
    public static UWPlayerTerrain PlayerTerrain => fFind(ref msOTerrain, 10);
    public static UWLighting Lighting => fFind(ref msOLighting, 11);
    public static UWMainMenu MainMenu => fFind(ref msOMenu, 12);

    /// <summary>The player's object: the one that moves (UWPlayerMovement), the camera under it.</summary>
    public static GameObject Player
    {
        get
        {
            UWPlayerMovement lOMovement = PlayerMovement;
            return lOMovement != null ? lOMovement.gameObject : null;
        }
    }

    /// <summary>The level loader's object, which carries the world and the renderer.</summary>
    public static GameObject LevelObject
    {
        get
        {
            UWLevelLoader lOLoader = LevelLoader;
            return lOLoader != null ? lOLoader.gameObject : null;
        }
    }

    /// <summary>The world of the scene's level loader; null without one.</summary>
    public static UWWorld World => UWWorld.Of(LevelLoader);

    /// <summary>The critters' clock of the game played.</summary>
    public static UWCritterClock CritterClock => UWGameSession.Current.CritterClock;

    /// <summary>The critters' alarm of the game played.</summary>
    public static UWCritterAlarm CritterAlarm => UWGameSession.Current.CritterAlarm;

    /// <summary>Starts the critters' clock, alarm and paths anew.</summary>
    public static void ResetCritterServices()
    {
        UWGameSession.Current.ResetCritterServices();
    }

    // The frame each part was last looked for in vain, so a missing part costs one search a frame.
    private static readonly int[] msaMissedFrame = { -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 };

    private static T fFind<T>(ref T pOCached, int piSlot) where T : Object
    {
        // A destroyed part compares equal to null and is looked for again.
        if (pOCached != null)
        {
            return pOCached;
        }
        if (msaMissedFrame[piSlot] == Time.frameCount)
        {
            return null;
        }
        pOCached = Object.FindFirstObjectByType<T>();
        if (pOCached == null)
        {
            msaMissedFrame[piSlot] = Time.frameCount;
        }
        return pOCached;
    }
}
