using System;

/// <summary>
/// Runs the player's motion on the game's clock of 256 ticks a second. Original calculates in
/// whole frames of FrameTicks and carries what is left over; Smooth and Modern step once a frame
/// by the frame's own ticks. A jump pressed in between is taken at the next step. The frame's
/// command is cleared once the frame is run, so the input sets it afresh.
/// </summary>
public sealed class UWMotionStepper
{
    public const int TicksPerSecond = 256;

    // A frame longer than this (a load, a pause) moves no further.
    public const float LongestFrameSeconds = 0.25f;

    private readonly UWPlayerMotion mOMotion;
    private double mdCarried;
    private UWPlayerMotion.Command mePendingJump = UWPlayerMotion.Command.None;

    public UWMotionStepper(UWPlayerMotion pOMotion)
    {
        mOMotion = pOMotion;
    }

    // UWUserSettingsTable.MotionOriginal, MotionSmooth or MotionModern.
    public int Mode { get; set; } = UWDataImport.UWData.UWUserSettingsTable.MotionSmooth;

    // Original's ticks per calculation (UWUserSettingsTable.OriginalFrameChoices).
    public int FrameTicks { get; set; } = 8;

    // Smooth's and Modern's ramp, in tenths of the ticks it takes to reach full speed.
    public int RampSetting { get; set; } = 8;

    public void PressJump(UWPlayerMotion.Command peJump)
    {
        mePendingJump = peJump;
    }

    /// <summary>Moves the player on by a frame's real time; returns the steps run.</summary>
    public int Advance(float pfSeconds)
    {
        bool lbOriginal = Mode == UWDataImport.UWData.UWUserSettingsTable.MotionOriginal;
        mOMotion.Modern = Mode == UWDataImport.UWData.UWUserSettingsTable.MotionModern;
        mOMotion.Precise = !lbOriginal;
        mOMotion.FineTicks = !lbOriginal;
        mOMotion.FrameTicks = Math.Max(1, FrameTicks);
        mOMotion.RampTicks = Math.Max(0, RampSetting) * 10;
        mdCarried += Math.Max(0f, Math.Min(pfSeconds, LongestFrameSeconds)) * TicksPerSecond;
        int liSteps = 0;
        if (lbOriginal)
        {
            while (mdCarried >= mOMotion.FrameTicks)
            {
                mdCarried -= mOMotion.FrameTicks;
                fStep(mOMotion.FrameTicks);
                liSteps++;
            }
        }
        else if (mdCarried > 0)
        {
            fStep(mdCarried);
            mdCarried = 0;
            liSteps++;
        }
        mOMotion.ClearCommand();
        return liSteps;
    }

    private void fStep(double pdTicks)
    {
        if (mePendingJump != UWPlayerMotion.Command.None)
        {
            mOMotion.Jump(mePendingJump);
            mePendingJump = UWPlayerMotion.Command.None;
        }
        mOMotion.Step(pdTicks);
    }
}
