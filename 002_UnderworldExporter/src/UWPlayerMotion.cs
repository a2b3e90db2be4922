using System;
using UWDataImport.UWData;

/// <summary>
/// The player's movement in the original's units. The input sets a command each frame (walk,
/// slide, move free, fly) with the walk strength and the turn; UWMotionStepper then runs Step
/// in ticks of 256 a second. The feet are a UWCharacterMotor circle in the level; Original
/// rounds place and speed to whole units after every step, Smooth keeps the fractions, and
/// Modern also slides along walls and makes sideways and backwards nearly as fast as forwards.
/// Jumps, steps and ledges are the same in all three.
/// </summary>
public sealed class UWPlayerMotion
{
    // The original values of the motion rules (UWRules.Current.Motion).
    public const int TurnStep = 15;
    public const int FullMotionWeight = 96;
    public const int BaseForwardSpeed = 940;
    public const int BaseSlideSpeed = 235;
    public const int BaseBackSpeed = 188;
    public const int FlySpeed = 141;
    public const int JumpSpeed = 611;
    public const int JumpGravity = -4;
    public const int LeapGravity = -2;
    public const bool GroundedFlightBouncesOnIceApplied = true;

    /// <summary>Tenths of the speeds by State.</summary>
    public static readonly int[] SpeedRatio = { 10, 5, 6, 0, 8, 12, 6 };

    // The walk strength of a full run.
    public const int FullWalk = 112;

    // Modern's sideways and backwards speeds, in tenths of the forward one.
    public const int ModernSideTenths = 8;

    // Speeds are 65536ths of a tile per tick.
    public const double SpeedUnit = 65536.0;

    // The player's item and object index.
    public const int PlayerItemId = 127;
    public const int PlayerIndex = 1;

    // The share of speed the feet keep off a wall on ice, in fifteenths.
    public const int IceBounce = 10;

    // Worn and cast motion abilities (minor classes 1 to 5 as bits).
    public const int LeapBit = 0x01;
    public const int SlowFallBit = 0x02;
    public const int LevitateBit = 0x04;
    public const int WaterWalkBit = 0x08;
    public const int FlyBit = 0x10;

    // Contact bits of a step.
    public const int ContactWall = 1;
    public const int ContactLanded = 2;
    public const int ContactCeiling = 4;
    public const int ContactHeld = 8;

    // Terrain classes under the feet.
    private const int WaterTerrain = 1;
    private const int LavaTerrain = 2;
    private const int IceTerrain = 3;

    public enum Command
    {
        None,
        MoveForward,
        MoveBackward,
        SlideLeft,
        SlideRight,
        MoveFree,
        Jump,
        JumpAcross,
        FlyUp,
        FlyDown
    }

    /// <summary>The motion states in SpeedRatio's order.</summary>
    public enum State
    {
        Normal,
        Swimming,
        Lava,
        Unused,
        Levitating,
        Flying,
        SlowFalling
    }

    private readonly UWCharacterMotor mOMotor;
    private double mdHeading;
    private double mdSpeed;
    private double mdMoveHeading;

    public UWPlayerMotion(IUWMotionWorld pIWorld, UWCommonObjectProperties pOProperties)
    {
        mOMotor = new UWCharacterMotor(pIWorld, pOProperties) { SelfIndex = PlayerIndex };
        Core = new UWMotionCore(pIWorld, pOProperties);
        Core.Mover = new UWMotionBody { Index = PlayerIndex, ItemId = PlayerItemId, IsMobile = true, IsCreature = true };
    }

    public UWMotionParams Params { get; } = new UWMotionParams();

    // What stands around the feet after the last step.
    public UWMotionCore Core { get; }

    public State CurrentState { get; private set; }

    // Modern motion (UWUserSettingsTable.MotionModern).
    public bool Modern { get; set; }

    // Place and speed keep their fractions (Smooth and Modern).
    public bool Precise { get; set; }

    // Steps run by the frame's own ticks, fractions included, rather than in whole frames.
    public bool FineTicks { get; set; }

    // The ticks of one of the original's frames: the ramp and the turn are counted per frame.
    public int FrameTicks { get; set; } = 8;

    // Precise motion reaches full speed from rest in this many ticks; 0 at once.
    public int RampTicks { get; set; } = 80;

    // LeapBit ... FlyBit of what is worn and cast.
    public int Abilities { get; set; }

    // This frame's input; the stepper clears it once the frame is run.
    public Command MotionCommand { get; set; }
    public int Walk { get; set; }
    public int TurnInput { get; set; }
    // MoveFree's direction off the heading, a 16-bit angle.
    public int FreeOffset { get; set; }

    // The last walking command, which a pointer that has stopped steering keeps going.
    public Command PointerJumpCommand { get; private set; }

    public int CameraYaw => Params.Heading;

    public bool IsGrounded => mOMotor.Grounded;

    /// <summary>Puts the player at a place (256ths of a tile, Z in the save's units) facing a heading.</summary>
    public void Place(int piX, int piY, int piZ, int piHeading)
    {
        mOMotor.Place(piX / 256.0, piY / 256.0, piZ);
        mdHeading = piHeading & 0xFFFF;
        mdSpeed = 0;
        mdMoveHeading = mdHeading;
        fPublish(0);
    }

    /// <summary>Moves the feet at once by a step (256ths of a tile) through the level, touching what they come onto.</summary>
    public void Move(int piDx, int piDy)
    {
        mOMotor.Move(piDx / 256.0, piDy / 256.0);
        mdSpeed = 0;
        fPublish(0);
    }

    /// <summary>Starts a jump when the feet are on the ground (or the water); false otherwise.</summary>
    public bool Jump(Command peJump)
    {
        if (!mOMotor.Grounded || CurrentState == State.Flying || CurrentState == State.Levitating)
        {
            return false;
        }
        UWRulesMotion.JumpRules lORules = UWRules.Current.Motion.Jump;
        if (peJump == Command.JumpAcross)
        {
            // A running leap takes off at full forward speed.
            mdSpeed = fSpeedOf(Command.MoveForward, FullWalk);
            mdMoveHeading = mdHeading;
        }
        mOMotor.Jump(lORules.Speed, (Abilities & LeapBit) != 0 ? lORules.LeapGravity : lORules.Gravity);
        return true;
    }

    /// <summary>One step of this many ticks: turn, speed, the feet's move and what they meet.</summary>
    public void Step(double pdTicks)
    {
        if (pdTicks <= 0)
        {
            return;
        }
        UWRulesMotion lORules = UWRules.Current.Motion;
        CurrentState = fState();

        // The turn: (ticks * TurnStep) * (turn input / 4) / 4; Original keeps only whole units.
        double ldTurn = Precise
            ? pdTicks * lORules.TurnStep * (TurnInput / 4.0) / 4.0
            : (int)pdTicks * lORules.TurnStep * (TurnInput / 4) / 4;
        mdHeading = ((mdHeading + ldTurn) % 65536 + 65536) % 65536;

        if (MotionCommand >= Command.MoveForward && MotionCommand <= Command.SlideRight)
        {
            PointerJumpCommand = MotionCommand;
        }
        double ldTarget = fSpeedOf(MotionCommand, Walk);
        int liDirection = fDirectionOf(MotionCommand);
        // The ramp: Original moves by the motion weight per frame, the others by the ramp time.
        double ldMost = Precise
            ? (RampTicks <= 0 ? double.MaxValue : lORules.Speed.Forward * pdTicks / RampTicks)
            : lORules.MotionWeight * pdTicks / Math.Max(1, FrameTicks);
        if (mOMotor.Grounded || CurrentState == State.Flying || CurrentState == State.Levitating)
        {
            double ldTargetHeading = (mdHeading + liDirection) % 65536;
            int liGrip = UWGameSession.Current.Game.Motion.GripOn(mOMotor.Grounded ? mOMotor.GroundTerrain : 0);
            if (liGrip < UWMotionVariantUw1.FullGrip && mdSpeed > 0)
            {
                // On ice the body keeps sliding and the feet steer it only by their grip.
                int liHeading, liSpeed;
                UWIceGrip.Blend((int)mdMoveHeading, (int)mdSpeed, (int)ldTargetHeading, (int)ldTarget, liGrip,
                    out liHeading, out liSpeed);
                mdMoveHeading = liHeading;
                mdSpeed = liSpeed;
            }
            else
            {
                fRamp(ldTargetHeading, ldTarget, ldMost);
            }
        }
        if (!Precise)
        {
            mdSpeed = Math.Floor(mdSpeed);
        }

        fVertical(lORules);
        double ldAngle = mdMoveHeading * 2.0 * Math.PI / 65536.0;
        mOMotor.Vx = Math.Sin(ldAngle) * mdSpeed / SpeedUnit;
        mOMotor.Vy = Math.Cos(ldAngle) * mdSpeed / SpeedUnit;
        mOMotor.WallBounce = fWallBounce();
        bool lbTouched = mOMotor.Advance(pdTicks);
        // Original and Smooth stop at a wall; Modern has slid along it.
        if (lbTouched && !Modern && mOMotor.WallBounce < 0)
        {
            mdSpeed = 0;
        }
        if (!Precise)
        {
            mOMotor.X = Math.Floor(mOMotor.X * 256) / 256;
            mOMotor.Y = Math.Floor(mOMotor.Y * 256) / 256;
            mOMotor.Zf = Math.Floor(mOMotor.Zf);
        }
        int liContact = (lbTouched ? ContactWall : 0) | (mOMotor.LandedVz < 0 ? ContactLanded : 0)
            | (mOMotor.HitCeiling ? ContactCeiling : 0) | (mOMotor.StepHeld ? ContactHeld : 0);
        CurrentState = fState();
        fPublish(liContact);
    }

    /// <summary>
    /// The nearest place the original accepts, looked for in eighths around the feet out to two
    /// away: out values in the save's units. False (and the place as it is) when none fits.
    /// </summary>
    public bool OriginalSpot(out int piX, out int piY, out int piZ)
    {
        piX = Params.X & 0xFFFF;
        piY = Params.Y & 0xFFFF;
        piZ = Params.Z;
        int liX8 = Params.X >> 5;
        int liY8 = Params.Y >> 5;
        int liZ = Params.Z >> 3;
        for (int liRing = 0; liRing <= 2; liRing++)
        {
            for (int liDy = -liRing; liDy <= liRing; liDy++)
            {
                for (int liDx = -liRing; liDx <= liRing; liDx++)
                {
                    if (Math.Max(Math.Abs(liDx), Math.Abs(liDy)) != liRing)
                    {
                        continue;
                    }
                    int liFloor, liHeight;
                    if (Core.CheckIfItemFitsInTile(PlayerItemId, PlayerIndex, liX8 + liDx, liY8 + liDy, liZ, false,
                        UWCharacterMotor.DefaultStep, out liFloor, out liHeight))
                    {
                        // A place in the eighth it was in stays as it is.
                        if (liRing > 0)
                        {
                            piX = ((liX8 + liDx) << 5) + 16;
                            piY = ((liY8 + liDy) << 5) + 16;
                            piZ = Math.Max(piZ, liFloor << 3);
                        }
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>Whether a pointer drag steers: it moves, no jump is held and the hand is not fighting.</summary>
    public static bool PointerDrives(int piButtons, bool pbFightMode)
    {
        const int MoveBit = 0x01;
        const int RightBit = 0x02;
        return (piButtons & MoveBit) != 0 && (piButtons & RightBit) == 0 && !pbFightMode;
    }

    /// <summary>
    /// The command of a pointer over the view (width by height, y from the bottom as both games'
    /// pointer areas count it): the upper two thirds walk forward, faster the higher, and turn
    /// toward the side; the lower third backs away in the middle and slides at the sides.
    /// </summary>
    public static void PointerCommand(int piX, int piY, int piWidth, int piHeight, out Command peCommand,
        out int piWalk, out int piTurn)
    {
        int liHalf = Math.Max(1, piWidth / 2);
        int liDx = Math.Max(-liHalf, Math.Min(liHalf, piX - liHalf));
        int liBand = Math.Max(1, piHeight * 2 / 3);
        int liFromTop = piHeight - 1 - piY;
        if (liFromTop < liBand)
        {
            peCommand = Command.MoveForward;
            piWalk = FullWalk * (liBand - Math.Max(0, liFromTop)) / liBand;
            piTurn = liDx * 90 / liHalf;
            return;
        }
        piTurn = 0;
        piWalk = FullWalk;
        if (Math.Abs(liDx) > liHalf * 2 / 3)
        {
            peCommand = liDx > 0 ? Command.SlideRight : Command.SlideLeft;
            return;
        }
        peCommand = Command.MoveBackward;
    }

    // Forgets this frame's input.
    public void ClearCommand()
    {
        MotionCommand = Command.None;
        Walk = 0;
        TurnInput = 0;
    }

    // The velocity moves toward the wanted one by at most the ramp's share, so turning round
    // slows down before it speeds up the other way.
    private void fRamp(double pdHeading, double pdSpeed, double pdMost)
    {
        double ldNow = mdMoveHeading * 2.0 * Math.PI / 65536.0;
        double ldWant = pdHeading * 2.0 * Math.PI / 65536.0;
        double ldX = Math.Sin(ldNow) * mdSpeed, ldY = Math.Cos(ldNow) * mdSpeed;
        double ldDx = Math.Sin(ldWant) * pdSpeed - ldX, ldDy = Math.Cos(ldWant) * pdSpeed - ldY;
        double ldChange = Math.Sqrt(ldDx * ldDx + ldDy * ldDy);
        if (ldChange > pdMost)
        {
            ldDx *= pdMost / ldChange;
            ldDy *= pdMost / ldChange;
        }
        ldX += ldDx;
        ldY += ldDy;
        mdSpeed = Math.Sqrt(ldX * ldX + ldY * ldY);
        // Standing still, the body faces where it is sent.
        mdMoveHeading = mdSpeed > 1e-6 ? (Math.Atan2(ldX, ldY) * 65536.0 / (2.0 * Math.PI) + 65536) % 65536 : pdHeading;
    }

    private State fState()
    {
        if ((Abilities & FlyBit) != 0)
        {
            return State.Flying;
        }
        if ((Abilities & LevitateBit) != 0)
        {
            return State.Levitating;
        }
        if (!mOMotor.Grounded)
        {
            return (Abilities & SlowFallBit) != 0 ? State.SlowFalling : State.Normal;
        }
        if (mOMotor.GroundTerrain == WaterTerrain && (Abilities & WaterWalkBit) == 0)
        {
            return State.Swimming;
        }
        return mOMotor.GroundTerrain == LavaTerrain ? State.Lava : State.Normal;
    }

    // The speed a command asks for in the current state.
    private double fSpeedOf(Command peCommand, int piWalk)
    {
        UWRulesMotion.SpeedRules lORules = UWRules.Current.Motion.Speed;
        double ldWalk = Math.Max(0, Math.Min(FullWalk, piWalk)) / (double)FullWalk;
        // The keys back away and slide without a walk strength: at full speed.
        if (piWalk <= 0 && peCommand >= Command.MoveBackward && peCommand <= Command.SlideRight)
        {
            ldWalk = 1;
        }
        double ldBase;
        switch (peCommand)
        {
            case Command.MoveForward:
            case Command.MoveFree:
                ldBase = lORules.Forward * ldWalk;
                break;
            case Command.MoveBackward:
                ldBase = (Modern ? lORules.Forward * ModernSideTenths / 10.0 : lORules.Back) * ldWalk;
                break;
            case Command.SlideLeft:
            case Command.SlideRight:
                ldBase = (Modern ? lORules.Forward * ModernSideTenths / 10.0 : lORules.Slide) * ldWalk;
                break;
            default:
                return 0;
        }
        int liState = (int)CurrentState;
        int liTenths = liState < lORules.TenthsByState.Length ? lORules.TenthsByState[liState] : 10;
        return ldBase * liTenths / 10.0;
    }

    private int fDirectionOf(Command peCommand)
    {
        switch (peCommand)
        {
            case Command.MoveBackward: return 32768;
            case Command.SlideLeft: return 49152;
            case Command.SlideRight: return 16384;
            case Command.MoveFree: return FreeOffset & 0xFFFF;
            default: return 0;
        }
    }

    // Flying and levitating hover, rising or sinking at the fly speed on command; a slow fall
    // falls at half the pull.
    private void fVertical(UWRulesMotion pORules)
    {
        if (CurrentState == State.Flying || CurrentState == State.Levitating)
        {
            int liVz = MotionCommand == Command.FlyUp ? pORules.Speed.Fly : MotionCommand == Command.FlyDown ? -pORules.Speed.Fly : 0;
            if (liVz != 0 || !mOMotor.Grounded)
            {
                mOMotor.Grounded = false;
                mOMotor.Vz = liVz;
                mOMotor.Gravity = 0;
            }
            return;
        }
        if (!mOMotor.Grounded && mOMotor.Gravity == 0)
        {
            mOMotor.Gravity = UWCharacterMotor.FallGravity;
        }
        if (CurrentState == State.SlowFalling && mOMotor.Gravity < 0)
        {
            mOMotor.Gravity = Math.Min(-1, pORules.Jump.Gravity / 2);
        }
    }

    // Bounce off walls on the ice; under Levitate or Fly only while the deviation says so.
    private int fWallBounce()
    {
        if (!mOMotor.Grounded || mOMotor.GroundTerrain != IceTerrain)
        {
            return -1;
        }
        bool lbHovering = (Abilities & (LevitateBit | FlyBit)) != 0;
        return !lbHovering || UWRules.Current.Deviations.GroundedFlightBouncesOnIce ? IceBounce : -1;
    }

    private void fPublish(int piContact)
    {
        Params.X = (int)Math.Floor(mOMotor.X * 256);
        Params.Y = (int)Math.Floor(mOMotor.Y * 256);
        Params.Z = (int)Math.Floor(mOMotor.Zf);
        Params.Heading = (int)mdHeading & 0xFFFF;
        Params.Speed = (int)mdSpeed;
        Params.Vz = (int)mOMotor.Vz;
        Params.Gravity = (int)mOMotor.Gravity;
        Params.Contact = piContact;
        UWMotionBody lOMover = Core.Mover;
        lOMover.XPos = (Params.X >> 5) & 7;
        lOMover.YPos = (Params.Y >> 5) & 7;
        lOMover.ZPos = Math.Max(0, Math.Min(127, Params.Z >> 3));
        int liFloor, liHeight;
        Core.CheckIfItemFitsInTile(PlayerItemId, PlayerIndex, Params.X >> 5, Params.Y >> 5, lOMover.ZPos, false,
            UWCharacterMotor.DefaultStep, out liFloor, out liHeight);
    }
}
