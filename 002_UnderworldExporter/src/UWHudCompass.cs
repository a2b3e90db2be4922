using UnityEngine;
using UnityEngine.UI;
using UWDataImport.Presentation;
using UWDataImport.UWData;

/// <summary>
/// The first game's compass under the view: its face (COMPASS.GR 0 to 3, a quarter each) and the
/// needle (COMPASS.GR 4 on, one of sixteen steps) follow the player's heading a step every quarter
/// second. A click on its arrows moves the player the easy way; a click elsewhere on it reports the
/// player's condition. The modern interface draws the same compass, composed, from here.
/// </summary>
public sealed class UWHudCompass
{
    private const int Steps = 16;
    private const int FirstNeedle = 4;

    // What each arrow of the disc asks of the easy movement: turn left, walk on, turn right.
    private static readonly int[] msArrowModes = { -1, 0, 1 };

    private readonly UWGameUI mOUi;
    private RawImage mOFace;
    private RawImage mONeedle;
    private readonly Texture2D[] mOFaces = new Texture2D[4];
    private readonly Texture2D[] mONeedles = new Texture2D[Steps];
    private int miShown = -1;
    private float mfNextStep;

    public UWHudCompass(UWGameUI pOUi)
    {
        mOUi = pOUi;
    }

    /// <summary>The step the player heads at, 0 north and clockwise.</summary>
    public int CurrentStep
    {
        get
        {
            Camera lOCamera = mOUi.GetComponent<Camera>() ?? Camera.main;
            if (lOCamera == null) return 0;
            return UWHeadings.HeadingByteToCompassStep(UWHeadings.DegreesToHeadingByte(lOCamera.transform.eulerAngles.y));
        }
    }

    /// <summary>The step the needle shows; -1 before it is first drawn.</summary>
    public int ShownStep
    {
        get { return miShown; }
    }

    public void Build()
    {
        UWTextures lOTextures = mOUi.mOUWData.Textures;
        for (int i = 0; i < mOFaces.Length; i++)
        {
            mOFaces[i] = UWScreenUi.BuildTexture(lOTextures, UWTexture.TextureTypes.COMPASS, i, mOUi.TextureFilterMode, true);
        }
        for (int i = 0; i < mONeedles.Length; i++)
        {
            mONeedles[i] = UWScreenUi.BuildTexture(lOTextures, UWTexture.TextureTypes.COMPASS, FirstNeedle + i, mOUi.TextureFilterMode, true);
        }
        mOFace = UWUiKit.CreateRawImageAt(mOUi.mGameFrame, "Compass", UWClassicLayout.Compass.Left, UWClassicLayout.Compass.Top);
        mONeedle = UWUiKit.CreateRawImageAt(mOUi.mGameFrame, "Needle", 0, 0);
        miShown = -1;
    }

    /// <summary>Turns the needle a step toward the heading, the short way, once a quarter second.</summary>
    public void Update()
    {
        if (mOFace == null) return;
        int liGoal = CurrentStep;
        if (miShown < 0)
        {
            fShow(liGoal);
            return;
        }
        if (miShown == liGoal || Time.unscaledTime < mfNextStep) return;
        mfNextStep = Time.unscaledTime + UWClassicLayout.Compass.StepSeconds;
        int liAhead = ((liGoal - miShown) % Steps + Steps) % Steps;
        fShow((miShown + (liAhead <= Steps / 2 ? 1 : Steps - 1)) % Steps);
    }

    private void fShow(int piStep)
    {
        miShown = piStep;
        UWScreenUi.SetTexture(mOFace, mOFaces[piStep / 4]);
        UWScreenUi.SetTexture(mONeedle, mONeedles[piStep]);
        UWScreenUi.Place(mONeedle, (int)UWClassicLayout.Compass.NeedleLeft[piStep], (int)UWClassicLayout.Compass.NeedleTop[piStep]);
    }

    /// <summary>
    /// The compass for the modern interface at this step: the face, and the needle over it; freed
    /// (the pointer free over its disc) only the face's cross and the needle stay.
    /// </summary>
    public Texture2D BuildComposite(int piStep, FilterMode peFilter, bool pbFreed)
    {
        UWTextures lOTextures = mOUi.mOUWData != null ? mOUi.mOUWData.Textures : null;
        int liStep = (piStep % Steps + Steps) % Steps;
        UWTexture lOFace = lOTextures != null ? lOTextures.Find(UWTexture.TextureTypes.COMPASS, liStep / 4) : null;
        UWTexture lONeedle = lOTextures != null ? lOTextures.Find(UWTexture.TextureTypes.COMPASS, FirstNeedle + liStep) : null;
        if (lOFace == null) return null;
        UWPicture lOOut = UWPicture.FromZeroClear(lOFace);
        if (pbFreed)
        {
            bool[] lbyKeep = UWCompassDiscBuilder.CompassCrossMask(lOOut.Pixels, lOOut.Width, lOOut.Height);
            for (int i = 0; i < lbyKeep.Length; i++)
            {
                if (!lbyKeep[i]) lOOut.Pixels[i] = UWPixelOps.Transparent;
            }
        }
        if (lONeedle != null)
        {
            lOOut.Overlay(UWPicture.FromZeroClear(lONeedle), (int)UWClassicLayout.Compass.NeedleLeft[liStep] - UWClassicLayout.Compass.Left,
                (int)UWClassicLayout.Compass.NeedleTop[liStep] - UWClassicLayout.Compass.Top);
        }
        return UWTextureFactory.FromPictureKeepingColours(lOOut, peFilter, TextureWrapMode.Clamp, "Compass " + liStep);
    }

    /// <summary>Whether the point lies on the compass's disc.</summary>
    public bool IsScreenPositionOnCompass(Vector2 pOScreen)
    {
        if (!mOUi.ClassicScreen.TryGetOriginalPoint(pOScreen, out int liX, out int liY)) return false;
        UWMaskText lODisc = UWHudMasks.CompassDisc;
        int liDiscX = liX - lODisc.Place.X;
        int liDiscY = 199 - liY - lODisc.Place.Y;
        return liDiscX >= 0 && liDiscY >= 0 && liDiscX < lODisc.Width && liDiscY < lODisc.Height && !lODisc.Is(liDiscX, liDiscY, '.');
    }

    /// <summary>The easy movement the arrow under the point asks for.</summary>
    public bool TryGetEasyMovementCommand(Vector2 pOScreen, out int piMode)
    {
        piMode = 0;
        if (!mOUi.ClassicScreen.TryGetOriginalPoint(pOScreen, out int liX, out int liY)) return false;
        for (int i = 0; i < UWClickRules.EasyArrows.Length && i < msArrowModes.Length; i++)
        {
            if (UWClickRules.EasyArrows[i].Contains(liX, liY))
            {
                piMode = msArrowModes[i];
                return true;
            }
        }
        return false;
    }

    /// <summary>Reports the player's condition on the scroll.</summary>
    public void ReportStatus()
    {
        Interaction lOInteraction = mOUi.fFindInteraction();
        UWPlayerVitals lOVitals = mOUi.mCharacter != null ? mOUi.mCharacter.Vitals : null;
        if (lOInteraction == null || lOVitals == null) return;
        string lsLine = UWStatusReport.GetConditionLine(mOUi.mOUWData, lOVitals.Hunger, lOVitals.Fatigue);
        if (!string.IsNullOrEmpty(lsLine)) lOInteraction.AddMessage(lsLine);
    }
}
