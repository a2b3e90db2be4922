/*
 * Turns a weapon swing animation into Unity textures for the HUD. Tick passes the current
 * Interaction to the swing through the private Hand adapter, advances the swing, then runs fSync.
 * fSync rebuilds the weapon frame and its extended picture only when the swing's frame version,
 * the colour-vision version or the scaling pass count has changed, and it refreshes the power gem
 * when its source picture changes. Converted textures are cached by source texture and colour
 * stamp. Init must run first so the filter mode and texture set are in place. The swing's connect
 * and struck events are raised again as this class's own events.
 */
using System;
using UnderworldRevisited;
using UnderworldRevisited.Build;
using UWDataImport;
using UWDataImport.Presentation;
using UWDataImport.UWData;
using UnityEngine;

public sealed class UWWeaponView
{
    private readonly UWWeaponSwing mOSwing = new UWWeaponSwing();
    private readonly Hand mOHand = new Hand();

    /// <summary>
    /// These start at -1, so the first fSync rebuilds unless the live value is also -1.
    /// </summary>
    private int miShownPasses = -1;
    private int miShownFrameVersion = -1;
    private int miShownColours = -1;

    private FilterMode meFilterMode;
    private UWTextures mOTextures;
    private readonly UWArtCache<UWTexture> mOUiTextureCache = new UWArtCache<UWTexture>();
    private readonly UWArtCache<UWTexture> mOScaledTextureCache = new UWArtCache<UWTexture>();
    private readonly UWArtCache<UWTexture> mOPowerGemTextures = new UWArtCache<UWTexture>();
    /// <summary>
    /// The gem picture that was last converted, compared by reference. fSync sets it to null after
    /// a colour change so the gem is converted again.
    /// </summary>
    private UWTexture mOCurrentPowerGemSource;

    public UWWeaponSwing Swing { get { return mOSwing; } }

    public UWWeaponView()
    {
        mOSwing.AttackConnected += fOnConnected;
        // The null-conditional call skips the music notice when no UW1 music service exists.
        mOSwing.CombatModeEntered += () => { UWAudioService.MusicUw1?.WeaponDrawn(true); };
        mOSwing.CombatModeLeft    += () => { UWAudioService.MusicUw1?.WeaponDrawn(false); };
        mOSwing.Struck += fOnStruck;
    }

    public void Init(DataImport pOData, WeaponTypes peStartWeapon, FilterMode peFilterMode)
    {
        meFilterMode = peFilterMode;
        mOTextures = pOData.Textures;
        mOSwing.Init(pOData.WeaponAnimations, pOData.PowerGem, peStartWeapon);
        // Syncing here fills the texture properties before the first Tick.
        fSync();
    }

    public event Action AttackConnected;
    public event Action Struck;

    private void fOnConnected()
    {
        if (AttackConnected != null)
            AttackConnected();
    }

    private void fOnStruck()
    {
        if (Struck != null)
            Struck();
    }

    public void Tick(float pfDeltaSeconds, Interaction pOInteraction)
    {
        // The setting is read again on every tick, and falls back to 2 frames when no settings
        // instance exists.
        mOSwing.ConnectFramesFromEnd = UWSettings.Instance != null ? UWSettings.Instance.AttackConnectFramesFromEnd : 2;
        // The swing reads combat state through the Hand during the Tick below, so the interaction
        // must be assigned first.
        mOHand.Interaction = pOInteraction;
        mOSwing.Tick(pfDeltaSeconds, mOHand);
        fSync();
    }

    public void SetWeaponType(WeaponTypes peWeapon, bool pbNothingVisible = false)
    {
        mOSwing.SetWeaponType(peWeapon, pbNothingVisible);
        fSync();
    }

    public void ReleaseAttack()
    {
        // No sync happens here, so any frame change shows on the next Tick.
        mOSwing.ReleaseAttack();
    }

    public bool HasRangedWeapon
    {
        get { return mOSwing.HasRangedWeapon; }
        set { mOSwing.HasRangedWeapon = value; }
    }

    public AttackTypes AttackType
    {
        get { return mOSwing.AttackType; }
        set { mOSwing.AttackType = value; }
    }

    public bool DrawWeapon { get { return mOSwing.DrawWeapon; } }
    public bool CanAttack { get { return mOSwing.CanAttack; } }
    public bool IsWindupComplete { get { return mOSwing.IsWindupComplete; } }
    public bool IsChargingAttack { get { return mOSwing.IsChargingAttack; } }
    public float CurrentReadyWeaponTime { get { return mOSwing.CurrentReadyWeaponTime; } }

    public WeaponCoordinate GetWeaponOffset()
    {
        return mOSwing.GetWeaponOffset();
    }

    public Texture2D CurrentWeaponTexture { get; private set; }
    public Vector2 CurrentWeaponSize { get; private set; }

    public Texture2D CurrentWeaponExtended { get; private set; }
    public int CurrentWeaponExtendedLeft { get; private set; }
    public int CurrentWeaponExtendedTop { get; private set; }
    public Vector2 CurrentWeaponExtendedSize { get; private set; }

    public Texture2D PowerGemTexture { get; private set; }

    private void fSync()
    {
        // This is computed before miShownColours is updated, so the weapon rebuild and the gem
        // reset below both see the same change.
        bool lbColoursChanged = UWColourVision.Version != miShownColours;
        int liPasses = UWSpriteXbr.WeaponPasses;
        // For example, if only WeaponPasses goes from 0 to 2, the frame is fetched again, this
        // time from the scaled cache.
        if (mOSwing.FrameVersion != miShownFrameVersion || lbColoursChanged || liPasses != miShownPasses)
        {
            miShownFrameVersion = mOSwing.FrameVersion;
            miShownPasses = liPasses;
            fGetCurrentWeaponTexture();
        }

        if (lbColoursChanged)
        {
            miShownColours = UWColourVision.Version;
            // Clearing the source forces fUpdatePowerGemTexture to convert again even when
            // GemPicture is the same object.
            mOCurrentPowerGemSource = null;
        }

        // This runs on every sync but returns at once unless the gem source changed.
        fUpdatePowerGemTexture(mOSwing.GemPicture);
    }

    private void fGetCurrentWeaponTexture()
    {
        UWTexture lOFrame = mOSwing.Frame;
        CurrentWeaponTexture = fGetCachedTexture(lOFrame);
        CurrentWeaponSize = lOFrame != null ? new Vector2(lOFrame.Width, lOFrame.Height) : Vector2.zero;

        // The extended picture is looked up by the frame's texture type and index. It is null when
        // there is no frame or when Init has not supplied textures.
        UWExtendedPicture lOExtended = lOFrame != null && mOTextures != null
            ? mOTextures.GetExtendedByType(lOFrame.TextureType, lOFrame.Index)
            : null;
        CurrentWeaponExtended = lOExtended != null ? fGetCachedTexture(lOExtended.Picture) : null;
        // All four extended values fall back to null or zero, so an overlay from the previous
        // frame is not kept.
        CurrentWeaponExtendedLeft = lOExtended != null ? lOExtended.Left : 0;
        CurrentWeaponExtendedTop = lOExtended != null ? lOExtended.Top : 0;
        CurrentWeaponExtendedSize = lOExtended != null ? new Vector2(lOExtended.Picture.Width, lOExtended.Picture.Height) : Vector2.zero;
    }

    private Texture2D fGetCachedTexture(UWTexture pOTexture)
    {
        if (pOTexture == null)
        {
            return null;
        }

        UWArtStamp lOSignature = UWVersionedTexture.Colours();
        // A negative pass count is treated as 0, which selects the unscaled cache.
        int liPasses = Math.Max(0, miShownPasses);
        // Separate caches keep the scaled and unscaled conversions of the same source from
        // replacing each other, since both are keyed by texture and colour stamp only.
        UWArtCache<UWTexture> lOCache = liPasses > 0 ? mOScaledTextureCache : mOUiTextureCache;
        Texture2D lOTexture;
        if (!lOCache.TryGet(pOTexture, lOSignature, out lOTexture))
        {
            // On a miss, the frame is converted with the current pass count and stored under the
            // current colour stamp.
            lOTexture = lOCache.Set(pOTexture, lOSignature, UWSpriteXbr.FromTexture(pOTexture, meFilterMode, "UWWeaponView weapon", liPasses));
        }
        return lOTexture;
    }

    private void fUpdatePowerGemTexture(UWTexture pTexture)
    {
        // A null gem picture leaves the previous PowerGemTexture in place.
        if (pTexture == null || pTexture == mOCurrentPowerGemSource)
        {
            return;
        }
        mOCurrentPowerGemSource = pTexture;
        UWArtStamp lOSignature = UWVersionedTexture.Colours();
        Texture2D lOTexture;
        if (!mOPowerGemTextures.TryGet(pTexture, lOSignature, out lOTexture))
        {
            lOTexture = mOPowerGemTextures.Set(pTexture, lOSignature, 
                UWTextureFactory.FromTexture(pTexture, meFilterMode, "UWWeaponView gem"));
        }
        PowerGemTexture = lOTexture;
    }

    /// <summary>
    /// Reads every value from Interaction, which Tick assigns before the swing uses it.
    /// </summary>
    private sealed class Hand : IUWWeaponHand
    {
        public Interaction Interaction;

        public bool IsCombatModeActive { get { return Interaction.IsCombatModeActive; } }
        public bool IsAttacking { get { return Interaction.IsAttacking; } }
        public float AttackCharge { get { return Interaction.AttackCharge; } }
        public bool IsRangedTargeting { get { return Interaction.IsRangedTargeting; } }
    }
}
