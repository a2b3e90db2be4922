/*
 * Builds the health and mana flask textures the HUD shows from the player's vitals. Init must run
 * before Tick, since Tick and every redraw read the vitals it stores. Tick redraws while a fill
 * animation runs, when the colour-vision version or the poison-marking setting differs from what
 * was last drawn, and when the gauge's Advance returns true. Textures are cached by a packed key,
 * so repeated states reuse one texture.
 */
using UnityEngine;
using UWDataImport.UWData;
using UWDataImport.Presentation;
using UnderworldRevisited;

public sealed class UWFlaskView
{
    /// <summary>
    /// Fill fractions are cut into this many steps, so a fraction times 12 gives a step from 0 to
    /// 12.
    /// </summary>
    private const float FlaskLevels = 12f;

    private UWFlasks mFlasks;
    private readonly UWFlaskGauge mOGauge = new UWFlaskGauge();
    /// <summary>
    /// Negative means no fill animation is running; otherwise this is the Time.time at which it
    /// started.
    /// </summary>
    private float mfFlaskFillStart = -1f;
    private readonly UWArtCache<int> mOFlaskCache = new UWArtCache<int>();
    private FilterMode meFilterMode;
    private UWPlayerVitals mOVitals;
    /// <summary>
    /// -1 never equals a real version, so nothing counts as drawn until the first redraw stores the
    /// version.
    /// </summary>
    private int miShownColours = -1;

    public Texture2D HealthFlaskTexture { get; private set; }
    public Texture2D ManaFlaskTexture { get; private set; }

    public void Init(UWFlasks pOFlasks, FilterMode peFilterMode, UWPlayerVitals pOVitals)
    {
        mFlasks = pOFlasks;
        meFilterMode = peFilterMode;
        mOVitals = pOVitals;
        fUpdateFlasks();
    }

    public void Refresh()
    {
        if (mFlasks != null)
        {
            fUpdateFlasks();
        }
    }

    public void Tick( float pfDeltaSeconds )
    {
        bool lbPaletteChanged;

        // Redraws each tick during the animation so the fill rises as its steps elapse.
        if ( mfFlaskFillStart >= 0f )
        {
            fUpdateFlasks();
        }

        if ( mFlasks != null )
        {
            lbPaletteChanged = miShownColours != UWColourVision.Version
                || mbShownMarkPoison != UWUserSettings.MarkPoison;
            if ( lbPaletteChanged )
            {
                fUpdateFlasks();
            }
        }
        // The last argument tells the gauge whether a fill animation is running.
        if ( mOGauge.Advance( pfDeltaSeconds,
                mOVitals.CurrentHP, mOVitals.MaxHP,
                mOVitals.CurrentMana, mOVitals.MaxMana,
                mfFlaskFillStart >= 0f ) )
        {
            fUpdateFlasks();
        }
    }

    public void StartFlaskFill()
    {
        mfFlaskFillStart = Time.time;
        fUpdateFlasks();
    }

    private void fUpdateFlasks()
    {
        float lfHealth = mOVitals.CurrentHP;
        float lfMaxHealth = mOVitals.MaxHP;
        float lfMana = mOVitals.CurrentMana;
        float lfMaxMana = mOVitals.MaxMana;
        int liHealthLevel = mOGauge.ShownHealthLevel;
        int liManaLevel = mOGauge.ShownManaLevel;
        // A gauge level of 0 or more wins; otherwise the raw ratio is used, with 0 when the
        // maximum is 0 or less, so there is no division by zero.
        float lfHealthFlaskFillPercent = liHealthLevel >= 0 ? UWFlaskGauge.GetShownFill( liHealthLevel )
            : ( lfMaxHealth <= 0f ? 0f : lfHealth / lfMaxHealth );
        float lfManaFlaskFillPercent = liManaLevel >= 0 ? UWFlaskGauge.GetShownFill( liManaLevel )
            : ( lfMaxMana <= 0f ? 0f : lfMana / lfMaxMana );
        bool lbPoisoned;
        UWSettings lOSettings;
        float lfStep;

        if ( mfFlaskFillStart >= 0f )
        {
            lOSettings = UWSettings.Instance;
            lfStep = lOSettings != null ? lOSettings.FlaskFillStepSeconds : 0.25f;
            // Example: with a 0.25 s step, 1 s after the start this gives floor(4) / 12 = 0.333; a
            // step of 0 or less jumps straight to full.
            float lfFill = lfStep <= 0f ? 1f
                : Mathf.Floor( ( Time.time - mfFlaskFillStart ) / lfStep )
                    / FlaskLevels;
            // Once the stepped fill has reached both flasks' fills, the animation ends; this
            // redraw still caps both fills at it.
            if ( lfFill >= lfHealthFlaskFillPercent && lfFill >= lfManaFlaskFillPercent )
            {
                mfFlaskFillStart = -1f;
            }

            lfHealthFlaskFillPercent = Mathf.Min( lfHealthFlaskFillPercent, lfFill );
            lfManaFlaskFillPercent = Mathf.Min( lfManaFlaskFillPercent, lfFill );
        }

        // A poisoned player's health flask is drawn as the poison flask,
        // hatched when poison marking is on.
        lbPoisoned = mOVitals.Poison > 0;
        miShownColours = UWColourVision.Version;
        mbShownMarkPoison = UWUserSettings.MarkPoison;
        HealthFlaskTexture = fGetFlaskTexture( lbPoisoned ? UWFlasks.FlaskTypeEnum.POISON
                : UWFlasks.FlaskTypeEnum.HEALTH, lfHealthFlaskFillPercent,
            lbPoisoned && UWUserSettings.MarkPoison, mOGauge.HealthBubbleFrame );
        ManaFlaskTexture = fGetFlaskTexture( UWFlasks.FlaskTypeEnum.MANA,
            lfManaFlaskFillPercent, false, mOGauge.ManaBubbleFrame );
    }

    // Cached by flask type, fill step, hatching and bubble frame.
    private Texture2D fGetFlaskTexture(UWFlasks.FlaskTypeEnum peType, float pfFill, bool pbHatch,
        int piBubbleFrame)
    {
        // Example: a fill of 0.5 gives step 6; the clamp keeps fills outside 0..1 within 0 to 12.
        int liFillStep = Mathf.Clamp( (int)( pfFill * FlaskLevels ), 0, 12 );

        // Packs the key. Step times 2 plus the hatch bit spans 0 to 25, and the bubble frame plus
        // 1 moves -1 to 0. Example: type 2, step 6, hatched, frame 3 gives 2000 + 13 + 40000 =
        // 42013.
        int liKey = (int)peType * 1000 + liFillStep * 2 + ( pbHatch ? 1 : 0 )
            + ( piBubbleFrame + 1 ) * 10000;

        UWArtStamp loStamp = UWVersionedTexture.Colours(0, 0, 0);
        if (mOFlaskCache.TryGet(liKey, loStamp, out Texture2D loCached))
        {
            return loCached;
        }

        UWTexture loFlask = mFlasks.GetFlask(peType, pfFill, pbHatch, piBubbleFrame);
        return mOFlaskCache.Set(liKey, loStamp, UWTextureFactory.FromTexture(loFlask, meFilterMode,
            "UWFlaskView flask", TextureWrapMode.Repeat));
    }

    /// <summary>
    /// The poison-marking setting the current textures were drawn with; Tick compares against it.
    /// </summary>
    private bool mbShownMarkPoison = false;

}
