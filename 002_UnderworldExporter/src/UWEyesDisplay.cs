using UnityEngine;
using UnityEngine.UI;
using UWDataImport;
using UWDataImport.UWData;

/// <summary>
/// The gargoyle's eyes over the view (EYES.GR): a creature struck shows its condition in their
/// colour, three pictures a condition, in a blink that opens, holds a while and closes again,
/// then fades. The classic frame shows them in the gargoyle's head; the modern interface reads
/// the same state (Interaction.Eyes).
/// </summary>
public sealed class UWEyesDisplay : MonoBehaviour
{
    private const int PicturesPerCondition = 3;
    private const int Conditions = 3;
    private const int HoldFrame = 3;
    private const int HoldSteps = 16;
    private const float StepSeconds = 0.25f;
    private const float FadeSeconds = 0.5f;
    private static readonly int[] msBlink = { 1, 2, 3, 2, 1 };

    private DataImport mOData;
    private readonly Texture2D[] mOPictures = new Texture2D[Conditions * PicturesPerCondition];
    private RawImage mOImage;
    private int miStep = -1;
    private int miHeld;
    private float mfNextStep;
    private float mfFadeFrom = -1f;

    /// <summary>The condition shown: 0 whole, 1 hurt, 2 near death.</summary>
    public int Group { get; private set; }

    /// <summary>The name of the creature whose condition the eyes show.</summary>
    public string TargetName { get; private set; } = string.Empty;

    /// <summary>How strongly the eyes show, 1 through the blink down to 0 as they fade.</summary>
    public float Alpha { get; private set; }

    public bool IsLit
    {
        get { return Alpha > 0f; }
    }

    /// <summary>The picture the eyes show now; null while they are dark.</summary>
    public Texture2D CurrentFrame
    {
        get
        {
            if (!IsLit) return null;
            int liFrame = miStep >= 0 ? msBlink[miStep] : 1;
            return mOPictures[Group * PicturesPerCondition + liFrame - 1];
        }
    }

    /// <summary>Shows a struck creature's condition: its hit points against its table's.</summary>
    public void ShowCondition(DataImport pOData, int piHitPoints, int piTableHitPoints, string psName)
    {
        if (pOData != null && pOData != mOData) fLoad(pOData);
        float lfShare = piTableHitPoints > 0 ? Mathf.Clamp01(piHitPoints / (float)piTableHitPoints) : 0f;
        Group = lfShare * 3f >= 2f ? 0 : lfShare * 3f >= 1f ? 1 : 2;
        TargetName = psName ?? string.Empty;
        miStep = 0;
        miHeld = 0;
        mfNextStep = Time.unscaledTime + StepSeconds;
        mfFadeFrom = -1f;
        Alpha = 1f;
        fDraw();
    }

    private void Update()
    {
        if (miStep >= 0 && Time.unscaledTime >= mfNextStep)
        {
            mfNextStep = Time.unscaledTime + StepSeconds;
            // The open eyes hold a while before they close.
            if (msBlink[miStep] == HoldFrame && miHeld < HoldSteps) miHeld++;
            else if (++miStep >= msBlink.Length)
            {
                miStep = -1;
                mfFadeFrom = Time.unscaledTime;
            }
            fDraw();
        }
        else if (mfFadeFrom >= 0f)
        {
            Alpha = Mathf.Clamp01(1f - (Time.unscaledTime - mfFadeFrom) / FadeSeconds);
            if (Alpha <= 0f) mfFadeFrom = -1f;
            fDraw();
        }
    }

    private void fLoad(DataImport pOData)
    {
        mOData = pOData;
        FilterMode leFilter = FilterMode.Point;
        for (int i = 0; i < mOPictures.Length; i++)
        {
            mOPictures[i] = UWScreenUi.BuildTexture(pOData.Textures, UWTexture.TextureTypes.EYES, i, leFilter, true);
        }
    }

    // The eyes in the gargoyle's head, while the classic frame is up.
    private void fDraw()
    {
        UWGameUI lOUi = GetComponent<UWGameUI>();
        if (lOUi == null || lOUi.mGameFrame == null) return;
        if (mOImage == null)
        {
            mOImage = UWUiKit.CreateRawImageAt(lOUi.mGameFrame, "Eyes", UWClassicLayout.Frame.GargoyleHeadLeft, UWClassicLayout.Frame.GargoyleHeadTop);
        }
        Texture2D lOFrame = CurrentFrame;
        UWScreenUi.SetTexture(mOImage, lOFrame);
        if (lOFrame == null) return;
        // Centred in the head.
        UWScreenUi.Place(mOImage, UWClassicLayout.Frame.GargoyleHeadLeft + (UWClassicLayout.Frame.GargoyleHeadWidth - lOFrame.width) / 2,
            UWClassicLayout.Frame.GargoyleHeadTop + (UWClassicLayout.Frame.GargoyleHeadHeight - lOFrame.height) / 2);
        mOImage.color = new Color(1f, 1f, 1f, Alpha);
        mOImage.transform.SetAsLastSibling();
    }
}
