using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;
using UWDataImport.Install;
using UWDataImport.UWData;

/// <summary>
/// The game's printed documents for the help window's Manual tab: found beside the game
/// (UWGameDocuments), one open at a time, its pages drawn to textures at the size asked for by
/// the PDF renderer pdfium (its C library, named pdfium, beside the program or installed).
/// </summary>
public static class UWManual
{
    // A few pages at their last drawn size; turning back and forth redraws nothing.
    private const int PagesKept = 6;
    // pdfium's render flags: annotations, and LCD-free text for a texture.
    private const int RenderAnnotations = 0x01;

    private static List<UWGameDocuments.Document> msDocuments;
    private static string msDocumentsFor;
    private static IntPtr mpDocument = IntPtr.Zero;
    private static string msOpenPath;
    private static bool mbLibraryReady;
    private static readonly List<(int Page, int Width, int Height, Texture2D Picture)> msPages =
        new List<(int Page, int Width, int Height, Texture2D Picture)>();

    /// <summary>The document chosen, an index into Documents.</summary>
    public static int Selected { get; private set; }

    /// <summary>Why the chosen document cannot be shown; null when it can.</summary>
    public static string Problem { get; private set; }

    /// <summary>The documents of the game being played, found once for its data folder.</summary>
    public static IReadOnlyList<UWGameDocuments.Document> Documents
    {
        get
        {
            UWGameData loData = UWGameSession.Current.Data;
            string lsFor = loData != null ? loData.DataPath : string.Empty;
            if (msDocuments == null || msDocumentsFor != lsFor)
            {
                fClose();
                msDocumentsFor = lsFor;
                msDocuments = UWGameDocuments.Find(fFolders(lsFor), loData != null ? loData.Profile : UWGameSwitch.Chosen());
                Selected = 0;
            }
            return msDocuments;
        }
    }

    // The installations chosen, the game's folder (the data folder's parent), the one above it,
    // and the program's.
    private static List<string> fFolders(string psDataPath)
    {
        List<string> loFolders = new List<string>();
        foreach (string lsInstallation in new[] { UWUserSettings.GogInstallPath, UWUserSettings.GogInstallPathUw2 })
        {
            if (!string.IsNullOrEmpty(lsInstallation) && !loFolders.Contains(lsInstallation)) loFolders.Add(lsInstallation);
        }
        string lsGame = string.IsNullOrEmpty(psDataPath) ? null
            : Path.GetDirectoryName(psDataPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
        if (!string.IsNullOrEmpty(lsGame))
        {
            loFolders.Add(lsGame);
            string lsAbove = Path.GetDirectoryName(lsGame);
            if (!string.IsNullOrEmpty(lsAbove)) loFolders.Add(lsAbove);
        }
        loFolders.Add(UWLanguage.GameFolder);
        return loFolders;
    }

    /// <summary>Chooses another document; it opens on the next EnsureOpen.</summary>
    public static void Select(int piIndex)
    {
        if (piIndex < 0 || piIndex >= Documents.Count || piIndex == Selected) return;
        fClose();
        Selected = piIndex;
    }

    /// <summary>Opens the chosen document when it is not open; false with Problem set when it cannot be.</summary>
    public static bool EnsureOpen()
    {
        IReadOnlyList<UWGameDocuments.Document> loDocuments = Documents;
        if (loDocuments.Count == 0)
        {
            Problem = UWText.F("help.manual.not_found", UWGameDocuments.GogManualName);
            return false;
        }
        string lsPath = loDocuments[Math.Min(Selected, loDocuments.Count - 1)].Path;
        if (mpDocument != IntPtr.Zero && msOpenPath == lsPath) return true;
        fClose();
        try
        {
            if (!mbLibraryReady)
            {
                FPDF_InitLibrary();
                mbLibraryReady = true;
            }
            mpDocument = FPDF_LoadDocument(lsPath, null);
        }
        catch (Exception lOEx) when (lOEx is DllNotFoundException || lOEx is EntryPointNotFoundException || lOEx is BadImageFormatException)
        {
            Debug.LogWarning("UWManual: the PDF renderer pdfium could not be loaded: " + lOEx.Message);
            Problem = UWText.T("help.manual.unavailable");
            return false;
        }
        if (mpDocument == IntPtr.Zero)
        {
            Problem = UWText.F("help.manual.not_opened", Path.GetFileName(lsPath) + " (pdfium error " + FPDF_GetLastError() + ")");
            return false;
        }
        msOpenPath = lsPath;
        Problem = null;
        return true;
    }

    public static int PageCount => mpDocument != IntPtr.Zero ? FPDF_GetPageCount(mpDocument) : 0;

    /// <summary>A page's size in points; zero for no page.</summary>
    public static Vector2 GetPageSize(int piPage)
    {
        if (mpDocument == IntPtr.Zero || piPage < 0 || piPage >= PageCount) return Vector2.zero;
        return FPDF_GetPageSizeByIndex(mpDocument, piPage, out double lfWidth, out double lfHeight) != 0
            ? new Vector2((float)lfWidth, (float)lfHeight) : Vector2.zero;
    }

    /// <summary>A page drawn at a size in pixels, on white; null when it cannot be drawn.</summary>
    public static Texture2D GetPage(int piPage, int piWidth, int piHeight)
    {
        if (mpDocument == IntPtr.Zero || piPage < 0 || piPage >= PageCount || piWidth <= 0 || piHeight <= 0) return null;
        foreach (var loKept in msPages)
        {
            if (loKept.Page == piPage && loKept.Width == piWidth && loKept.Height == piHeight && loKept.Picture != null) return loKept.Picture;
        }
        IntPtr lpPage = FPDF_LoadPage(mpDocument, piPage);
        if (lpPage == IntPtr.Zero) return null;
        IntPtr lpBitmap = FPDFBitmap_Create(piWidth, piHeight, 0);
        try
        {
            if (lpBitmap == IntPtr.Zero) return null;
            FPDFBitmap_FillRect(lpBitmap, 0, 0, piWidth, piHeight, 0xFFFFFFFF);
            FPDF_RenderPageBitmap(lpBitmap, lpPage, 0, 0, piWidth, piHeight, 0, RenderAnnotations);
            int liStride = FPDFBitmap_GetStride(lpBitmap);
            byte[] lyPixels = new byte[liStride * piHeight];
            Marshal.Copy(FPDFBitmap_GetBuffer(lpBitmap), lyPixels, 0, lyPixels.Length);
            // pdfium writes BGRA rows from the top; the texture's rows run from the bottom.
            Color32[] loColours = new Color32[piWidth * piHeight];
            for (int liY = 0; liY < piHeight; liY++)
            {
                int liRow = liY * liStride;
                int liTo = (piHeight - 1 - liY) * piWidth;
                for (int liX = 0; liX < piWidth; liX++)
                {
                    int liAt = liRow + liX * 4;
                    loColours[liTo + liX] = new Color32(lyPixels[liAt + 2], lyPixels[liAt + 1], lyPixels[liAt], 255);
                }
            }
            Texture2D loPicture = new Texture2D(piWidth, piHeight, TextureFormat.RGBA32, false) { filterMode = FilterMode.Bilinear, name = "Manual page " + (piPage + 1) };
            loPicture.SetPixels32(loColours);
            loPicture.Apply(false);
            msPages.Add((piPage, piWidth, piHeight, loPicture));
            while (msPages.Count > PagesKept)
            {
                if (msPages[0].Picture != null) UnityEngine.Object.Destroy(msPages[0].Picture);
                msPages.RemoveAt(0);
            }
            return loPicture;
        }
        finally
        {
            if (lpBitmap != IntPtr.Zero) FPDFBitmap_Destroy(lpBitmap);
            FPDF_ClosePage(lpPage);
        }
    }

    private static void fClose()
    {
        foreach (var loKept in msPages)
        {
            if (loKept.Picture != null) UnityEngine.Object.Destroy(loKept.Picture);
        }
        msPages.Clear();
        if (mpDocument != IntPtr.Zero) FPDF_CloseDocument(mpDocument);
        mpDocument = IntPtr.Zero;
        msOpenPath = null;
    }

    // pdfium's C interface (fpdfview.h); the path is UTF-8 on every platform.
    private const string Pdfium = "pdfium";
    [DllImport(Pdfium)] private static extern void FPDF_InitLibrary();
    [DllImport(Pdfium)] private static extern IntPtr FPDF_LoadDocument([MarshalAs(UnmanagedType.LPUTF8Str)] string psPath, string psPassword);
    [DllImport(Pdfium)] private static extern void FPDF_CloseDocument(IntPtr ppDocument);
    [DllImport(Pdfium)] private static extern uint FPDF_GetLastError();
    [DllImport(Pdfium)] private static extern int FPDF_GetPageCount(IntPtr ppDocument);
    [DllImport(Pdfium)] private static extern int FPDF_GetPageSizeByIndex(IntPtr ppDocument, int piPage, out double pfWidth, out double pfHeight);
    [DllImport(Pdfium)] private static extern IntPtr FPDF_LoadPage(IntPtr ppDocument, int piPage);
    [DllImport(Pdfium)] private static extern void FPDF_ClosePage(IntPtr ppPage);
    [DllImport(Pdfium)] private static extern IntPtr FPDFBitmap_Create(int piWidth, int piHeight, int piAlpha);
    [DllImport(Pdfium)] private static extern int FPDFBitmap_FillRect(IntPtr ppBitmap, int piLeft, int piTop, int piWidth, int piHeight, uint pnColour);
    [DllImport(Pdfium)] private static extern void FPDF_RenderPageBitmap(IntPtr ppBitmap, IntPtr ppPage, int piStartX, int piStartY, int piSizeX, int piSizeY, int piRotate, int piFlags);
    [DllImport(Pdfium)] private static extern IntPtr FPDFBitmap_GetBuffer(IntPtr ppBitmap);
    [DllImport(Pdfium)] private static extern int FPDFBitmap_GetStride(IntPtr ppBitmap);
    [DllImport(Pdfium)] private static extern void FPDFBitmap_Destroy(IntPtr ppBitmap);
}
