using UnityEngine;
using UWDataImport;
using UWDataImport.UWData;

/// <summary>
/// Moves the player: the input of the frame becomes a motion command, the motion runs on the
/// game's clock (UWMotionStepper), and the player's object follows the motion's place - x and y
/// in 256ths of a tile, z in eighths of a height step, the heading a 16-bit angle. Easy movement's
/// whole steps and turns go straight onto the place. Sits on the player, the camera under it at
/// eye height.
/// </summary>
[RequireComponent(typeof(CharacterController))]
public class UWPlayerMovement : MonoBehaviour
{
    /// <summary>World units per 256th of a tile.</summary>
    public const float WorldPerUnit = UWUnits.TileWorldSize / 256f;

    /// <summary>The body's height when the common properties give none (height steps).</summary>
    public const int DefaultBodyHeight = 24;

    /// <summary>How quickly the measured speed follows the real one, per second.</summary>
    private const float SpeedSmoothing = 8f;

    private UWMotionStepper mOStepper;
    private UWControlScheme mOScheme;
    private Camera mOCamera;
    private int miAbilities;
    private Vector3 mOLastPosition;
    private int miBodyHeight = DefaultBodyHeight;
    private float mfBobPhase;
    private float mfSwimRollTimer;
    private UWSwimViewRules.Offsets mOSwimView;

    /// <summary>The player's motion; null until the level loader has placed the player.</summary>
    public UWPlayerMotion Motion { get; private set; }

    /// <summary>The keys, pad and pointer read into motion commands.</summary>
    public UWPlayerInput Input { get; private set; }

    public bool UsesMotionCore => Motion != null;

    /// <summary>Levitate, fly, water walk and the rest, from what is worn and cast (UWPlayerMotion's bits).</summary>
    public int MagicalMotionAbilities
    {
        get { return miAbilities; }
        set
        {
            miAbilities = value;
            if (Motion != null) Motion.Abilities = value;
        }
    }

    public bool IsWalkingOnGround => Motion != null && Motion.IsGrounded && Motion.CurrentState == UWPlayerMotion.State.Normal;
    public bool IsHovering => Motion != null && (Motion.CurrentState == UWPlayerMotion.State.Levitating || Motion.CurrentState == UWPlayerMotion.State.Flying);
    public bool IsInWater => Motion != null && Motion.CurrentState == UWPlayerMotion.State.Swimming;
    public bool IsOnLava => Motion != null && Motion.CurrentState == UWPlayerMotion.State.Lava;

    /// <summary>The height of the feet (ZPos).</summary>
    public int FeetZPos => Motion != null ? Motion.Params.Z >> 3 : 0;

    public bool IsMoving => Motion != null && Motion.Params.Speed != 0;

    /// <summary>The share of the full walking speed being made, 0 to 1.</summary>
    public float MomentumFraction => Motion != null ? Mathf.Clamp01(Mathf.Abs(Motion.Params.Speed) / (float)UWPlayerMotion.BaseForwardSpeed) : 0f;

    /// <summary>Full walking speed in world units a second.</summary>
    public float NormalForwardSpeed
    {
        get { return (float)(UWPlayerMotion.BaseForwardSpeed / UWPlayerMotion.SpeedUnit * UWMotionStepper.TicksPerSecond) * UWUnits.TileWorldSize; }
    }

    /// <summary>The speed over the ground in world units a second, smoothed over a few frames.</summary>
    public float SmoothedHorizontalSpeed { get; private set; }

    /// <summary>The swim view's bank in degrees; UWPlayerLook rolls the camera by it.</summary>
    public float ViewBank { get; private set; }

    /// <summary>The eye's height over the feet, in world units.</summary>
    public float EyeHeight => UWUnits.ZPosToWorld(miBodyHeight) * 0.9f;

    private void Awake()
    {
        mOScheme = GetComponent<UWControlScheme>();
        Input = new UWPlayerInput(this, mOScheme);
    }

    private void Start()
    {
        mOCamera = GetComponentInChildren<Camera>();
        UWGameUI lOUi = GetComponentInChildren<UWGameUI>();
        Input.Bind(lOUi, mOScheme != null && mOScheme.Controls != null ? mOScheme.Controls.Player : null);
    }

    /// <summary>Takes up the motion on a level's world: the body's size from the data, the place given.</summary>
    public void Begin(UWMotionHost pOWorld, DataImport pOData, int piX, int piY, int piZ, int piHeading)
    {
        UWCommonObjectProperties lOCommon = pOData != null ? pOData.CommonObjectProperties : null;
        UWCommonObjectProperties.Entry lOEntry;
        miBodyHeight = lOCommon != null && lOCommon.TryGet(UWPlayerMotion.PlayerItemId, out lOEntry) && lOEntry.Height > 0
            ? lOEntry.Height : DefaultBodyHeight;
        Motion = new UWPlayerMotion(pOWorld, lOCommon) { Abilities = miAbilities };
        mOStepper = new UWMotionStepper(Motion);
        CharacterController lOBody = GetComponent<CharacterController>();
        lOBody.height = UWUnits.ZPosToWorld(miBodyHeight);
        lOBody.radius = UWUnits.EighthWorldSize;
        lOBody.center = new Vector3(0f, lOBody.height * 0.5f, 0f);
        if (mOCamera == null) mOCamera = GetComponentInChildren<Camera>();
        if (mOCamera != null) mOCamera.transform.localPosition = new Vector3(0f, EyeHeight, 0f);
        Place(piX, piY, piZ, piHeading);
    }

    /// <summary>Puts the player at a place and heading (the motion's units) and the body there at once.</summary>
    public void Place(int piX, int piY, int piZ, int piHeading)
    {
        if (Motion == null)
        {
            return;
        }
        Motion.Place(piX, piY, piZ, piHeading);
        fFollowMotion();
        mOLastPosition = transform.position;
        SmoothedHorizontalSpeed = 0f;
    }

    private void Update()
    {
        if (Motion == null || UWGameClock.IsHeld)
        {
            return;
        }
        mOStepper.Mode = UWUserSettingsTable.MotionSmoothing.Read(UWUserSettings.Data);
        mOStepper.FrameTicks = UWUserSettingsTable.OriginalFrameTicks.Read(UWUserSettings.Data);
        mOStepper.RampSetting = mOStepper.Mode == UWUserSettingsTable.MotionModern
            ? UWUserSettingsTable.ModernRampTicks.Read(UWUserSettings.Data)
            : UWUserSettingsTable.SmoothRampTicks.Read(UWUserSettings.Data);
        bool lbBlocked = mOScheme != null && mOScheme.IsWorldInputBlocked;
        if (!lbBlocked && mOScheme != null && mOScheme.Controls != null)
        {
            bool lbEasy = Input.ReadEasyMovement();
            Input.BuildCommand(Motion, lbEasy, mOStepper);
        }
        mOStepper.Advance(Time.deltaTime);
        fFollowMotion();

        Vector3 lOMoved = transform.position - mOLastPosition;
        lOMoved.y = 0f;
        float lfSpeed = Time.deltaTime > 0f ? lOMoved.magnitude / Time.deltaTime : 0f;
        SmoothedHorizontalSpeed = Mathf.Lerp(SmoothedHorizontalSpeed, lfSpeed, Mathf.Clamp01(SpeedSmoothing * Time.deltaTime));
        mOLastPosition = transform.position;
        fFollowView();
    }

    /// <summary>
    /// The eye's head bob while walking and the swim view's height and bank while swimming, as the
    /// Motion options ask; their offsets are in eighths of a height step, like the motion's z.
    /// </summary>
    private void fFollowView()
    {
        // The rules take the speed as a share of full speed; below StandingFraction counts as standing.
        float lfShare = NormalForwardSpeed > 0f ? SmoothedHorizontalSpeed / NormalForwardSpeed : 0f;
        bool lbStanding = lfShare < UWHeadBobRules.StandingFraction;
        if (!lbStanding) mfBobPhase = UWHeadBobRules.AdvancePhase(mfBobPhase, Time.deltaTime);
        UWHeadBobRules.ModeEnum leBob = (UWHeadBobRules.ModeEnum)UWUserSettingsTable.HeadBobMode.Read(UWUserSettings.Data);
        UWHeadBobRules.ModeEnum leSwim = (UWHeadBobRules.ModeEnum)UWUserSettingsTable.SwimViewMode.Read(UWUserSettings.Data);
        float lfEighths = 0f;
        ViewBank = 0f;
        if (IsWalkingOnGround && leBob != UWHeadBobRules.ModeEnum.Off)
        {
            // The strength row belongs to Smooth (it shows only then), as for the weapon jitter.
            lfEighths = leBob == UWHeadBobRules.ModeEnum.Smooth
                ? UWHeadBobRules.GetSmoothOffset(mfBobPhase, lfShare, 1f) * UWUserSettingsTable.HeadBobStrength.Read(UWUserSettings.Data)
                : UWHeadBobRules.GetOffset(mfBobPhase, lfShare, 1f);
        }
        else if (IsInWater && leSwim != UWHeadBobRules.ModeEnum.Off && UWScene.PlayerTerrain != null)
        {
            // The sway is rolled on its own clock; the rules give only the original form, so Smooth rolls it too.
            mfSwimRollTimer -= Time.deltaTime;
            if (mfSwimRollTimer <= 0f)
            {
                mfSwimRollTimer = Mathf.Max(0f, mfSwimRollTimer + 1f / UWSwimViewRules.OriginalRollsPerSecond);
                mOSwimView = UWSwimViewRules.GetOriginal(UWScene.PlayerTerrain.SwimCounter, mfBobPhase, lfShare, 1f, lbStanding,
                    UWPresentationRandom.Next);
            }
            float lfStrength = leSwim == UWHeadBobRules.ModeEnum.Smooth ? UWUserSettingsTable.SwimViewStrength.Read(UWUserSettings.Data) : 1f;
            lfEighths = mOSwimView.HeightEighths * lfStrength;
            ViewBank = UWSwimViewRules.AngleToDegrees(mOSwimView.Bank) * lfStrength;
        }
        if (mOCamera != null) mOCamera.transform.localPosition = new Vector3(0f, EyeHeight + lfEighths * UWUnits.ZPosWorldSize / UWUnits.OriginalPerZPos, 0f);
    }

    /// <summary>The player's object where the motion stands, turned to its heading.</summary>
    private void fFollowMotion()
    {
        UWMotionParams lOPlace = Motion.Params;
        transform.position = new Vector3(lOPlace.X * WorldPerUnit, lOPlace.Z * UWUnits.ZPosWorldSize / UWUnits.OriginalPerZPos,
            lOPlace.Y * WorldPerUnit);
        transform.rotation = Quaternion.Euler(0f, lOPlace.Heading * 360f / UWEasyMovement.Circle, 0f);
    }

    /// <summary>
    /// One of easy movement's commands (UWEasyMovement): an eighth's turn, or a step forward or
    /// back when the place stepped to holds the player. False when nothing moved.
    /// </summary>
    public bool TryEasyMovement(int piCommand)
    {
        if (Motion == null || (mOScheme != null && mOScheme.IsWorldInputBlocked))
        {
            return false;
        }
        UWMotionParams lOPlace = Motion.Params;
        if (UWEasyMovement.IsTurn(piCommand))
        {
            Place(lOPlace.X, lOPlace.Y, lOPlace.Z, UWEasyMovement.Turn(lOPlace.Heading, piCommand));
            return true;
        }
        int liDistance = UWEasyMovement.GetStepDistance(piCommand);
        if (liDistance == 0)
        {
            return false;
        }
        float lfAngle = UWEasyMovement.GetStepYaw(lOPlace.Heading, piCommand) * Mathf.PI * 2f / UWEasyMovement.Circle;
        int liX = lOPlace.X + Mathf.RoundToInt(Mathf.Sin(lfAngle) * liDistance);
        int liY = lOPlace.Y + Mathf.RoundToInt(Mathf.Cos(lfAngle) * liDistance);
        if (!fHolds(liX, liY, lOPlace.Z >> 3, piCommand, out _))
        {
            return false;
        }
        // The feet go the step through the level, so what they come onto (stairs, a trap) is touched.
        Motion.Move(liX - lOPlace.X, liY - lOPlace.Y);
        Place(Motion.Params.X, Motion.Params.Y, Motion.Params.Z, Motion.Params.Heading);
        UWThingSpellWait.AddEasyStep();
        return true;
    }

    /// <summary>Whether the place (256ths) holds the player: an open part of a tile, its floor within a step up or the drop allowed.</summary>
    private bool fHolds(int piX, int piY, int piFeetZ, int piCommand, out int piFloor)
    {
        piFloor = piFeetZ;
        UWLevelLoader lOLoader = UWScene.LevelLoader;
        UWLevel lOLevel = lOLoader != null ? lOLoader.CurrentLevel : null;
        int liX8 = piX >> 5;
        int liY8 = piY >> 5;
        UWTile lOTile = lOLevel != null ? lOLevel.GetTile(liX8 >> 3, liY8 >> 3) : null;
        if (lOTile == null || !UWTileQueries.IsSubTileInOpenHalf(lOTile.TileType, liX8 & 7, liY8 & 7))
        {
            return false;
        }
        piFloor = UWUnits.WorldToZPos(UWTileQueries.FloorHeightAt(lOTile, UWUnits.EighthsToWorldAxis(liX8), UWUnits.EighthsToWorldAxis(liY8), liX8 >> 3, liY8 >> 3));
        int liRise = piFloor - piFeetZ;
        if (liRise > UWEasyMovement.DropAllowanceZPos)
        {
            return false;
        }
        return liRise >= -UWEasyMovement.DropAllowanceZPos || UWEasyMovement.AllowsDrop(piCommand);
    }

    /// <summary>A jump from a trap: the fall or run so far stops first when asked; false off the ground.</summary>
    public bool Jump(int piForce, bool pbStop, int piMinimum)
    {
        if (Motion == null)
        {
            return false;
        }
        if (pbStop)
        {
            Place(Motion.Params.X, Motion.Params.Y, Motion.Params.Z, Motion.Params.Heading);
        }
        return piForce >= piMinimum && Motion.Jump(UWPlayerMotion.Command.Jump);
    }

    /// <summary>The body thrown upwards off the floor.</summary>
    public void BounceUp(int piIntensity)
    {
        if (Motion != null && piIntensity > 0)
        {
            Motion.Jump(UWPlayerMotion.Command.Jump);
        }
    }

    /// <summary>The leap a spell gives.</summary>
    public void SpellHop()
    {
        if (Motion != null)
        {
            Motion.Jump(UWPlayerMotion.Command.JumpAcross);
        }
    }

    /// <summary>A floor that moved from piOldZ to piNewZ (the motion's z) takes the player standing on it along.</summary>
    public void FollowFloor(int piOldZ, int piNewZ, bool pbSetHeight)
    {
        if (Motion == null)
        {
            return;
        }
        UWMotionParams lOPlace = Motion.Params;
        if (pbSetHeight || lOPlace.Z == piOldZ)
        {
            Place(lOPlace.X, lOPlace.Y, piNewZ, lOPlace.Heading);
        }
    }
}
