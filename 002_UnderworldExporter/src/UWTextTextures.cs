/*
 * Caches rendered text as GPU textures keyed by font and content, so repeated requests for the
 * same lines share one texture. Acquire normalises the input, builds a key with fKey, reuses or
 * creates a Handle, renders it through fDraw on first use, and counts references. Release moves a
 * handle with no references onto an idle list and destroys the oldest idle textures once more than
 * IdleKept are waiting. Slot wraps one on-screen label, so a frame that repeats its text costs
 * only a Matches check.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UWDataImport.Presentation;
using UWDataImport.UWData;

public static class UWTextTextures
{
  /// <summary>
  /// Largest number of unreferenced handles kept before the oldest is destroyed.
  /// </summary>
  private const int IdleKept = 32;

  public sealed class Handle
  {
    internal readonly UWFont mOFont;
    internal readonly string[] mlsLines;
    internal readonly Color32[] myColours;
    internal readonly int miWidth;
    internal readonly UWTextRaster.ColoursEnum meColours;
    internal readonly bool mbCentred;
    internal readonly FilterMode meFilter;
    internal readonly bool mbCursor;
    /// <summary>
    /// Dictionary key for this handle, kept so that eviction can remove it from msHandles.
    /// </summary>
    internal readonly (UWFont, string) mOKey;
    /// <summary>
    /// Number of outstanding Acquire calls not yet released; zero means the handle sits on the idle
    /// list.
    /// </summary>
    internal int miRefs;

    public Texture2D Texture { get; internal set; }
    // Per-line colours as the rasteriser resolved them.
    public List<Color32> LineColours { get; } = new List<Color32>();
    public System.Collections.Generic.IReadOnlyList<string> Lines { get { return this.mlsLines; } }

    internal Handle(UWFont pOFont, string[] plsLines, Color32[] pyColours, int piWidth,
                    UWTextRaster.ColoursEnum peColours, bool pbCentred, FilterMode peFilter,
                    bool pbCursor, (UWFont, string) pOKey)
    {
      this.mOFont    = pOFont;
      this.mlsLines  = plsLines;
      this.myColours = pyColours;
      this.miWidth   = piWidth;
      this.meColours = peColours;
      this.mbCentred = pbCentred;
      this.meFilter  = peFilter;
      this.mbCursor  = pbCursor;
      this.mOKey     = pOKey;
    }

    /// <summary>True if this handle is for the same text / shape / colour / filter.</summary>
    public bool Matches(UWFont pOFont, System.Collections.Generic.IReadOnlyList<string> pOLines, int piWidth,
                        Color32[] pyColours, UWTextRaster.ColoursEnum peColours, bool pbCentred,
                        FilterMode peFilter, bool pbCursor)
    {
      // Scalar settings are compared first, because they are the cheapest way to reject a
      // mismatch.
      if (this.mOFont != pOFont || this.miWidth != piWidth || this.meColours != peColours
        || this.mbCentred != pbCentred || this.meFilter != peFilter || this.mbCursor != pbCursor)
        return false;
      if (pOLines == null || pOLines.Count != this.mlsLines.Length)
        return false;
      // A null palette counts as length zero, matching the empty array Acquire stores for null.
      int iPalette = pyColours != null ? pyColours.Length : 0;
      if (iPalette != this.myColours.Length)
        return false;
      for (int i = 0; i < this.myColours.Length; i++)
      {
        Color32 o = this.myColours[i], c = pyColours[i];
        if (o.r != c.r || o.g != c.g || o.b != c.b || o.a != c.a)
          return false;
      }
      // Null incoming lines compare as empty strings, as Acquire stored them.
      for (int i = 0; i < this.mlsLines.Length; i++)
        if (!string.Equals(this.mlsLines[i], pOLines[i] ?? string.Empty))
          return false;
      return true;
    }
  }

  /// <summary>
  /// Realise <paramref name="pOLines"/> at width <paramref name="piWidth"/> in <paramref name="pOFont"/> and
  /// return a cached <see cref="Handle"/> with one more reference; null if it cannot be realised.
  /// </summary>
  public static Handle Acquire(UWFont pOFont, IReadOnlyList<string> pOLines, int piWidth, Color32[] pyColours,
                               UWTextRaster.ColoursEnum peColours, bool pbCentred, FilterMode peFilter,
                               bool pbCursor = false)
  {
    if (pOFont == null || !pOFont.IsLoaded || pOLines == null || pOLines.Count == 0 || piWidth <= 0)
      return null;

    // Lines are copied with nulls replaced by empty strings, and the palette is cloned, so later
    // changes by the caller cannot alter a cached handle.
    string[] lsL = new string[pOLines.Count];
    for (int i = 0; i < lsL.Length; i++)
      lsL[i] = pOLines[i] ?? string.Empty;
    Color32[] yC = pyColours != null ? (Color32[])pyColours.Clone() : new Color32[0];

    var oKey = (pOFont, fKey(lsL, piWidth, yC, peColours, pbCentred, peFilter, pbCursor));
    if (!msHandles.TryGetValue(oKey, out Handle oHandle))
    {
      oHandle = new Handle(pOFont, lsL, yC, piWidth, peColours, pbCentred, peFilter, pbCursor, oKey);
      msHandles[oKey] = oHandle;
    }
    // Only a newly created handle lacks a texture, because evicted handles also leave msHandles.
    // On a failed render the handle is removed from both collections, so nothing keeps a handle
    // that has no texture.
    if (oHandle.Texture == null && !fDraw(oHandle))
    {
      msHandles.Remove(oKey);
      msIdle.Remove(oHandle);
      return null;
    }

    // A handle re-acquired from zero references leaves the idle list, so it cannot be evicted
    // while in use.
    if (oHandle.miRefs == 0)
      msIdle.Remove(oHandle);
    oHandle.miRefs++;
    return oHandle;
  }

  /// <summary>
  /// Every idle handle is also in msHandles, so the difference counts handles with at least one
  /// reference.
  /// </summary>
  public static int HeldCount { get { return msHandles.Count - msIdle.Count; } }
  public static int IdleCount { get { return msIdle.Count; } }

  /// <summary>Release one reference. At zero the handle stays cached (up to <see cref="IdleKept"/>).</summary>
  public static void Release(Handle pOHandle)
  {
    // A null handle, or one already at zero references, is ignored, so a second release cannot
    // drive the count negative.
    if (pOHandle == null || pOHandle.miRefs <= 0)
      return;
    pOHandle.miRefs--;
    if (pOHandle.miRefs > 0)
      return;

    msIdle.Add(pOHandle);
    // msIdle is in the order handles became idle, so index 0 is the one idle longest and is
    // destroyed first.
    while (msIdle.Count > IdleKept)
    {
      Handle oOld = msIdle[0];
      msIdle.RemoveAt(0);
      msHandles.Remove(oOld.mOKey);
      if (oOld.Texture != null) UnityEngine.Object.Destroy(oOld.Texture);
      oOld.Texture = null;
    }
  }

  /// <summary>
  /// One label per on-screen element with a content-keyed texture behind it. Acquire each frame; a new
  /// texture only when the content changed.
  /// </summary>
  public sealed class Slot
  {
    public Handle Current { get; private set; }

    /// <summary>
    /// Point the slot at the given text; release whatever it held before. Returns the (possibly cached)
    /// handle, or null if it cannot be realised. <paramref name="pbChanged"/> is set when the content
    /// actually changed. A frame that asks for the same text it already has is free.
    /// </summary>
    public Handle Set(UWFont pOFont, IReadOnlyList<string> pOLines, int piWidth, Color32[] pyColours,
                      UWTextRaster.ColoursEnum peColours, bool pbCentred, FilterMode peFilter,
                      bool pbCursor, out bool pbChanged)
    {
      if (Current != null && Current.Texture != null
        && Current.Matches(pOFont, pOLines, piWidth, pyColours, peColours, pbCentred, peFilter, pbCursor))
      {
        pbChanged = false;
        return Current;
      }

      // The new handle is acquired before the old one is released. When both are the same handle,
      // the count never drops to zero, so the handle is not queued as idle in between.
      Handle oNew = Acquire(pOFont, pOLines, piWidth, pyColours, peColours, pbCentred, peFilter, pbCursor);
      UWTextTextures.Release(Current);
      Current   = oNew;
      pbChanged = true;
      return oNew;
    }

    public void Release()
    {
      UWTextTextures.Release(Current);
      Current = null;
    }
  }

  // ── Internals ──────────────────────────────────────────────────────────────

  private static bool fDraw(Handle pOHandle)
  {
    // The palette is converted to the rasteriser's own colour type. LineColours is refilled only
    // after a successful render.
    UWColor32[] ayPalette = new UWColor32[pOHandle.myColours.Length];
    for (int i = 0; i < ayPalette.Length; i++)
    {
      Color32 c = pOHandle.myColours[i];
      ayPalette[i] = new UWColor32(c.r, c.g, c.b, c.a);
    }

    var lyLineColours = new System.Collections.Generic.List<UWColor32>();
    // A null picture from the rasteriser makes Acquire discard the handle and return null.
    UWPicture oPic = UWTextRaster.Render(pOHandle.mOFont, pOHandle.mlsLines, pOHandle.miWidth, ayPalette,
                                          pOHandle.meColours, pOHandle.mbCentred, pOHandle.mbCursor,
                                          lyLineColours);
    if (oPic == null)
      return false;

    // The texture uses clamp wrapping and the handle's filter mode, and is named after the first
    // line. Acquire ensures there is at least one line.
    pOHandle.Texture = UWTextureFactory.Upload(
      UWUploadPixels.FromColours(oPic.Pixels, oPic.Width, oPic.Height, UWColourVision.Filter, UWUploadPixels.TransparentEnum.Clear), oPic.Width, oPic.Height,
      pOHandle.meFilter, TextureWrapMode.Clamp, "UWTextTextures " + pOHandle.mlsLines[0]);
    pOHandle.LineColours.Clear();
    foreach (UWColor32 c in lyLineColours)
      pOHandle.LineColours.Add(new Color32(c.R, c.G, c.B, c.A));
    return true;
  }

  private static string fKey(string[] plsLines, int piWidth, Color32[] pyColours, UWTextRaster.ColoursEnum peColours,
                             bool pbCentred, FilterMode peFilter, bool pbCursor)
  {
    var sb = new StringBuilder();
    // With width 120, colours value 1, centred, filter value 1 and no cursor, the key starts
    // "120|1C1-|", then UWFont.FallbackVersion and "|".
    sb.Append(piWidth).Append('|').Append((int)peColours)
      .Append(pbCentred ? 'C' : 'L').Append((int)peFilter).Append(pbCursor ? 'I' : '-')
      .Append('|').Append(UWFont.FallbackVersion).Append('|');

    // Each colour packs into eight hex digits, so r=255, g=0, b=0, a=255 gives "FF0000FF,".
    foreach (Color32 c in pyColours)
      sb.Append((c.r << 24 | c.g << 16 | c.b << 8 | c.a).ToString("X8")).Append(',');

    // The line count, plus a '\0' before each line, keeps ["a|b"] and ["a","b"] from producing the
    // same key.
    sb.Append('|').Append(plsLines.Length);
    foreach (string s in plsLines)
      sb.Append('\0').Append(s);

    return sb.ToString();
  }

  /// <summary>
  /// Maps (font, content key) to every live handle, whether it is held or idle.
  /// </summary>
  private static readonly Dictionary<(UWFont, string), Handle> msHandles = new Dictionary<(UWFont, string), Handle>();
  private static readonly List<Handle> msIdle = new List<Handle>();
}
