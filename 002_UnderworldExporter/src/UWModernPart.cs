using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One element of the modern HUD, or a support part that element is built
/// from.
/// </summary>
public abstract class UWModernPart : IUWModernPart
{
    protected readonly UWModernHud mOHud;

    protected UWModernPart( UWModernHud pOHud )
    {
        mOHud = pOHud;
    }

    public abstract void Build( Transform pORoot );

    /// <summary>The rect this part's element was drawn in — empty until drawn.</summary>
    public Rect ScreenRect { get; protected set; }

    public void Update( float pfPixelScale )
    {
        miPixelScale = pfPixelScale;
        fUpdate();
    }

    public virtual void OnPixelScale( float pfPixelScale )
    {
        miPixelScale = pfPixelScale;
    }

    protected abstract void fUpdate();

    protected static IUWModernSession mOSession
    {
        get { return UWModernUi.Session; }
    }

    /// <summary>Real pixels per layout unit this frame.</summary>
    protected float miPixelScale = -1f;

    /// <summary>The scheme the hud resolved this frame.</summary>
    protected UWControlScheme mOScheme
    {
        get { return mOHud.Scheme; }
    }

    protected static int FontSize
    {
        get { return UWModernUi.FontSize; }
    }

    /// <summary>The element's overall size factor, screen pixels per layout unit.</summary>
    protected float fScaleOf( UWModernLayout.ElementEnum peElement )
    {
        // Negative until Update or OnPixelScale has set a pixel scale, since miPixelScale starts
        // at -1. For example, pixel scale 2 and element scale 1.5 give 3.
        return miPixelScale * UWModernLayout.Scale( peElement );
    }

    /// <summary>An element's text size: scaled with its box, with a legibility floor.</summary>
    protected static int fFontOf( UWModernLayout.ElementEnum peElement )
    {
        // Nine is the floor: FontSize 12 at element scale 0.5 rounds to 6, which is raised to 9.
        return Mathf.Max( 9,
            Mathf.RoundToInt( FontSize * UWModernLayout.Scale( peElement ) ) );
    }

    protected static Rect fPlaceAndReport( UWModernLayout.ElementEnum peElement, Rect pODefault )
    {
        // The reported rect is the placed one, which may differ from the default passed in.
        Rect oRect = UWModernLayout.Place( peElement, pODefault );
        UWModernLayout.Report( peElement, oRect );
        return oRect;
    }

    protected static void fSetRect( Graphic pOGraphic, Rect pORect )
    {
        RectTransform rt = ( RectTransform )pOGraphic.transform;
        // Position and size are written straight through the RectTransform, so the rect is read
        // relative to its anchors.
        rt.anchoredPosition = pORect.position;
        rt.sizeDelta        = pORect.size;
    }
}
