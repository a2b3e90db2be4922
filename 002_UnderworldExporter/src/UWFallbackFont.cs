using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.TextCore;
using UnityEngine.TextCore.LowLevel;
using UnityEngine.TextCore.Text;
using UWDataImport.UWData;

/// <summary>
/// Supplies the glyphs a language needs beyond the game's own fonts: each of
/// the language's sources (an installed OS family or a file in the game's
/// Languages folder) is built into a TMP font asset, and a missing glyph is
/// cut from its atlas for the game font. The OS families are also added to
/// the names of every followed dynamic font. A source that can't be loaded is
/// reported and left out.
/// </summary>
public sealed class UWFallbackFont : UWDataImport.UWData.IUWGlyphSource
{
    /// <summary>
    /// The Languages folder under the game folder. An empty name gives the folder itself, which the
    /// not-found warning prints.
    /// </summary>
    public static string FileOf( string psName )
    {
        return Path.Combine( UWLanguage.GameFolder, "Languages", psName );
    }

    private UWFallbackFont( List<UWLanguageFont.Source> pOSources )
    {
        foreach ( UWLanguageFont.Source loSource in pOSources )
        {
            mOEntries.Add( new Entry { Source = loSource } );
        }
    }

    public bool TryGetGlyph( UWFont pOFont, int piCode, out UWFont.Glyph pOGlyph )
    {
        pOGlyph = default;
        // Codes above 65535 don't fit the char that fRaster takes, so they are refused here rather
        // than truncated.
        if ( pOFont == null || piCode <= 126 || piCode > 65535 )
        {
            return false; // the font's own table already holds ASCII
        }

        // Sources are tried in list order. The first that yields a glyph wins, so earlier sources
        // take precedence.
        foreach ( Entry loEntry in mOEntries )
        {
            if ( !loEntry.Usable )
            {
                continue;
            }

            // the same cap-height ratio as the file font, so the sprites
            // beside it are cut from it at the size the game's fonts are
            float lfCapRatio = fCapRatio( loEntry );
            // Checked again because fCapRatio's first load can set Usable to false.
            if ( !loEntry.Usable )
            {
                continue; // reported as unusable - the file went missing
            }

            // The raster is built lazily, at whatever size Build asks for, from this entry only.
            if ( UWFallbackGlyphs.Build( pOFont, lfCapRatio,
                    delegate ( int piSize ) { return fRaster( loEntry, (char)piCode, piSize ); },
                    out pOGlyph, piCode ) )
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The cap height over the point size, measured once from the source's
    /// TMP asset; 0.7 when the source can't be loaded or has no cap line.
    /// </summary>
    private float fCapRatio( Entry pOEntry )
    {
        // CapRatio starts at -1, so anything not above zero means it hasn't been measured yet.
        if ( pOEntry.CapRatio > 0f )
        {
            return pOEntry.CapRatio;
        }

        FontAsset loAsset = fAsset( pOEntry, 32 ); // any size: the ratio is size-free
        if ( loAsset == null )
        {
            return 0.7f;
        }

        FaceInfo loInfo = loAsset.faceInfo;
        // For example, pointSize 32 and capLine 22.4 give 0.7. A face with no cap line also caches
        // 0.7, so it isn't measured again.
        pOEntry.CapRatio = loInfo.pointSize > 0f && loInfo.capLine > 0f
            ? loInfo.capLine / loInfo.pointSize : 0.7f;
        return pOEntry.CapRatio;
    }

    /// <summary>The TMP asset of a source at a point size, built once per
    /// size: from the OS family's installed style or from the file in the
    /// Languages folder. A source that can't be loaded is reported once and
    /// set aside.</summary>
    private static FontAsset fAsset( Entry pOEntry, int piSize )
    {
        // A destroyed asset compares equal to null in Unity, so it falls through and is rebuilt.
        if ( pOEntry.Sizes.TryGetValue( piSize, out FontAsset loAsset ) && loAsset != null )
        {
            return loAsset;
        }

        loAsset = null;
        try
        {
            if ( pOEntry.Source.IsOs )
            {
                // The style is looked up once per entry. It stays null while the family isn't
                // installed.
                pOEntry.Style ??= fStyleOf( pOEntry.Source.Name );
                loAsset = pOEntry.Style != null ? FontAsset.CreateFontAsset( pOEntry.Source.Name,
                    pOEntry.Style, piSize, AtlasPadding, RenderMode ) : null;
            }
            else
            {
                string lsPath = FileOf( pOEntry.Source.Name );
                if ( File.Exists( lsPath ) )
                {
                    // TMP's defaults are 1024 px atlases, and it fills one only
                    // as glyphs arrive - 512 is plenty for 96 glyphs at this
                    // size and halves the texture handed to the GPU
                    loAsset = FontAsset.CreateFontAsset( lsPath, 0, piSize, AtlasPadding,
                        RenderMode, AtlasSize, AtlasSize );
                }
            }
        }
        catch ( Exception leException )
        {
            Debug.LogWarning( "UWFallbackFont: " + pOEntry.Source + " could not be loaded: " + leException.Message );
            loAsset = null; // drawing still has the fallback font to show
        }

        if ( loAsset == null )
        {
            // The warning is given only on the first failure. After that the entry stays unusable.
            if ( pOEntry.Usable )
            {
                Debug.LogWarning( "UWFallbackFont: " + pOEntry.Source
                    + ( pOEntry.Source.IsOs ? " is not installed" : " is not in " + FileOf( string.Empty ) )
                    + " - left out" );
            }
            pOEntry.Usable = false;
            return null;
        }

        loAsset.name = "UWFallbackFont " + pOEntry.Source + " " + piSize;
        pOEntry.Sizes[piSize] = loAsset;
        return loAsset;
    }

    /// <summary>
    /// The face style to build an OS family's TMP asset at - the exact name
    /// Unity lists for it. "Regular" when there is one, otherwise the first
    /// style listed.
    /// </summary>
    private static string fStyleOf( string psFamily )
    {
        string[] lsNames = FontEngine.GetSystemFontNames();
        string lsFirst = null;
        if ( lsNames == null )
        {
            return null;
        }

        foreach ( string lsName in lsNames )
        {
            // Unity lists names as "Family - Style". The last " - " splits them, so a family
            // containing " - " still matches. A name with no separator, or one starting with it,
            // is skipped.
            int liDash = lsName.LastIndexOf( " - ", StringComparison.Ordinal );
            if ( liDash <= 0
                || !string.Equals( lsName.Substring( 0, liDash ), psFamily, StringComparison.OrdinalIgnoreCase ) )
            {
                continue;
            }

            string lsStyle = lsName.Substring( liDash + 3 );
            if ( string.Equals( lsStyle, "Regular", StringComparison.OrdinalIgnoreCase ) )
            {
                return lsStyle;
            }
            lsFirst ??= lsStyle;
        }
        return lsFirst;
    }

    /// <summary>
    /// A codepoint from the source's own TMP asset, as a raster for the
    /// splice to cut the UW1 glyph from. TMP doesn't load characters it knows
    /// nothing about - TryAddCharacters is what does, from the source.
    /// </summary>
    private static UWRasterGlyph fRaster( Entry pOEntry, char pcChar, int piSize )
    {
        // There are at most two passes: the cached asset, then one freshly built one.
        for ( int liAttempt = 0; liAttempt < 2; liAttempt++ )
        {
            FontAsset loAsset = fAsset( pOEntry, piSize );
            if ( loAsset == null )
            {
                return default; // the build left the source out
            }

            if ( !loAsset.characterLookupTable.ContainsKey( pcChar ) )
            {
                // Only characters the source actually has are added. An absent one leaves the
                // lookup table unchanged.
                loAsset.TryAddCharacters( pcChar.ToString(), out _, false );
            }

            if ( loAsset.characterLookupTable.TryGetValue( (uint)pcChar, out Character loCharacter )
                && loCharacter != null && loCharacter.glyph != null )
            {
                return fRead( loAsset, loCharacter.glyph );
            }

            // An asset holding no characters at all gains nothing from a rebuild. Neither does a
            // second miss.
            if ( liAttempt > 0 || loAsset.characterLookupTable.Count == 0 )
            {
                break;
            }
            // the glyph didn't land in this asset: drop it and try once more
            // with a fresh one
            pOEntry.Sizes.Remove( piSize );
            fDestroy( loAsset );
        }
        return default;
    }

    private static UWRasterGlyph fRead( FontAsset pOAsset, Glyph pOGlyph )
    {
        GlyphRect loRect = pOGlyph.glyphRect;
        GlyphMetrics loMetrics = pOGlyph.metrics;
        var loRaster = new UWRasterGlyph
        {
            Found = true,
            BearingX = Mathf.RoundToInt( loMetrics.horizontalBearingX ),
            BearingY = Mathf.RoundToInt( loMetrics.horizontalBearingY ),
            Advance = Mathf.RoundToInt( loMetrics.horizontalAdvance ),
        };

        // an atlas that isn't readable (or an empty glyph) gives the spacing
        // only
        Texture2D[] loAtlases = pOAsset.atlasTextures;
        Texture2D loTexture = loAtlases != null && pOGlyph.atlasIndex >= 0 && pOGlyph.atlasIndex < loAtlases.Length
            ? loAtlases[pOGlyph.atlasIndex] : null;
        if ( loRect.width <= 0 || loRect.height <= 0 || loTexture == null || !loTexture.isReadable )
        {
            return loRaster;
        }

        // GetPixels() is bottom-up: the rows are flipped to top-down, and
        // alpha is the glyph's coverage - the raster's >= 0.5 rule (IUWGlyphSource)
        Color[] loPixels = loTexture.GetPixels( loRect.x, loRect.y, loRect.width, loRect.height );
        var loCoverage = new byte[loRect.width * loRect.height];
        for ( int liRow = 0; liRow < loRect.height; liRow++ )
        {
            // Top-down row r reads bottom-up row height-1-r. For a 10-row glyph, row 0 comes from
            // source row 9.
            int liSourceRow = ( loRect.height - 1 - liRow ) * loRect.width;
            for ( int liColumn = 0; liColumn < loRect.width; liColumn++ )
            {
                // Coverage is 1 at alpha 0.5 or more and 0 otherwise. The raster holds no grey
                // levels.
                loCoverage[liRow * loRect.width + liColumn] =
                    (byte)( loPixels[liSourceRow + liColumn].a >= 0.5f ? 1 : 0 );
            }
        }
        loRaster.Width = loRect.width;
        loRaster.Height = loRect.height;
        loRaster.Pixels = loCoverage;
        return loRaster;
    }

    /// <summary>Drops the TMP assets built for each source.</summary>
    private void fRelease()
    {
        foreach ( Entry loEntry in mOEntries )
        {
            foreach ( FontAsset loAsset in loEntry.Sizes.Values )
            {
                fDestroy( loAsset );
            }
            // Cleared so that no destroyed asset is handed out again.
            loEntry.Sizes.Clear();
        }
    }

    /// <summary>Destroys a TMP asset together with its atlas pages.</summary>
    private static void fDestroy( FontAsset pOAsset )
    {
        if ( pOAsset == null )
        {
            return;
        }

        // The atlas textures are separate objects and aren't freed along with the asset.
        foreach ( Texture2D loAtlas in pOAsset.atlasTextures ?? new Texture2D[0] )
        {
            if ( loAtlas != null )
            {
                fDestroyObject( loAtlas );
            }
        }
        fDestroyObject( pOAsset );
    }

    private static void fDestroyObject( UnityEngine.Object pOObject )
    {
        // Destroy is only allowed while playing. In the editor the object has to go at once.
        if ( Application.isPlaying )
        {
            UnityEngine.Object.Destroy( pOObject );
        }
        else
        {
            UnityEngine.Object.DestroyImmediate( pOObject );
        }
    }

    /// <summary>
    /// A diagnostic: what one codepoint's splice raster comes out as - its
    /// box, bearing and advance, and the pixels TMP drew.
    /// </summary>
    public static string DescribeRaster( char pcChar, int piSize )
    {
        if ( msCurrent == null )
        {
            return "no language font";
        }

        foreach ( Entry loEntry in msCurrent.mOEntries )
        {
            if ( !loEntry.Usable )
            {
                continue;
            }

            // This may build the source's asset and add the character to it as a side effect.
            UWRasterGlyph loRaster = fRaster( loEntry, pcChar, piSize );
            if ( !loRaster.Found )
            {
                continue;
            }
            var loText = new System.Text.StringBuilder();
            int liInk = 0;
            loText.Append( loEntry.Source ).Append( " at " ).Append( piSize ).Append( ": " )
                  .Append( loRaster.Width ).Append( 'x' ).Append( loRaster.Height )
                  .Append( ", bearing " ).Append( loRaster.BearingX ).Append( '/' ).Append( loRaster.BearingY )
                  .Append( ", advance " ).Append( loRaster.Advance );
            // A spacing-only raster has null Pixels, so only the header line is printed.
            for ( int liRow = 0; liRow < loRaster.Height && loRaster.Pixels != null; liRow++ )
            {
                loText.Append( '\n' );
                for ( int liColumn = 0; liColumn < loRaster.Width; liColumn++ )
                {
                    bool lbInk = loRaster.Pixels[liRow * loRaster.Width + liColumn] != 0;
                    liInk += lbInk ? 1 : 0;
                    loText.Append( lbInk ? '#' : '.' );
                }
            }
            return liInk + " ink, " + loText;
        }
        return "in none of the language's fonts";
    }

    public static string Describe()
    {
        if ( msCurrent == null )
        {
            return "none";
        }

        var loNames = new List<string>();
        foreach ( Entry loEntry in msCurrent.mOEntries )
        {
            // This can mark a source unusable, so the label below reflects the real load state.
            msCurrent.fCapRatio( loEntry ); // loads the source, so a missing one is marked
            loNames.Add( loEntry.Source + ( loEntry.Usable ? string.Empty : " (not found)" ) );
        }
        return string.Join( ", ", loNames );
    }

    private sealed class Entry
    {
        public UWLanguageFont.Source Source;
        public readonly Dictionary<int, FontAsset> Sizes = new Dictionary<int, FontAsset>();
        public string Style;        // an OS source: the exact style Unity lists
        public bool Usable = true;  // a source that couldn't be loaded, set aside
        public float CapRatio = -1f; // measured from the source, for the splice's size
    }

    const UnityEngine.TextCore.LowLevel.GlyphRenderMode RenderMode
        = GlyphRenderMode.RASTER_HINTED;
    const int AtlasSize = 512;
    const int AtlasPadding = 1;

    private readonly List<Entry> mOEntries = new List<Entry>();

    private static string msSpec = string.Empty;
    private static UWFallbackFont msCurrent;

    /// <summary>
    /// The dynamic fonts followed, each with the family names it had of its
    /// own; the language's OS families are added after them.
    /// </summary>
    private static readonly Dictionary<Font, string[]> msFollowed = new Dictionary<Font, string[]>();
    private static readonly List<string> msOsFamilies = new List<string>();
    private static bool mbQuitHooked;

    /// <summary>
    /// Sets the process's extra glyph source from the language's font
    /// sources, and updates the followed fonts' family names. An unchanged
    /// source list is left alone.
    /// </summary>
    public static void Apply()
    {
        List<UWLanguageFont.Source> lsEntries = UWLanguageFont.Sources;
        // The sources' text forms, joined, are the change test. The same list in a new order
        // counts as a change.
        string lsSpec = string.Join( ", ", lsEntries );
        if ( lsSpec == msSpec )
        {
            return;
        }
        msSpec = lsSpec;

        // The old assets are freed before the new instance replaces them, since nothing else holds
        // them.
        if ( msCurrent != null )
        {
            // the old sources' TMP assets go
            msCurrent.fRelease();
        }
        // With no sources, Fallback becomes null and the game fonts get no extra glyphs.
        msCurrent = lsEntries.Count > 0 ? new UWFallbackFont( lsEntries ) : null;

        // now, before anything is drawn, so the next draw builds the glyphs
        // from the new source
        UWFont.Fallback = msCurrent;

        // the OS families go into every followed font's names
        msOsFamilies.Clear();
        foreach ( UWLanguageFont.Source loSource in lsEntries )
        {
            if ( loSource.IsOs )
            {
                msOsFamilies.Add( loSource.Name );
            }
        }
        // Each followed font gets its own names plus the current families. If there are none, its
        // own names are restored.
        foreach ( KeyValuePair<Font, string[]> loEntry in msFollowed )
        {
            fSetNames( loEntry.Key, loEntry.Value );
        }

        if ( lsEntries.Count > 0 )
        {
            Debug.Log( "UWFallbackFont: the language's fonts " + lsSpec
                + " (classic: in this order; modern: the installed ones "
                + ( msOsFamilies.Count == 0 ? "- none named" : string.Join( ", ", msOsFamilies ) ) + ")" );
        }
    }

    /// <summary>
    /// Adds the language's OS families to a dynamic font's family names, now
    /// and on every later Apply; the font's own names are restored on quit.
    /// </summary>
    public static void Follow( Font pOFont )
    {
        // Only dynamic fonts are followed, since fontNames lists the OS fonts a dynamic font falls
        // back to. A font already followed keeps its first recorded names.
        if ( pOFont == null || !pOFont.dynamic || msFollowed.ContainsKey( pOFont ) )
        {
            return;
        }

        // The names are recorded before any change, so restoring never brings back added families.
        string[] lsOwn = pOFont.fontNames ?? new string[0];
        msFollowed[pOFont] = lsOwn;
        if ( msOsFamilies.Count > 0 )
        {
            fSetNames( pOFont, lsOwn );
        }
        // Hooked once, however many fonts are followed.
        if ( !mbQuitHooked )
        {
            // font assets keep changed names past play mode, so they get
            // their own names back on quit
            Application.quitting += fRestoreNames;
            mbQuitHooked = true;
        }
    }

    private static void fSetNames( Font pOFont, string[] psOwn )
    {
        if ( pOFont == null )
        {
            return;
        }
        if ( msOsFamilies.Count == 0 )
        {
            pOFont.fontNames = psOwn;
            return;
        }

        // Own names come first, so they keep precedence over the added families. Families already
        // present aren't repeated.
        var lsNames = new List<string>( psOwn );
        foreach ( string lsSource in msOsFamilies )
        {
            if ( !lsNames.Contains( lsSource ) )
            {
                lsNames.Add( lsSource );
            }
        }
        pOFont.fontNames = lsNames.ToArray();
    }

    private static void fRestoreNames()
    {
        foreach ( KeyValuePair<Font, string[]> loEntry in msFollowed )
        {
            // Fonts destroyed before quitting compare equal to null and are skipped.
            if ( loEntry.Key != null )
            {
                loEntry.Key.fontNames = loEntry.Value;
            }
        }
    }
}
