/*
 * Play creates one object, kept across scene loads, that carries a Sequence. Its Start runs a
 * coroutine that stops the game clock and shows each of the two end screens in turn on a
 * full-screen overlay for ScreenSeconds of real time. It then lets the clock go, leaves to the
 * main menu and destroys the object. A screen that cannot be loaded, or every screen when no data
 * path is known, is passed over.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UWDataImport;
using UWDataImport.UWData;

/// <summary>
/// The second game's end: its two end-of-game screens (BYT.ARK), each shown a while over
/// everything, then back to the main menu.
/// </summary>
public static class UWEndingUw2
{
    /// <summary>How long each screen stays.</summary>
    public const float ScreenSeconds = 8f;
    /// <summary>
    /// The hold's name in UWGameClock; Hold and Release must use the same one, or time stays
    /// stopped after the ending.
    /// </summary>
    private const string ClockReason = "ending";
    /// <summary>
    /// Canvases with a lower sorting order draw beneath this overlay.
    /// </summary>
    private const int CanvasOrder = 32000;

    public static void Play()
    {
        GameObject lOObject = new GameObject("Ending");
        Object.DontDestroyOnLoad(lOObject);
        lOObject.AddComponent<Sequence>();
    }

    /// <summary>Runs the screens one after the other, then leaves the game.</summary>
    private sealed class Sequence : MonoBehaviour
    {
        private RawImage mOImage;

        private void Start()
        {
            StartCoroutine(fRun());
        }

        private IEnumerator fRun()
        {
            UWGameClock.Hold(ClockReason);
            DataImport lOData = UWScene.LevelLoader != null ? UWScene.LevelLoader.UWDataImporter : null;
            string lsPath = lOData != null ? lOData.DataPath : null;
            foreach (UWScreensUw2.ScreenEnum leScreen in new[] { UWScreensUw2.ScreenEnum.EndOfGame, UWScreensUw2.ScreenEnum.EndOfGameSecond })
            {
                UWPicture lOPicture = lsPath != null ? UWScreensUw2.Screen(lsPath, leScreen) : null;
                // A screen the archive lacks is passed over.
                if (lOPicture == null)
                {
                    continue;
                }

                fShow(lOPicture);
                // A real-time wait, since the clock hold sets Time.timeScale to 0 and a scaled
                // wait would never end.
                yield return new WaitForSecondsRealtime(ScreenSeconds);
            }

            // The hold goes before the menu, so time runs again there.
            UWGameClock.Release(ClockReason);
            UWGameStart.LeaveToMainMenu();
            Destroy(gameObject);
        }

        private void fShow(UWPicture pOPicture)
        {
            // The canvas and image are built for the first screen shown and reused for the next.
            if (mOImage == null)
            {
                Canvas lOCanvas = gameObject.AddComponent<Canvas>();
                lOCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
                lOCanvas.sortingOrder = CanvasOrder;
                GameObject lOImageObject = new GameObject("Screen");
                lOImageObject.transform.SetParent(transform, false);
                mOImage = lOImageObject.AddComponent<RawImage>();
                RectTransform lORect = mOImage.rectTransform;
                // Anchors at 0 and 1 with zero offsets stretch the image over the whole screen.
                lORect.anchorMin = Vector2.zero;
                lORect.anchorMax = Vector2.one;
                lORect.offsetMin = Vector2.zero;
                lORect.offsetMax = Vector2.zero;
            }

            int liWidth = UWScreensUw2.ScreenWidth;
            int liHeight = UWScreensUw2.ScreenHeight;
            Color32[] lOPixels = new Color32[liWidth * liHeight];
            // The picture's first row is the top; the texture's is the bottom.
            for (int liY = 0; liY < liHeight; liY++)
            {
                for (int liX = 0; liX < liWidth; liX++)
                {
                    UWColor32 lOColour = pOPicture.Pixels[liY * liWidth + liX];
                    // Rows are flipped: with a picture 4 rows tall, row 0 lands in texture row 3.
                    lOPixels[(liHeight - 1 - liY) * liWidth + liX] = new Color32(lOColour.R, lOColour.G, lOColour.B, lOColour.A);
                }
            }

            Texture2D lOTexture = new Texture2D(liWidth, liHeight, TextureFormat.RGBA32, false);
            // No mipmaps and point filtering keep the stretched pixels sharp.
            lOTexture.filterMode = FilterMode.Point;
            lOTexture.SetPixels32(lOPixels);
            lOTexture.Apply();
            mOImage.texture = lOTexture;
        }
    }
}
