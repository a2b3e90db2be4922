using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UWDataImport;
using UWDataImport.Localization;
using UWDataImport.UWData;

/// <summary>
/// The scene's root: loads the game's data when the scene starts, and begins the world the start
/// asks for (UWGameStart): a save's, or a new character's at the game's start. It builds the
/// level played - its walls and floors, and through the world view the bodies of its objects -
/// places the player, and takes the player from level to level. Without a start to begin, the
/// data is there for the main menu and no world runs.
/// </summary>
public partial class UWLevelLoader : MonoBehaviour
{
    /// <summary>Sprites drawn smooth (1) or blocky (0), as the texture look asks.</summary>
    public static float SpriteFilter => UWUserSettings.TextureLook == UWTextureLookEnum.Smooth ? 1f : 0f;

    /// <summary>xBR passes a sprite is scaled up by, as the texture look asks; 0 for none.</summary>
    public static int SpriteScalePasses => UWUserSettings.TextureLook == UWTextureLookEnum.Xbr ? XbrPasses : 0;

    /// <summary>The passes the xBR look scales by.</summary>
    public const int XbrPasses = 2;

    /// <summary>How far the player sees to mark the automap, in tiles ahead.</summary>
    public const int SweepDepth = 8;

    private DataImport mOData;
    private UWTileQueries mOQueries;
    private UWWorldEdit mOEdit;
    private UWWorldView mOView;
    private UWObjectSpawner mOSpawner;
    private Transform mOObjectRoot;
    private Transform mOGeometryRoot;
    private Material mODungeon;
    private readonly List<string> mOPendingLines = new List<string>();
    private int miSweptTile = -1;
    private int miSweptQuadrant = -1;
    private UWGameUI mOUiToInit;
    // The clock pit: the frame's real time in the game's ticks, the world's schedule brought forward by them.
    private readonly UWTickClock mOPit = new UWTickClock(1f / UWMotionStepper.TicksPerSecond);

    /// <summary>The game's data and the session's levels; null before they are loaded (or without an installation).</summary>
    public DataImport UWDataImporter => mOData;

    /// <summary>Whether a world runs: a level built and the player in it.</summary>
    public bool HasWorld { get; private set; }

    /// <summary>The level played, counted from 0.</summary>
    public int CurrentLevelIndex { get; private set; }

    public UWLevel CurrentLevel
    {
        get
        {
            List<UWLevel> lOLevels = mOData != null && mOData.Session.World.Levels != null ? mOData.Levels : null;
            return HasWorld && lOLevels != null && CurrentLevelIndex >= 0 && CurrentLevelIndex < lOLevels.Count ? lOLevels[CurrentLevelIndex] : null;
        }
    }

    /// <summary>How many levels the session holds.</summary>
    public int LevelCount => mOData != null && mOData.Session.World.Levels != null ? mOData.Levels.Count : 0;

    /// <summary>The tile queries of the level played.</summary>
    public UWTileQueries TileQueries => mOQueries;

    /// <summary>The edits of the level played: every object put on, moved or taken off goes through it.</summary>
    public UWWorldEdit WorldEdit => mOEdit;

    /// <summary>The material the level's walls and floors are drawn with.</summary>
    public Material DungeonMaterial => mODungeon;

    private void Awake()
    {
        // A scene begins with no second game running; the start below may begin it.
        UWGameStartUw2.IsRunning = false;
        mOGeometryRoot = new GameObject("Level Geometry").transform;
        mOGeometryRoot.SetParent(transform, false);
        mOObjectRoot = new GameObject("Level Objects").transform;
        mOObjectRoot.SetParent(transform, false);
        mOQueries = new UWTileQueries(() => CurrentLevel, () => mOData);
        mOSpawner = new UWObjectSpawner(this);
        mOView = new UWWorldView(mOObjectRoot, () => mOSpawner, fApplyRenderMode);
        mODungeon = new Material(Shader.Find("UW/Dungeon")) { name = "UW Dungeon" };
    }

    private void Start()
    {
        string lsDataPath = UnderworldRevisited.UWSettings.Instance != null ? UnderworldRevisited.UWSettings.Instance.DataPath : null;
        if (lsDataPath == null)
        {
            // A first run: the setup menu asks for the installation and reloads the scene.
            return;
        }
        try
        {
            fLoadData(lsDataPath);
        }
        catch (Exception lOException) when (lOException is IOException || lOException is UnauthorizedAccessException || lOException is InvalidDataException)
        {
            Debug.LogError("[Session] The game's data in " + lsDataPath + " could not be read: " + lOException.Message);
            return;
        }
        if (UWGameStart.StartedFrom != UWGameStart.KindEnum.None)
        {
            fBeginWorld();
        }
    }

    private void OnDestroy()
    {
        mOView.Detach();
        if (HasWorld && UWGameRun.IsSecondGameWorld)
        {
            UWGameStartUw2.IsRunning = false;
        }
    }

    private void Update()
    {
        if (!HasWorld)
        {
            return;
        }
        // The interface's Start clears what its Init set, so it takes the data once every Start has run.
        if (mOUiToInit != null)
        {
            mOUiToInit.Init(mOData);
            mOUiToInit = null;
        }
        fSayPending();
        fSweep();
        UWGameSession.Current.Schedule.Advance(mOPit.Advance(Time.deltaTime), !UWGameClock.IsHeld);
    }

    // ---- the data and the session ----

    /// <summary>The game's data with the mods and the language in force, and a session on it with no world yet.</summary>
    private void fLoadData(string psDataPath)
    {
        IUWGameProfile lOGame = UnderworldRevisited.UWSettings.Game;
        UWMods.PinGameFiles(lOGame);
        // The packages name their files from the game's folder (DATA/..., SOUND/...), the DATA folder's parent.
        string lsData = psDataPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        string lsPath = Path.Combine(UWMods.BuildGameFiles(Path.GetDirectoryName(lsData), lOGame), Path.GetFileName(lsData));
        string lsPack = UWLanguageFiles.GameTextOf(Path.Combine(UWLanguage.GameFolder, UWLanguageFiles.FolderName), lOGame.Game, UWLanguage.Current);
        UWGameData lOData = new UWGameData(lsPath, lsPack, lOGame);
        UWMods.ApplyPictures(lOData.Textures);
        mOData = new DataImport(UWGameSession.Begin(lOData));
        Debug.Log("[Session] " + lOGame.Title + ": data read from " + lsPath + ".");
    }

    /// <summary>
    /// The world the start asked for: the session read from the save (or the game's own levels for
    /// a new character), the player's screens given the data, the level built and the player placed.
    /// </summary>
    private void fBeginWorld()
    {
        UWGameData lOGameData = mOData.GameData;
        bool lbSecond = lOGameData.Profile.Game == UWGame.Uw2;
        bool lbFromSave = UWGameStart.StartedFrom == UWGameStart.KindEnum.Save;
        string lsSave = lbFromSave ? UWGameStart.SavePath : null;
        UWGameSession lOSession = UWSaveCodec.Load(lOGameData, lsSave);
        UWGameSession.MakeCurrent(lOSession);
        if (UWGameStart.StartedFrom == UWGameStart.KindEnum.NewCharacter)
        {
            if (lbSecond)
            {
                UWSaveCodec.StartNewCharacterUw2(lOSession, UWGameStart.TakeNewCharacterUw2());
            }
            else
            {
                lOSession.ReplacePlayer(new UWPlayerData(UWGameStart.TakeNewCharacterUw1()));
            }
        }
        lOSession.SeedFrom(lbSecond ? (lOSession.PlayerFileUw2 != null ? UWPlayerData.FromSecondGame(lOSession.PlayerFileUw2) : null) : lOSession.Player);
        fApplyRules(lOSession);
        mOData = new DataImport(lOSession);
        if (lbFromSave)
        {
            fCompareMods(lsSave, lOGameData.Profile);
        }

        fWhereToBegin(lOSession, out int liLevel, out int liX, out int liY, out int liZ, out int liHeading);
        UWLevel lOLevel = liLevel >= 0 && liLevel < LevelCount ? mOData.Levels[liLevel] : null;
        if (lOLevel == null)
        {
            Debug.LogError("[Session] Level " + (liLevel + 1) + " is not in the levels read; no world begins.");
            return;
        }

        // The second game's screens come up through its world view; the first game's are on the camera.
        bool lbSecondWorld = UWGameStart.TakeSecondGameSession() && lbSecond;
        HasWorld = true;
        UWGameStartUw2.IsRunning = lbSecondWorld;
        if (!lbSecondWorld)
        {
            fInitFirstGame();
        }
        fBuildLevel(liLevel);
        fPlacePlayer(liX, liY, liZ, liHeading);
        if (lbSecondWorld && GetComponent<UWWorldViewUw2>() == null)
        {
            gameObject.AddComponent<UWWorldViewUw2>();
        }
        UWSetupMenu.EnsureInGame(mOData);
        UWScreenUi.HideLoadingCover();
        Debug.Log("[Session] The world begins on level " + (liLevel + 1) + ", tile " + (liX >> 8) + "/" + (liY >> 8) + (lbFromSave ? " (" + lsSave + ")." : "."));
    }

    /// <summary>The user's rules.json for this game, over the original's rules.</summary>
    private static void fApplyRules(UWGameSession pOSession)
    {
        string lsPath = UWGameFolder.AdoptLegacyFile(UWUserFolder.Path, pOSession.Game, UWRulesJson.FileName, psLine => Debug.Log("[Rules] " + psLine), psLine => Debug.LogWarning("[Rules] " + psLine));
        UWRulesReport lOReport = pOSession.ApplyRulesFile(lsPath,
            UWUserSettingsTable.FixOriginalBugs.Read(UWUserSettings.Data), UWUserSettingsTable.RemoveExploits.Read(UWUserSettings.Data));
        Debug.Log("[Rules] " + lOReport.Summary);
        foreach (string lsProblem in lOReport.Problems)
        {
            Debug.LogWarning("[Rules] " + lsProblem);
        }
    }

    /// <summary>A save made with other mods than those in force says so once the world runs.</summary>
    private void fCompareMods(string psSave, IUWGameProfile pOGame)
    {
        string lsRecord = Path.Combine(psSave, UWSavegameWriter.ModsFile);
        // A save without the record is an old one, made before mods were recorded: nothing to compare.
        string[] lsSaved = File.Exists(lsRecord) ? File.ReadAllLines(lsRecord) : null;
        List<string> lOLines = UWMods.SaveDifference(lsSaved, pOGame);
        if (lOLines != null)
        {
            mOPendingLines.AddRange(lOLines);
        }
    }

    /// <summary>Where the player stands at the start: the save's place, else the game's own start.</summary>
    private void fWhereToBegin(UWGameSession pOSession, out int piLevel, out int piX, out int piY, out int piZ, out int piHeading)
    {
        UWPlayerFile lOFile = pOSession.Game.Game == UWGame.Uw2 ? pOSession.PlayerFileUw2
            : (pOSession.Player != null ? pOSession.Player.PlayerFile : null);
        bool lbNew = UWGameStart.StartedFrom == UWGameStart.KindEnum.NewCharacter && pOSession.Game.Game == UWGame.Uw1;
        if (lOFile != null && !lbNew && UWPlayerRecordUw2.Level(lOFile) > 0)
        {
            piLevel = UWPlayerRecordUw2.Level(lOFile) - 1;
            piX = UWPlayerRecordUw2.PositionX(lOFile);
            piY = UWPlayerRecordUw2.PositionY(lOFile);
            piZ = UWPlayerRecordUw2.ZPosition(lOFile);
            piHeading = UWPlayerRecordUw2.Heading(lOFile);
            return;
        }
        int liTileX, liTileY;
        piHeading = 0;
        if (pOSession.Game.Game == UWGame.Uw2)
        {
            piLevel = UWGameProfileUw2.NewGameLevel - 1;
            liTileX = UWGameProfileUw2.NewGameTileX;
            liTileY = UWGameProfileUw2.NewGameTileY;
            piHeading = UWGameProfileUw2.NewGameHeading;
        }
        else
        {
            piLevel = 0;
            if (!mOData.GameData.TryGetStartSquare(out liTileX, out liTileY))
            {
                liTileX = UWQuestPlaces.StartTileX;
                liTileY = UWQuestPlaces.StartTileY;
            }
        }
        piX = (liTileX << 8) + 128;
        piY = (liTileY << 8) + 128;
        UWLevel lOLevel = piLevel < LevelCount ? mOData.Levels[piLevel] : null;
        UWTile lOTile = lOLevel != null ? lOLevel.GetTile(liTileX, liTileY) : null;
        int liZPos = lOTile != null ? lOTile.FloorHeight >> 1 : 0;
        if (pOSession.Game.Game == UWGame.Uw1 && mOData.GameData.TryGetStartHeight(liTileX, liTileY, out int liStart))
        {
            // The start height counts eight to a ZPos step already (64 a floor step).
            liZPos = liStart >> 3;
        }
        piZ = liZPos << 3;
    }

    /// <summary>The first game's screens on the camera take the data: the character, the pack, the sound; the interface on the first Update.</summary>
    private void fInitFirstGame()
    {
        UWAudioService.Init(mOData);
        UWInventory lOInventory = UWScene.Inventory;
        if (lOInventory != null)
        {
            lOInventory.Init(mOData);
        }
        UWCharacter lOCharacter = UWScene.Character;
        if (lOCharacter != null)
        {
            lOCharacter.Init(mOData);
        }
        mOUiToInit = UWScene.GameUi;
    }

    /// <summary>Lines owed to the player (a save's mods), said once the message scroll is there.</summary>
    private void fSayPending()
    {
        if (mOPendingLines.Count == 0)
        {
            return;
        }
        foreach (string lsLine in mOPendingLines)
        {
            if (UWGameRun.IsSecondGameWorld) UWGameScreenUw2.Say(lsLine);
            else if (UWScene.Interaction != null) UWScene.Interaction.AddMessage(lsLine);
        }
        mOPendingLines.Clear();
    }

    // ---- levels ----

    /// <summary>
    /// Builds a level: its edits, its walls and floors, the bodies of its objects. What stood of
    /// the level before goes.
    /// </summary>
    private void fBuildLevel(int piLevel)
    {
        mOView.Detach();
        // The old bodies leave the root at once, so the new level's registry never holds them.
        for (int liChild = mOObjectRoot.childCount - 1; liChild >= 0; liChild--)
        {
            Transform lOOld = mOObjectRoot.GetChild(liChild);
            lOOld.SetParent(null, false);
            Destroy(lOOld.gameObject);
        }
        CurrentLevelIndex = piLevel;
        UWLevel lOLevel = CurrentLevel;
        lOLevel.EnsureAutomap();
        mOEdit = new UWWorldEdit(mOQueries)
        {
            CarriedObjectCount = fCarriedCount,
            PlayerTile = () => WorldPositionToTile(UWPlayerThrow.GetFeet(fView())),
            Log = psLine => Debug.Log("[World] " + psLine),
        };
        mOView.Attach(mOEdit);
        UWScene.ResetCritterServices();
        fBuildGeometry();
        UWOwnTile.BeginGeneration();
        for (int liY = 0; liY < 64; liY++)
        {
            for (int liX = 0; liX < 64; liX++)
            {
                UWTile lOTile = lOLevel.GetTile(liX, liY);
                if (lOTile != null && lOTile.ObjectsInTile.Count > 0)
                {
                    mOView.SpawnTileObjects(liX, liY, lOTile);
                }
            }
        }
        UWRenderPathHost lOHost = GetComponent<UWRenderPathHost>();
        if (lOHost == null)
        {
            lOHost = gameObject.AddComponent<UWRenderPathHost>();
        }
        lOHost.OnLevelBuilt();
        miSweptTile = -1;
        UWAudioService.MusicUw1?.PickLevelTheme();
    }

    private void fApplyRenderMode(GameObject pOSpawned)
    {
        UWRenderPathHost lOHost = GetComponent<UWRenderPathHost>();
        if (lOHost != null)
        {
            lOHost.OnObjectSpawned(pOSpawned);
        }
    }

    /// <summary>How many things the player carries: they hold the level's static slots too.</summary>
    private int fCarriedCount()
    {
        int liCount = 0;
        foreach (UWObject lOItem in fCarried())
        {
            if (lOItem != null) liCount++;
        }
        return liCount;
    }

    private IList<UWObject> fCarried()
    {
        UWInventoryModel lOModel = UWGameRun.IsSecondGameWorld
            ? (UWGameScreenUw2.Current != null ? UWGameScreenUw2.Current.Inventory : null)
            : (UWScene.Inventory != null ? UWScene.Inventory.Model : null);
        return lOModel != null ? new List<UWObject>(lOModel.EnumerateAll()) : new List<UWObject>();
    }

    private static Transform fView()
    {
        return UWViewpoint.Current != null ? UWViewpoint.Current.transform : null;
    }

    /// <summary>The player at a place (256ths of a tile, z in eighths of a step) on the level built.</summary>
    private void fPlacePlayer(int piX, int piY, int piZ, int piHeading)
    {
        UWPlayerMovement lOMovement = UWScene.PlayerMovement;
        if (lOMovement == null)
        {
            return;
        }
        if (lOMovement.Motion == null)
        {
            lOMovement.Begin(UWMotionHost.Ensure(this), mOData, piX, piY, piZ, piHeading);
        }
        else
        {
            lOMovement.Place(piX, piY, piZ, piHeading);
        }
    }

    /// <summary>The player's motion place now, or the middle of tile 32/32.</summary>
    private void fPlayerPlace(out int piX, out int piY, out int piZ, out int piHeading)
    {
        UWPlayerMovement lOMovement = UWScene.PlayerMovement;
        UWMotionParams lOPlace = lOMovement != null && lOMovement.Motion != null ? lOMovement.Motion.Params : null;
        piX = lOPlace != null ? lOPlace.X : (32 << 8) + 128;
        piY = lOPlace != null ? lOPlace.Y : (32 << 8) + 128;
        piZ = lOPlace != null ? lOPlace.Z : 0;
        piHeading = lOPlace != null ? lOPlace.Heading : 0;
    }

    /// <summary>
    /// A change of level through the travel system: the level left keeps what the player did in
    /// it, the new one is built, and the player stands in the middle of the tile on its floor.
    /// </summary>
    public void TravelTo(int piLevelIndex, int piTileX, int piTileY)
    {
        if (!HasWorld || piLevelIndex < 0 || piLevelIndex >= LevelCount || mOData.Levels[piLevelIndex] == null)
        {
            return;
        }
        fPlayerPlace(out _, out _, out _, out int liHeading);
        IList<UWObject> lOCarried = fCarried();
        UWWorldSync.Capture(this);
        UWLevelChangeRules.Leave(mOEdit, lOCarried);
        if (piLevelIndex != CurrentLevelIndex)
        {
            fBuildLevel(piLevelIndex);
        }
        UWLevelChangeRules.Arrive(mOEdit, lOCarried, lOCarried.Count, piTileX, piTileY);
        fPlacePlayer((piTileX << 8) + 128, (piTileY << 8) + 128, fFloorZPos(piTileX, piTileY) << 3, liHeading);
        Debug.Log("[World] To level " + (piLevelIndex + 1) + ", tile " + piTileX + "/" + piTileY + ".");
    }

    /// <summary>An instant move: on this level only the player moves, to another the level changes.</summary>
    public void TeleportTo(int piLevelIndex, int piTileX, int piTileY)
    {
        if (piLevelIndex != CurrentLevelIndex)
        {
            TravelTo(piLevelIndex, piTileX, piTileY);
            return;
        }
        fPlayerPlace(out _, out _, out _, out int liHeading);
        fPlacePlayer((piTileX << 8) + 128, (piTileY << 8) + 128, fFloorZPos(piTileX, piTileY) << 3, liHeading);
    }

    /// <summary>
    /// The second game's teleport: its level counts from 1 (0 this one), it may set the heading.
    /// One made by magic (pbMagical) is seen as a flash of light at the arrival.
    /// </summary>
    public void Uw2Teleport(UWTeleportUw2.Target pOTarget, bool pbMagical = true)
    {
        int liLevel = UWTeleportUw2.LevelOf(pOTarget, CurrentLevelIndex + 1) - 1;
        TeleportTo(liLevel, pOTarget.TileX, pOTarget.TileY);
        if (pOTarget.HasHeading)
        {
            fPlayerPlace(out int liX, out int liY, out int liZ, out _);
            fPlacePlayer(liX, liY, liZ, pOTarget.Heading);
        }
        if (pbMagical)
        {
            UWWorld.Of(this).Presentation.FlashWindow(TeleportFlashColour, TeleportFlashSeconds);
        }
    }

    /// <summary>The palette colour and length of a magical arrival's flash.</summary>
    public const int TeleportFlashColour = 15;
    public const float TeleportFlashSeconds = 0.2f;

    /// <summary>Whether the adventurer fits on the target's tile, on whatever level it lies.</summary>
    public bool Uw2TeleportHasRoom(UWTeleportUw2.Target pOTarget)
    {
        int liLevel = UWTeleportUw2.LevelOf(pOTarget, CurrentLevelIndex + 1) - 1;
        if (liLevel == CurrentLevelIndex)
        {
            return AdventurerFitsAt(pOTarget.TileX, pOTarget.TileY);
        }
        UWLevel lOLevel = liLevel >= 0 && liLevel < LevelCount ? mOData.Levels[liLevel] : null;
        UWTile lOTile = lOLevel != null ? lOLevel.GetTile(pOTarget.TileX, pOTarget.TileY) : null;
        return lOTile != null && lOTile.TileType != UWTile.TileTypeEnum.solid;
    }

    /// <summary>Whether the adventurer's body fits on a tile of this level.</summary>
    public bool AdventurerFitsAt(int piTileX, int piTileY)
    {
        UWLevel lOLevel = CurrentLevel;
        UWTile lOTile = lOLevel != null ? lOLevel.GetTile(piTileX, piTileY) : null;
        UWMotionCore lOCore = new UWMotionCore(UWMotionHost.Ensure(this), mOData != null ? mOData.CommonObjectProperties : null);
        return UWArrivalRules.AdventurerFits(lOCore, lOTile, piTileX, piTileY);
    }

    /// <summary>The floor's height step (ZPos) in the middle of a tile of this level; 0 off the map.</summary>
    private int fFloorZPos(int piTileX, int piTileY)
    {
        UWTile lOTile = CurrentLevel != null ? CurrentLevel.GetTile(piTileX, piTileY) : null;
        return lOTile != null
            ? UWUnits.WorldToZPos(UWTileQueries.FloorHeightAt(lOTile, UWUnits.TileCentreToWorldAxis(piTileX), UWUnits.TileCentreToWorldAxis(piTileY), piTileX, piTileY))
            : 0;
    }

    /// <summary>The tile an object of that id lies on in a level; off the map (-1/-1) when none does.</summary>
    public UWTilePos FindObjectTile(int piLevelIndex, int piObjectId)
    {
        UWLevel lOLevel = mOData != null && piLevelIndex >= 0 && piLevelIndex < LevelCount ? mOData.Levels[piLevelIndex] : null;
        if (lOLevel != null && lOLevel.TileData != null)
        {
            foreach (UWTile lOTile in lOLevel.TileData)
            {
                if (lOTile != null && lOTile.ObjectsInTile.Exists(pO => pO != null && pO.ID == piObjectId))
                {
                    return new UWTilePos(lOTile.X, lOTile.Z);
                }
            }
        }
        return new UWTilePos(-1, -1);
    }

    // ---- the automap ----

    /// <summary>
    /// What the player sees marks the automap: the sweep of the view ahead, worked out again
    /// whenever the player enters another tile or turns to another quarter.
    /// </summary>
    private void fSweep()
    {
        Transform lOView = fView();
        UWLevel lOLevel = CurrentLevel;
        if (lOView == null || lOLevel == null)
        {
            return;
        }
        UWTilePos lOTile = WorldPositionToTile(lOView.position);
        int liQuadrant = Mathf.RoundToInt(Mathf.Repeat(lOView.eulerAngles.y, 360f) / 90f) & 3;
        if (!lOTile.IsOnMap || (lOTile.Index == miSweptTile && liQuadrant == miSweptQuadrant))
        {
            return;
        }
        miSweptTile = lOTile.Index;
        miSweptQuadrant = liQuadrant;
        int liLight = UWScene.Lighting != null ? UWScene.Lighting.GameLightLevel : 0;
        UWRenderSweep lOSweep = UWRenderSweep.Build(lOLevel, lOTile, liQuadrant, SweepDepth, mOData != null ? mOData.Shades : null, liLight);
        UWExplorationRules.EvaluateSweep(lOLevel, lOSweep, fDisplayType);
    }

    /// <summary>How the automap shows a tile: its floor's water or lava, a door, a bridge.</summary>
    private int fDisplayType(int piTileX, int piTileY)
    {
        UWTile lOTile = CurrentLevel != null ? CurrentLevel.GetTile(piTileX, piTileY) : null;
        if (lOTile == null)
        {
            return UWLevel.MapDisplayClear;
        }
        int liDisplay = UWLevel.MapDisplayClear;
        int liClass = UWReachMeasure.TerrainClassAt(mOData != null ? mOData.Terrain : null, lOTile);
        if (liClass == UWReachRules.WaterClass) liDisplay = UWLevel.MapDisplayWater;
        else if (liClass == UWReachRules.LavaClass) liDisplay = UWLevel.MapDisplayLava;
        foreach (UWObject lOObject in lOTile.ObjectsInTile)
        {
            if (lOObject == null) continue;
            if (lOObject.ID == UWObjectIds.Bridge) return UWLevel.MapDisplayBridge;
            if (UWObjectIds.IsDoor(lOObject.ID)) liDisplay |= UWLevel.MapDisplayDoor;
        }
        return liDisplay;
    }
}
