/*
 * Chooses the player's step or swim-stroke sound for each periodic call, returning -1 for silence
 * and setting a volume of speed/32 minus 16. Between calls one instance keeps the alternating
 * foot, the earliest time for the next step and a stroke counter, so calls for one player must
 * come in time order.
 */
namespace UWDataImport.UWData;
using System;

public sealed class UWPlayerNoiseRulesUw2
{
    public const int StrokeSound = 26;
    public const int StrokeEvery = 15;
    public const int FirstStrokeCall = 3;
    public const int StepSpeed = 0b101111;
    public const int EasyStepGap = 100;
    public const int LongestGap = 200;
    public const float CallsPerSecond = 20;
    private static readonly int[] miStepSounds = { 1, 2, 47, 48, 29, 29 };

    private int miFoot;
    private long mlNextStep;
    private int miSwimCount;
    private bool mbWasSwimming;

    public int Call(bool pbSwimming, bool pbInTheAir, bool pbAirborne, int piIce, int piSpeed, long plNow, bool pbEasyStep, out int piVolume)
    {
        piVolume = (piSpeed >> 5) - 16;
        if (pbSwimming && !mbWasSwimming)
        {
            // Entering water primes the counter so the first stroke falls on the third swimming
            // call (12, 13, 14, then 0), and any pending step wait is pulled back so it cannot
            // hold that stroke off.
            miSwimCount = StrokeEvery - FirstStrokeCall;
            if (mlNextStep > plNow) mlNextStep = plNow - 1;
        }
        mbWasSwimming = pbSwimming;
        if (pbSwimming)
        {
            miSwimCount = (miSwimCount + 1) % StrokeEvery;
            if (miSwimCount != 0 || piSpeed == 0 || plNow <= mlNextStep) return -1;
            return StrokeSound;
        }
        if (pbInTheAir || pbAirborne) return -1;
        int lIce = Math.Max(0, Math.Min(2, piIce));
        if (pbEasyStep)
        {
            int lSound = miStepSounds[lIce * 2 + miFoot];
            miFoot ^= 1;
            mlNextStep = plNow + EasyStepGap;
            return lSound;
        }
        if (piSpeed <= StepSpeed || plNow <= mlNextStep) return -1;
        int lFootSound = miStepSounds[lIce * 2 + miFoot];
        miFoot ^= 1;
        mlNextStep = plNow + Gap(piSpeed);
        return lFootSound;
    }

    /// <summary>
    /// Speed 200 gives 6000/51 = 117 plus 64, so 181; speed 48 gives 461 plus 64, capped at 200.
    /// </summary>
    public static int Gap(int piSpeed) =>
        Math.Min(LongestGap, 6000 / ((piSpeed >> 2) + 1) + (1 << 4 << 2));
}
