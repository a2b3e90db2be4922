using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UWDataImport.UWData;

/// <summary>
/// The pictures of the language that is running, read as loose PNGs from that
/// language's folder.
///
/// A language with no folder of these, or an empty one, has none of them, and
/// the pictures the game reads from its own files are used instead.
/// </summary>
public sealed class UWPictureFiles : IUWPictureFiles
{
    private readonly string msFolder;
    /// <summary>
    /// Ordinal and case-insensitive, so "A.PNG" and "a.png" count as the same name.
    /// </summary>
    private readonly HashSet<string> mONames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    private UWPictureFiles(string psFolder)
    {
        msFolder = psFolder;
        // Top-level PNG names only, listed once; files added later are not seen by Has.
        foreach (string sPath in Directory.GetFiles(psFolder, "*.png"))
        {
            mONames.Add(Path.GetFileName(sPath));
        }
    }

    /// <summary>The folder a language's pictures are read from, whether or not it exists.</summary>
    public static string FolderOf(string psCode)
    {
        return Path.Combine(UWLanguage.GameFolder, "Languages", psCode, "pictures");
    }

    /// <summary>Point the converter at a language's pictures, or at none of them.</summary>
    public static void Apply(string psCode)
    {
        // A folder that cannot be listed leaves no pictures rather than the
        // last language's.
        UWPictureFiles OFiles = null;
        try
        {
            // A null, empty or unknown code gives no folder, and so no pictures.
            string sFolder = string.IsNullOrEmpty(psCode) || !UWLanguage.IsCode(psCode)
                ? null : UWPictureFiles.FolderOf(psCode);
            if (sFolder != null && Directory.Exists(sFolder))
            {
                OFiles = new UWPictureFiles(sFolder);
            }
        }
        catch (Exception OEx)
        {
            Debug.LogWarning("UWPictureFiles: the pictures of " + psCode
                + " could not be listed: " + OEx.Message);
        }

        // An empty folder is no pictures at all.
        if (OFiles != null && OFiles.mONames.Count == 0)
        {
            OFiles = null;
        }

        // Set even to null; this is what clears the previous language's pictures.
        UWDataImport.UWData.UWPictureWords.Files = OFiles;
        if (OFiles != null)
        {
            Debug.Log("UWPictureFiles: " + OFiles.mONames.Count + " pictures of "
                + psCode + " from " + OFiles.msFolder);
        }
    }

    public bool Has(string psFileName)
    {
        return mONames.Contains(psFileName);
    }

    public bool TryRead(string psFileName,
                        out int piWidth,
                        out int piHeight,
                        out UWColor32[] pyPixels)
    {
        piWidth = 0;
        piHeight = 0;
        pyPixels = null;

        // The size is only a start; LoadImage replaces it with the image's own.
        Texture2D OTexture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
        try
        {
            // false keeps the texture readable, which GetPixels32 needs.
            if (!ImageConversion.LoadImage(OTexture, File.ReadAllBytes(Path.Combine(msFolder, psFileName)), false))
            {
                return false;
            }
            piWidth = OTexture.width;
            piHeight = OTexture.height;

            Color32[] cColors = OTexture.GetPixels32();
            pyPixels = new UWColor32[cColors.Length];

            // Unity's rows run from the bottom, and the converter's from the
            // top.
            for (int iY = 0; iY < piHeight; iY++)
            {
                // For a 3-wide, 4-high image, output row 0 reads from offset (4-1-0)*3 = 9,
                // Unity's top row.
                int iSource = (piHeight - 1 - iY) * piWidth;
                for (int iX = 0; iX < piWidth; iX++)
                {
                    Color32 OColor = cColors[iSource + iX];
                    pyPixels[iY * piWidth + iX] = new UWColor32(
                        OColor.r, OColor.g, OColor.b, OColor.a);
                }
            }
            return true;
        }
        catch (Exception OEx)
        {
            Debug.LogWarning("UWPictureFiles: " + psFileName + " could not be read: " + OEx.Message);
            return false;
        }
        finally
        {
            // Runs on every path, so the temporary texture is freed on success, failure or
            // exception.
            UnityEngine.Object.Destroy(OTexture);
        }
    }
}
