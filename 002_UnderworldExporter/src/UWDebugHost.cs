/*
 * Each frame, Update runs the two debug hotkey sites through one nested Keys host, flies the
 * player while noclip is on, and polls the test marks; LateUpdate then draws the panel and the
 * marks. Three flags carry the state between the key handlers and drawing: mbShown for the
 * display, mbTools for its page, and mbNoclip for flight. A report is built only while the display
 * is up on its report page. It comes from a snapshot filled by fPlace, fPlayer, fLook and
 * fCreature from one crosshair measurement. Whichever page the panel's buttons pick is kept for
 * the next frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UWDataImport.UWData;

/// <summary>
/// The debug keys and what they show, beside the game's UI on the camera: routes the DebugKeys
/// and DebugOverlay rows of <see cref="UWHotkeys"/> (they pass only while "Debug keys on" is set),
/// draws the debug display with <see cref="UWDebugPanel"/> from a <see cref="UWDebugSnapshot"/> of
/// the scene, flies the player in noclip, and polls and draws the test marks of test-focus.json.
/// </summary>
public sealed class UWDebugHost : MonoBehaviour
{
    // Noclip flight in world units a second (a tile is 64), the sprint's factor, the turn in degrees a second.
    private const float NoclipSpeed = 4f * UWUnits.TileWorldSize;
    /// <summary>
    /// Sprint multiplies the flight speed: with a tile of 64, 4 × 64 = 256 units a second become
    /// 1024, about 17 units a frame at 60 frames a second.
    /// </summary>
    private const float NoclipSprint = 4f;
    private const float NoclipTurn = 90f;

    /// <summary>The panel of the host alive, for the pointer test.</summary>
    private static UWDebugPanel msOPanel;

    private UWDebugPanel mOPanel;
    private UWDebugTools mOTools;
    private UWTestMarkView mOMarks;
    private Keys mOKeys;
    private Camera mOCamera;
    /// <summary>
    /// Set by the ToggleOverlay key and cleared by Esc on the Tools page; IsShown also needs the
    /// Debug keys setting, so turning that off hides the display without clearing this flag.
    /// </summary>
    private bool mbShown;
    /// <summary>
    /// True for the Tools page, false for the report page; only the panel's ShowReport and
    /// ShowTools actions change it.
    /// </summary>
    private bool mbTools;
    /// <summary>
    /// While true, the player's walking component is disabled and fFly moves the body directly.
    /// </summary>
    private bool mbNoclip;

    /// <summary>The debug display is up.</summary>
    public bool IsShown => mbShown && UWUserSettings.DebugKeys;

    /// <summary>The display shows its Tools page, which Esc closes (UWBack ranks it).</summary>
    public static bool IsToolsShown { get; private set; }

    /// <summary>The pointer is over the debug panel, so the world leaves its clicks alone (UWMouseButtons).</summary>
    public static bool IsPointerOver => msOPanel != null && UWPointer.HasMouse && msOPanel.ScreenRect.Contains(UWPointer.Position);

    /// <summary>The report drawn in the last frame; null while the display or its report page is not shown.</summary>
    public UWDebugReport Report { get; private set; }

    private void Awake()
    {
        mOPanel = new UWDebugPanel(transform);
        // The latest host's panel is the one the static pointer test sees; OnDestroy clears it
        // only if it is still this host's panel.
        msOPanel = mOPanel;
        mOTools = new UWDebugTools();
        mOMarks = new UWTestMarkView(transform);
        mOKeys = new Keys(this);
        mOCamera = GetComponent<Camera>();
    }

    private void Update()
    {
        // IsToolsShown was set in the previous LateUpdate, so Esc here acts on the page that was
        // drawn last frame, and it hides the whole display.
        if (IsToolsShown && UWBack.Takes(UWBackOwner.DebugTools, UWBackKey.Escape))
        {
            mbShown = false;
        }
        // Without the player's controls there is no table to read; tried again next frame.
        if (UWControlScheme.SharedControls != null)
        {
            // The debug keys and the overlay keys go through the same Keys object, so their Gate
            // and Run answers share this host's flags.
            UWHotkeys.Route(UWHotkeySite.DebugKeys, mOKeys);
            UWHotkeys.Route(UWHotkeySite.DebugOverlay, mOKeys);
        }
        // Runs after routing, so a noclip toggled this frame starts flying on the same frame.
        if (mbNoclip)
        {
            fFly(UWControlScheme.SharedControls);
        }
        // The test marks are polled every frame, whether or not the display is up.
        mOMarks.Poll();
    }

    private void LateUpdate()
    {
        // Read once, so the page flag, the report and the draw all agree within this frame.
        bool lbShown = IsShown;
        IsToolsShown = lbShown && mbTools;
        // When the display is hidden or on the Tools page, no snapshot is taken and Report stays
        // null.
        Report = lbShown && !mbTools ? UWDebugReport.Build(fSnapshot()) : null;
        // The panel is drawn even while hidden, with lbShown false; tools are passed only on the
        // Tools page.
        UWDebugPanel.ActionEnum leAction = mOPanel.Draw(lbShown, Report, lbShown && mbTools ? mOTools : null);
        if (leAction == UWDebugPanel.ActionEnum.ShowReport) mbTools = false;
        else if (leAction == UWDebugPanel.ActionEnum.ShowTools) mbTools = true;
        // The marks are drawn whatever the display state, using this camera or else the main one.
        mOMarks.Draw(true, mOCamera != null ? mOCamera : Camera.main, UWScene.LevelLoader);
    }

    private void OnDestroy()
    {
        if (msOPanel == mOPanel)
        {
            // Clearing IsToolsShown with the panel keeps Esc from being ranked for a page no host
            // draws.
            msOPanel = null;
            IsToolsShown = false;
        }
        mOPanel.Dispose();
        mOMarks.Dispose();
    }

    // ---- the handlers

    private void fToggleNoclip()
    {
        mbNoclip = !mbNoclip;
        UWPlayerMovement lOMovement = UWScene.PlayerMovement;
        if (lOMovement != null)
        {
            // The motion stands still while the body flies, and takes up the place it was left at.
            lOMovement.enabled = !mbNoclip;
            if (!mbNoclip)
            {
                Transform lOBody = lOMovement.transform;
                // Converts the world pose back to the movement's units: world x and z become the
                // first two coordinates, world height becomes the third, and the yaw in degrees is
                // scaled to the movement's circle.
                lOMovement.Place(Mathf.RoundToInt(lOBody.position.x / UWPlayerMovement.WorldPerUnit),
                    Mathf.RoundToInt(lOBody.position.z / UWPlayerMovement.WorldPerUnit),
                    Mathf.RoundToInt(lOBody.position.y * UWUnits.OriginalPerZPos / UWUnits.ZPosWorldSize),
                    Mathf.RoundToInt(lOBody.eulerAngles.y * UWEasyMovement.Circle / 360f) & (UWEasyMovement.Circle - 1));
            }
        }
        Debug.Log("[Debug] Noclip " + (mbNoclip ? "on" : "off"));
    }

    /// <summary>The Noclip map's flight: along the view, up and down, faster with sprint; the player map's turn turns.</summary>
    private void fFly(UWControls pOControls)
    {
        GameObject lOPlayer = UWScene.Player;
        if (lOPlayer == null || pOControls == null)
        {
            return;
        }
        // Movement follows the camera's forward and right, so looking up while pushing forward
        // also climbs.
        Vector2 lOMove = UWInput.Action(pOControls, UWAct.NoclipMove).ReadValue<Vector2>();
        // Up and down give +1 or −1, and holding both cancels to 0.
        float lfRise = (UWInput.Action(pOControls, UWAct.NoclipUp).IsPressed() ? 1f : 0f)
            - (UWInput.Action(pOControls, UWAct.NoclipDown).IsPressed() ? 1f : 0f);
        // Multiplied by deltaTime, the speed is per second and does not depend on frame rate.
        float lfSpeed = NoclipSpeed * (UWInput.Action(pOControls, UWAct.NoclipSprint).IsPressed() ? NoclipSprint : 1f) * Time.deltaTime;
        Transform lOView = mOCamera != null ? mOCamera.transform : lOPlayer.transform;
        lOPlayer.transform.position += (lOView.forward * lOMove.y + lOView.right * lOMove.x + Vector3.up * lfRise) * lfSpeed;
        float lfTurn = pOControls.Player.Turn != null ? pOControls.Player.Turn.ReadValue<float>() : 0f;
        // The rotation is rebuilt from yaw alone, so any pitch or roll on the player's transform
        // is dropped.
        lOPlayer.transform.rotation = Quaternion.Euler(0f, lOPlayer.transform.eulerAngles.y + lfTurn * NoclipTurn * Time.deltaTime, 0f);
    }

    /// <summary>A level deeper or back up, on the tile the player is over.</summary>
    private static void fChangeLevel(int piBy)
    {
        UWLevelLoader lOLoader = UWScene.LevelLoader;
        GameObject lOPlayer = UWScene.Player;
        if (lOLoader == null || lOPlayer == null)
        {
            return;
        }
        // The player's world x and z give the tile, and the new level is entered on the same tile.
        UWTilePos lOTile = UWTileQueries.WorldToTile(lOPlayer.transform.position.x, lOPlayer.transform.position.z);
        lOLoader.TravelTo(lOLoader.CurrentLevelIndex + piBy, lOTile.X, lOTile.Y);
    }

    /// <summary>The nearest creature with a spell casts its first one now.</summary>
    private static void fForceCast()
    {
        UWCritter lOCaster = null;
        int liSpell = 0;
        float lfNearest = float.MaxValue;
        Vector3 lOFrom = UWScene.Player != null ? UWScene.Player.transform.position : Vector3.zero;
        foreach (UWCritter lOCritter in UWCritter.Active)
        {
            UWCreatureActor lOActor = lOCritter != null ? lOCritter.Actor : null;
            if (lOActor == null || lOCritter.IsDead || !lOActor.HasStats) continue;
            // Picks the first spell slot of 0, 1 and 2 that is above zero. With slots 0, 14 and 5
            // it gives 14. When all three are zero the result is 0 and the creature is skipped.
            int liFirst = lOActor.Stats.Spell(0) > 0 ? lOActor.Stats.Spell(0) : lOActor.Stats.Spell(1) > 0 ? lOActor.Stats.Spell(1) : lOActor.Stats.Spell(2);
            float lfDistance = Vector3.Distance(lOFrom, lOCritter.BodyPosition);
            if (liFirst > 0 && lfDistance < lfNearest)
            {
                lOCaster = lOCritter;
                liSpell = liFirst;
                lfNearest = lfDistance;
            }
        }
        if (lOCaster == null)
        {
            Debug.Log("[Debug] No creature here has a spell to cast.");
            return;
        }
        ((ICritterHost)lOCaster.Actor).OnSpellCast(liSpell, lOCaster.Actor.Record.Pitch);
    }

    // ---- the report's snapshot

    /// <summary>What the scene holds this frame, copied out for <see cref="UWDebugReport.Build"/>.</summary>
    private UWDebugSnapshot fSnapshot()
    {
        UWLevelLoader lOLoader = UWScene.LevelLoader;
        UWDebugSnapshot lOShot = new UWDebugSnapshot();
        lOShot.Now = Time.time;
        List<UWHotkeyRow> lOHide = UWHotkeys.RowsOf(UWHotkeySite.DebugOverlay);
        // The panel shows the first overlay row's keys as the way to hide it, or nothing when the
        // site has no rows.
        lOShot.HideKey = lOHide.Count > 0 ? lOHide[0].Keys : string.Empty;
        lOShot.CritterTrace = UnderworldRevisited.UWSettings.Instance != null && UnderworldRevisited.UWSettings.Instance.CritterTrace;
        // Levels are shown counted from 1; 0 means no loader.
        lOShot.Level = lOLoader != null ? lOLoader.CurrentLevelIndex + 1 : 0;
        fPlace(lOShot, lOLoader);
        fPlayer(lOShot, lOLoader);
        Camera lOCamera = mOCamera != null ? mOCamera : Camera.main;
        // A null measurement stands for no camera, which fLook reports as NoCamera.
        UWWorldPicker.Measurement lOLook = lOCamera != null ? UWWorldPicker.Measure(UWWorldPicker.CrosshairRay(lOCamera)) : null;
        // fLook and fCreature read the same measurement, so the object described and the creature
        // looked at come from one ray.
        fLook(lOShot.Look, lOLook, lOLoader);
        fCreature(lOShot, lOLook);
        if (lOLoader != null && lOLoader.HasWorld)
        {
            UWGameSession lOSession = UWGameSession.Current;
            foreach (KeyValuePair<int, int> lOPair in lOSession.Variables.All) lOShot.Variables.Add(lOPair);
            // Variables are sorted by key so their rows keep a stable order from frame to frame.
            lOShot.Variables.Sort((pOA, pOB) => pOA.Key.CompareTo(pOB.Key));
            lOShot.Traps.AddRange(lOSession.Diagnostics.TrapLog);
        }
        UWTestMarkView.Fill(lOShot, lOLoader);
        return lOShot;
    }

    private static void fPlace(UWDebugSnapshot pOShot, UWLevelLoader pOLoader)
    {
        GameObject lOPlayer = UWScene.Player;
        pOShot.HasPlace = lOPlayer != null;
        // Without a player, the rest of the position fields keep their defaults.
        if (!pOShot.HasPlace)
        {
            return;
        }
        Vector3 lOAt = lOPlayer.transform.position;
        pOShot.X = lOAt.x;
        pOShot.Y = lOAt.y;
        pOShot.Z = lOAt.z;
        UWTilePos lOTile = UWTileQueries.WorldToTile(lOAt.x, lOAt.z);
        pOShot.TileX = lOTile.X;
        // The tile's Y goes into TileZ, matching the world z it came from.
        pOShot.TileZ = lOTile.Y;
        pOShot.Yaw = lOPlayer.transform.eulerAngles.y;
        UWTile lOHere = pOLoader != null && pOLoader.CurrentLevel != null ? pOLoader.CurrentLevel.GetTile(lOTile.X, lOTile.Y) : null;
        pOShot.HasTile = lOHere != null;
        if (lOHere != null)
        {
            pOShot.TileType = lOHere.TileType.ToString();
            // The shift drops the low four bits, for example 0x50 becomes 5.
            pOShot.FloorHeight = lOHere.FloorHeight >> 4;
        }
        UWPlayerMotion lOMotion = UWScene.PlayerMovement != null ? UWScene.PlayerMovement.Motion : null;
        // The original-unit position and the motion readout are filled only when the player
        // movement has a motion.
        if (lOMotion != null)
        {
            pOShot.OriginalX = lOMotion.Params.X;
            pOShot.OriginalY = lOMotion.Params.Y;
            pOShot.OriginalZ = lOMotion.Params.Z;
            pOShot.OriginalHeading = lOMotion.Params.Heading;
            pOShot.Motion = UWDebugMotion.From(lOMotion);
        }
    }

    private static void fPlayer(UWDebugSnapshot pOShot, UWLevelLoader pOLoader)
    {
        UWPlayerVitals lOVitals = UWPlayerAvatar.CurrentVitals;
        // Without vitals or a loaded world, the snapshot's Player stays unset.
        if (lOVitals == null || pOLoader == null || !pOLoader.HasWorld)
        {
            return;
        }
        UWDebugPlayer lOPlayer = new UWDebugPlayer
        {
            HitPoints = lOVitals.CurrentHP, MaxHitPoints = lOVitals.MaxHP,
            Mana = lOVitals.CurrentMana, MaxMana = lOVitals.MaxMana, Poison = lOVitals.Poison
        };
        // What the worn things and the spells give, worked out as the character does.
        UWArmourProtection.Status lOStatus = new UWArmourProtection.Status();
        UWArmourProtection.Compute(UWScene.World.Avatar.Inventory, pOLoader.UWDataImporter, lOVitals.ActiveSpells, lOStatus);
        // The order body, hands, legs, head maps the status arrays, indexed by part constant, onto
        // slots 0 to 3 of the debug arrays.
        int[] laParts = { UWArmourProtection.BodyPart, UWArmourProtection.HandsPart, UWArmourProtection.LegsPart, UWArmourProtection.HeadPart };
        for (int i = 0; i < laParts.Length; i++)
        {
            lOPlayer.Armour[i] = lOStatus.Armour[laParts[i]];
            lOPlayer.Protection[i] = lOStatus.Protection[laParts[i]];
        }
        lOPlayer.Defence = lOVitals.Defence;
        lOPlayer.DefenceSkill = lOStatus.WeaponSkill.ToString();
        // The check combines the defence value with the player's level in the skill the status
        // reports.
        lOPlayer.DefenceCheck = UWPlayerCritterRow.GetDefence(lOVitals.Defence, lOVitals.GetSkill(lOStatus.WeaponSkill));
        lOPlayer.Resistance = lOStatus.DamageResistance;
        lOPlayer.Proof = lOStatus.DamageTypeProof;
        lOPlayer.Stealth = lOStatus.StealthBonus;
        lOPlayer.DragonSkinBoots = lOStatus.HasDragonSkinBoots;
        pOShot.Player = lOPlayer;
    }

    /// <summary>What the crosshair is on: an object, a tile's surface, or another collider.</summary>
    private static void fLook(UWDebugLook pOLook, UWWorldPicker.Measurement pOMeasure, UWLevelLoader pOLoader)
    {
        if (pOMeasure == null)
        {
            pOLook.Kind = UWDebugLookKind.NoCamera;
            return;
        }
        // A measurement with no frontmost hit means the ray met nothing, which is different from
        // having no camera.
        if (!pOMeasure.HasFrontmost)
        {
            pOLook.Kind = UWDebugLookKind.Nothing;
            return;
        }
        UWEntityInfo lOEntity = pOMeasure.Frontmost;
        RaycastHit lOHit = pOMeasure.FrontmostHit;
        // A hit on an object with data wins, and the tile tests below are skipped.
        if (lOEntity != null && lOEntity.ObjectData != null)
        {
            UWObject lOObject = lOEntity.ObjectData;
            pOLook.Kind = UWDebugLookKind.Object;
            pOLook.ObjectId = lOObject.ID;
            pOLook.Category = lOObject.GetCategory().ToString();
            pOLook.Texture = lOObject.Texture != null ? lOObject.Texture.TextureType + " " + lOObject.Texture.Index : "none";
            pOLook.TileX = lOObject.TileX;
            pOLook.TileY = lOObject.TileY;
            pOLook.Height = lOObject.ZPos;
            pOLook.Heading = lOObject.Heading;
            pOLook.Flags = lOObject.Flags;
            pOLook.Description = lOEntity.Description ?? string.Empty;
            return;
        }
        // A tile's surface: the point just behind the face hit names the tile.
        Vector3 lOInside = lOHit.point - lOHit.normal * 0.5f;
        UWTilePos lOTile = UWTileQueries.WorldToTile(lOInside.x, lOInside.z);
        // Only a hit with no entity at all counts as a surface; an entity without object data
        // falls through to the collider case.
        UWTile lOSurface = lOEntity == null && pOLoader != null && pOLoader.CurrentLevel != null ? pOLoader.CurrentLevel.GetTile(lOTile.X, lOTile.Y) : null;
        if (lOSurface != null)
        {
            // A normal within 60° of straight up counts as floor and one within 60° of straight
            // down as ceiling; anything between is wall. Ceilings show the wall texture index.
            bool lbFloor = lOHit.normal.y > 0.5f;
            pOLook.Kind = UWDebugLookKind.Surface;
            pOLook.Surface = lbFloor ? "floor" : lOHit.normal.y < -0.5f ? "ceiling" : "wall";
            pOLook.TileX = lOTile.X;
            pOLook.TileY = lOTile.Y;
            pOLook.TextureIndex = lbFloor ? lOSurface.TextureFloor : lOSurface.TextureWall;
            pOLook.TileType = lOSurface.TileType.ToString();
            return;
        }
        // Whatever is neither an object nor a tile is reported by its collider's name.
        pOLook.Kind = UWDebugLookKind.Collider;
        pOLook.ColliderName = lOHit.collider != null ? lOHit.collider.name : string.Empty;
        pOLook.HasEntity = lOEntity != null;
        pOLook.Description = lOEntity != null ? lOEntity.Description ?? string.Empty : string.Empty;
    }

    /// <summary>The creature looked at, else the nearest one, with its record and trace.</summary>
    private static void fCreature(UWDebugSnapshot pOShot, UWWorldPicker.Measurement pOMeasure)
    {
        Vector3 lOFrom = UWScene.Player != null ? UWScene.Player.transform.position : Vector3.zero;
        UWCritter lOLooked = pOMeasure != null && pOMeasure.HasFrontmost && pOMeasure.Frontmost != null
            ? pOMeasure.Frontmost.GetComponentInParent<UWCritter>() : null;
        UWCritter lOChosen = lOLooked;
        float lfNearest = float.MaxValue;
        // Every living creature is counted, but the nearest is chosen only when nothing is looked
        // at, so a looked-at creature is never replaced.
        foreach (UWCritter lOCritter in UWCritter.Active)
        {
            if (lOCritter == null || lOCritter.IsDead) continue;
            pOShot.CreatureCount++;
            float lfDistance = Vector3.Distance(lOFrom, lOCritter.BodyPosition);
            if (lOLooked == null && lfDistance < lfNearest)
            {
                lOChosen = lOCritter;
                lfNearest = lfDistance;
            }
        }
        if (lOChosen == null)
        {
            return;
        }
        UWDebugCreature lOView = new UWDebugCreature
        {
            Name = lOChosen.name,
            State = lOChosen.State.ToString(),
            LookedAt = lOChosen == lOLooked,
            Distance = Vector3.Distance(lOFrom, lOChosen.BodyPosition),
            AttackKind = lOChosen.AttackKind.ToString()
        };
        // The creature adds its own record and trace fields to the view.
        lOChosen.FillDebug(lOView);
        pOShot.Creature = lOView;
    }

    /// <summary>The debug rows' gates and handlers.</summary>
    private sealed class Keys : UWHotkeyHost
    {
        private readonly UWDebugHost mOHost;

        public Keys(UWDebugHost pOHost)
        {
            mOHost = pOHost;
        }

        protected override UWControls Controls => UWControlScheme.SharedControls;

        /// <summary>
        /// Gates not listed here answer false.
        /// </summary>
        public override bool Gate(UWHotkeyGate peGate, UWHotkeyRow pORow)
        {
            switch (peGate)
            {
                case UWHotkeyGate.Noclip: return mOHost.mbNoclip;
                case UWHotkeyGate.ScreenMenu: return UWScreenUi.IsScreenMenuOpen;
                case UWHotkeyGate.Lighting: return UWScene.Lighting != null;
                default: return false;
            }
        }

        /// <summary>
        /// True means the key was handled; handlers not listed here return false.
        /// </summary>
        public override bool Run(UWHotkeyHandler peHandler)
        {
            switch (peHandler)
            {
                // Flips only the flag, so the display still stays hidden while the Debug keys
                // setting is off.
                case UWHotkeyHandler.ToggleOverlay: mOHost.mbShown = !mOHost.mbShown; return true;
                case UWHotkeyHandler.ToggleNoclip: mOHost.fToggleNoclip(); return true;
                case UWHotkeyHandler.NextLevel: fChangeLevel(1); return true;
                case UWHotkeyHandler.PreviousLevel: fChangeLevel(-1); return true;
                // The Lighting gate above is the check for a lighting object.
                case UWHotkeyHandler.ToggleBrightness: UWScene.Lighting.IsBright = !UWScene.Lighting.IsBright; return true;
                case UWHotkeyHandler.DumpShaderGlobals: UWShaderGlobalsDump.Dump(); return true;
                case UWHotkeyHandler.ForceCast: fForceCast(); return true;
                default: return false;
            }
        }
    }
}
