using UnityEngine;
using UnityEngine.UI;

/// <summary>The held weapon, drawn at art scale, bottom anchored and raised by its ready state.</summary>
public class UWModernWeaponView : UWModernPart
{
    private RawImage mOWeapon;

    /// <summary>
    /// Uniform art pixel scale as a share of the screen height per view height. Replaced by
    /// the frame's row scale in <see cref="UWModernClassicFrame"/> view.
    /// </summary>
    public float WeaponScale { get; set; } = 0.8f;

    private Transform mORoot;
    private RectTransform mOClip;

    /// <summary>
    /// The weapon is re-parented at update time: into the clip area when it clips to the view,
    /// onto the <see cref="UWModernClassicFrame"/> weapon layer in classic view, else the HUD root.
    /// </summary>
    public UWModernWeaponView(UWModernHud pOHud) : base(pOHud) { }

    public override void Build(Transform pORoot)
    {
        mORoot = pORoot;
        mOClip = UWUiKit.CreateClipArea(pORoot, "Weapon view");
        mOWeapon = UWUiKit.CreateRawImage(pORoot, "Weapon", Vector2.zero, new Vector2(0, 1));
        UWWeaponFilterUI.Apply(mOWeapon);
    }

    protected override void fUpdate()
    {
        // No weapon frame, nothing to draw.
        if (!mOSession.Art.TryGetWeapon(out UWModernWeaponFrame loWeapon))
        {
            // With no weapon the clip area keeps its last rect.
            mOWeapon.enabled = false;
            return;
        }

        Texture2D loTexture = loWeapon.Texture;
        // Example: a 1080-high screen over a view height of 120 at 0.8 gives a scale of 7.2.
        float lfWeaponScale = Screen.height / loWeapon.ViewHeight * WeaponScale;
        float lfViewCenter = Screen.width * 0.5f;
        float lfViewTop = 0f;
        UWModernClassicFrame loClassic = UWModernClassicFrame.Instance;
        bool lbClip = loWeapon.ClipToView;
        // Clipping wins over the classic frame, which needs both the active flag and a weapon
        // layer.
        Transform loTarget = lbClip ? (Transform)mOClip
            : UWModernClassicFrame.IsActive && loClassic != null && loClassic.WeaponLayer != null
            ? loClassic.WeaponLayer : mORoot;
        // The parent changes only when the target differs. Local placement is kept so the anchored
        // position below is read in the new parent.
        if (mOWeapon.transform.parent != loTarget) mOWeapon.transform.SetParent(loTarget, false);
        if (UWModernClassicFrame.IsActive)
        {
            // The scene frame's own scale, centre and weapon row.
            lfWeaponScale = UWModernClassicFrame.RowScale;
            lfViewCenter = UWModernClassicFrame.Hole.center.x;
            lfViewTop = UWModernClassicFrame.TopY - UWModernClassicFrame.WeaponRow * UWModernClassicFrame.RowScale;
        }
        // This is the left edge: the view centre plus offset and sway minus half the view width,
        // all in art pixels.
        float lfLeft = lfViewCenter + (loWeapon.OffsetX + loWeapon.Sway - loWeapon.ViewWidth * 0.5f)
            * lfWeaponScale * 0.8333333f;
        Vector2 loSize;
        float lfTop;
        Texture2D loExtended;
        if (lbClip)
        {
            // The clip area covers the view, centred; the weapon is placed relative to it.
            float lfClipWidth = loWeapon.ViewWidth * lfWeaponScale * 0.8333333f;
            float lfClipLeft = lfViewCenter - lfClipWidth * 0.5f;
            UWUiKit.SetRect(mOClip, lfClipLeft, lfViewTop,
                lfClipWidth, loWeapon.ViewHeight * lfWeaponScale);
            // Converted to clip-local x. The top below also starts from the clip at 0.
            lfLeft -= lfClipLeft;
        }
        loSize = loWeapon.Size;
        // Ready 0 lowers the weapon by its full height and ready 1 leaves it at OffsetY. A 60-tall
        // weapon at ready 0.5 sits 30 art pixels below OffsetY.
        lfTop = (lbClip ? 0f : lfViewTop) + (loWeapon.OffsetY - loSize.y * (1f - loWeapon.Ready)) * lfWeaponScale;
        loExtended = loWeapon.Extended;
        if (loExtended != null)
        {
            // The extended canvas holds the base at its own offset, so shift the rect out by it.
            lfLeft -= loWeapon.ExtendedLeft * lfWeaponScale * 0.8333333f;
            lfTop += loWeapon.ExtendedTop * lfWeaponScale;
            loTexture = loExtended;
            loSize = loWeapon.ExtendedSize;
        }
        mOWeapon.texture = loTexture;
        mOWeapon.enabled = true;
        RectTransform loRectT = (RectTransform)mOWeapon.transform;
        loRectT.anchoredPosition = new Vector2(lfLeft, lfTop);
        loRectT.sizeDelta = new Vector2(loSize.x * lfWeaponScale * 0.8333333f,
            loSize.y * lfWeaponScale);
    }
}
