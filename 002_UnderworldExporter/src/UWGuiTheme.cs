using UnityEngine;
using UWDataImport.Presentation;
using UWDataImport.UWData;

// The window colours and ground pictures, taken from the engine-neutral Presentation
// themes (UWWindowTheme, UWThemeColour, UWThemeGround) chosen in the user's settings.
// The palette is read once and kept until the option changes. The ground pictures are
// made the first time they are wanted rather than at start-up.
public static class UWGuiTheme
{
    /// <summary>
    /// This must stay above msPalettes. Static initializers run in textual order, and fPalettes
    /// reuses Plain, so moving it lower would put null into the Plain slot.
    /// </summary>
    public static readonly Palette Plain = new Palette(UWWindowThemes.Plain);

    /// <summary>
    /// There is one Palette per theme, in the same order as UWWindowThemes.All, so an index into
    /// All also indexes this array.
    /// </summary>
    private static readonly Palette[] msPalettes = fPalettes();
    /// <summary>
    /// Indexed like UWWindowThemes.All. Each slot stays null until PicturesOf first builds that
    /// theme's stone.
    /// </summary>
    private static readonly GroundPictures[] msPictures = new GroundPictures[UWWindowThemes.All.Length];

    private static Palette msCurrent;
    private static bool mbGroundKnown;
    private static UWWindowBackgroundEnum meGround;

    private static Palette[] fPalettes()
    {
        Palette[] laPalettes = new Palette[UWWindowThemes.All.Length];
        for (int liTheme = 0; liTheme < laPalettes.Length; liTheme++)
            laPalettes[liTheme] = UWWindowThemes.All[liTheme] == UWWindowThemes.Plain ? Plain : new Palette(UWWindowThemes.All[liTheme]);
        return laPalettes;
    }

    public static Palette Current
    {
        get
        {
            // The theme from the settings must be an element of All. Otherwise IndexOf gives -1
            // and the array lookup throws.
            if (msCurrent == null)
                msCurrent = msPalettes[System.Array.IndexOf(UWWindowThemes.All, UWWindowThemes.Get(UWUserSettings.WindowTheme))];
            return msCurrent;
        }
    }

    // What is behind the card, read from the setting the first time it is wanted after the
    // option was last changed.
    public static UWWindowBackgroundEnum Ground
    {
        get
        {
            // The setting is read once, then cached until Changed clears the flag.
            if (!mbGroundKnown)
            {
                meGround     = UWUserSettings.WindowBackground;
                mbGroundKnown = true;
            }
            return meGround;
        }
    }

    // The option changed: the palette and the ground are read again the next time they
    // are wanted.
    public static void Changed()
    {
        // Only the palette and ground are reset. Built ground pictures in msPictures are kept,
        // since they belong to a theme, not to the current choice.
        msCurrent      = null;
        mbGroundKnown  = false;
    }

    /// <summary>
    /// Each of these goes through Current, so a read after Changed already sees the new theme.
    /// </summary>
    public static Color Background     => Current.Background;
    public static Color Bar            => Current.Bar;
    public static Color Panel          => Current.Panel;
    public static Color Hover          => Current.Hover;
    public static Color ButtonHover    => Current.ButtonHover;
    public static Color Separator      => Current.Separator;
    public static Color Text           => Current.Text;
    public static Color DimText        => Current.DimText;
    public static Color Accent         => Current.Accent;
    public static string AccentHex     => Current.AccentHex;
    public static Color Overlay        => Current.Overlay;
    public static Color ReadingShade   => Current.ReadingShade;
    public static Color Error          => Current.Error;

    // The pictures of one theme's stone, or null for a theme without stone.
    // They are made once per theme and live to the end of the session.
    public static GroundPictures PicturesOf(Palette pOPalette)
    {
        UWStoneLook loStone = pOPalette.Theme.Stone;
        if (loStone == null)
            return null;

        // Same rule as Current: the palette's theme must be one of All, or the index is -1.
        int liTheme = System.Array.IndexOf(UWWindowThemes.All, pOPalette.Theme);
        GroundPictures loPictures = msPictures[liTheme];
        // If any of the four is null, the whole set is rebuilt. This includes a texture Unity has
        // destroyed, because Unity's == treats a destroyed object as null.
        if (loPictures != null && loPictures.Gradient != null && loPictures.Clouds != null && loPictures.Light != null && loPictures.Grain != null)
            return loPictures;

        // Texture names look like "UWGuiTheme <id> clouds", which keeps each theme's textures
        // apart when listed.
        string lsId = "UWGuiTheme " + pOPalette.Theme.Id + " ";
        loPictures = new GroundPictures
        {
            // Linear, edge-clamped: the strip's ends are not wrapped into each other.
            Gradient = fUpload(UWThemeGround.Gradient(loStone, 256), FilterMode.Bilinear, TextureWrapMode.Clamp, lsId + "gradient"),
            Clouds   = fUpload(UWThemeGround.Clouds(loStone, 512), FilterMode.Bilinear, TextureWrapMode.Repeat, lsId + "clouds"),
            Light    = fUpload(UWThemeGround.Light(loStone, 128),    FilterMode.Bilinear, TextureWrapMode.Clamp,  lsId + "light"),
            // Point, and repeating: a grain that smeared between its pixels would not be a grain.
            Grain    = fUpload(UWThemeGround.Grain(loStone, 128),   FilterMode.Point,    TextureWrapMode.Repeat, lsId + "grain")
        };
        // The cache is replaced only after all four textures exist, so a set is never stored half
        // built.
        msPictures[liTheme] = loPictures;
        return loPictures;
    }

    private static Texture2D fUpload(UWPicture pOPicture, FilterMode peFilter, TextureWrapMode peWrap, string psName)
    {
        // Pixels are uploaded as opaque with no palette. The picture's own size is passed both to
        // the pixel conversion and to the texture.
        return UWTextureFactory.Upload(UWUploadPixels.FromColours(pOPicture.Pixels, pOPicture.Width, pOPicture.Height, null,
            UWUploadPixels.TransparentEnum.Keep), pOPicture.Width, pOPicture.Height, peFilter, peWrap, psName, false);
    }

    /// <summary>
    /// ReferenceHeight is a float, so the division does not truncate. A 1080-pixel-high screen
    /// gives 1080 / 720 = 1.5, and a 720-pixel one gives 1.
    /// </summary>
    public static float Scale => Screen.height / ReferenceHeight;

    public static Color LetterGridHint => Current.LetterGridHint;

    // Type sizes and paddings used throughout the startup flow.
    public const int SetupHeadingSize    = 20;
    public const int SetupTextSize       = 16;
    public const int SetupHintSize       = 15;
    public const int SetupBigTitleSize   = 40;
    public const int SetupListPadding    = 10;
    public const int SetupFieldPadding   = 8;

    // Type sizes and paddings used by the reader's content and the list and details panes.
    public const int HelpTextSize           = 15;
    public const int HelpDimSize            = 13;
    public const int HelpHeadingSize        = 20;
    // A sub-heading sits between the body text and the heading in size.
    public const int HelpSubHeadingSize     = 16;
    public const int HelpSubHeadingMarginTop    = 6;   // breathing room above a sub-heading
    public const int HelpSubHeadingMarginBottom = 2;   // and just below it, before the grouped content
    public const int HelpTabSize            = 14;
    public const int HelpFoldoutSize        = 13;
    public const int HelpFoldoutPaddingX    = 10;
    public const int HelpFoldoutPaddingY    = 6;
    public const int HelpArrowSize          = 28;
    public const int HelpNotesPadding       = 8;
    // A little room between a document's icon and its title.
    public const int HelpIconMarginRight    = 3;

    // Type sizes used by the layout-editor window, kept small since it's a debug tool.
    public const int LayoutEditorTextSize  = 15;
    public const int LayoutEditorTitleSize = 16;
    public const int LayoutEditorHintSize  = 13;

    // Type sizes used by the in-game menu (UWGameMenuOverlay).
    public const int GameMenuTitleSize     = 22;
    public const int GameMenuTextSize      = 15;
    public const int GameMenuButtonSize    = 16;

    // Letter picker window (UWLetterGridWindow).
    public const int LetterGridKeySize     = 20;
    public const int LetterGridHintSize    = 14;


    // The reference window height the scale is measured against.
    public const float ReferenceHeight = 720f;

    // One theme's colours, converted once for Unity.
    public sealed class Palette
    {
        public readonly UWWindowTheme Theme;
        public readonly Color Background;
        public readonly Color Bar;
        public readonly Color Panel;
        public readonly Color Hover;
        public readonly Color ButtonHover;
        public readonly Color Separator;
        public readonly Color Text;
        public readonly Color DimText;
        public readonly Color Accent;
        public readonly string AccentHex;
        public readonly Color Overlay;
        public readonly Color ReadingShade;
        public readonly Color Error;
        public readonly Color Thumb;
        public readonly Color Focus;
        public readonly Color FocusGlow;
        public readonly Color LetterGridPanel;
        public readonly Color LetterGridKey;
        public readonly Color LetterGridFocus;
        public readonly Color LetterGridHint;
        public readonly Color EdgeLight;
        public readonly Color EdgeShadow;

        public Palette(UWWindowTheme pOTheme)
        {
            Theme           = pOTheme;
            Background      = fColour(pOTheme.Background);
            Bar             = fColour(pOTheme.Bar);
            Panel           = fColour(pOTheme.Panel);
            Hover           = fColour(pOTheme.Hover);
            ButtonHover     = fColour(pOTheme.ButtonHover);
            Separator       = fColour(pOTheme.Separator);
            Text            = fColour(pOTheme.Text);
            DimText         = fColour(pOTheme.DimText);
            Accent          = fColour(pOTheme.Accent);
            AccentHex       = pOTheme.AccentHex;
            Overlay         = fColour(pOTheme.Overlay);
            ReadingShade    = fColour(pOTheme.ReadingShade);
            Error           = fColour(pOTheme.Error);
            Thumb           = fColour(pOTheme.Thumb);
            Focus           = fColour(pOTheme.Focus);
            FocusGlow       = fColour(pOTheme.FocusGlow);
            LetterGridPanel = fColour(pOTheme.LetterGridPanel);
            LetterGridKey   = fColour(pOTheme.LetterGridKey);
            LetterGridFocus = fColour(pOTheme.LetterGridFocus);
            LetterGridHint  = fColour(pOTheme.LetterGridHint);
            EdgeLight       = fColour(pOTheme.EdgeLight);
            EdgeShadow      = fColour(pOTheme.EdgeShadow);
        }

        /// <summary>
        /// This comes straight from the theme, so carving cannot differ between palettes built from
        /// the same theme.
        /// </summary>
        public bool IsCarved => Theme.IsCarved;

        public Color GroundColour(UWWindowGroundEnum peGround)
        {
            switch (peGround)
            {
                case UWWindowGroundEnum.Bar:
                    return Bar;
                case UWWindowGroundEnum.Overlay:
                    return Overlay;
                case UWWindowGroundEnum.Background:
                    return Background;
                case UWWindowGroundEnum.LetterGrid:
                    return LetterGridPanel;
                // Any other ground value, including ones added later, falls back to Panel.
                default:
                    return Panel;
            }
        }

        private static Color fColour(UWThemeColour pOColour)
        {
            // The channels are passed through unchanged, with no conversion between colour spaces.
            return new Color(pOColour.R, pOColour.G, pOColour.B, pOColour.A);
        }
    }

    // The textures one stone ground is drawn from.
    public sealed class GroundPictures
    {
        public Texture2D Gradient;
        public Texture2D Clouds;
        public Texture2D Light;
        public Texture2D Grain;
    }
}
