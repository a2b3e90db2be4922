/*
 * Gathers the HUD art builders behind one static class: every Build, Compose, Free, mask and
 * helper method hands its arguments unchanged to another class and returns that class's result.
 * Most methods call a fixed builder class directly. The two conversation methods instead ask
 * UWGameProfiles.LayoutOf for a layout chosen from the textures at call time. Beside these methods
 * the class publishes layout figures as constants, and as static readonly rectangles that are read
 * from the builders when the class's static fields initialize. The class keeps no mutable state of
 * its own.
 */
using System.Collections.Generic;
using UWDataImport.UWData;

namespace UWDataImport.Presentation;

/// <summary>
/// HUD artwork made whole: the entry points and layout figures of the HUD builders.
/// </summary>
public static class UWHudArt
{
    // ==================================================================
    //  Leather
    // ==================================================================

    public const int LeatherLeft = 4;
    /// <summary>
    /// The leather figures are C# constants, so their values are compiled into any code that reads
    /// them, and other assemblies see a change only once they are rebuilt.
    /// </summary>
    public const int LeatherRight = 3;
    public const int LeatherTop = 3;
    public const int LeatherBottom = 4;

    /// <summary>
    /// StripClosedWidth is also the default for BuildHeadingStrip's piClosedWidth. A default like
    /// this is baked in at each call site, so every call that leaves the argument out picks up the
    /// new value once it is recompiled.
    /// </summary>
    public const int StripHeight = 24;
    public const int StripClosedWidth = 44;
    public const int StripMinOpenHalf = 46;
    public const int BrandMargin = 6;
    public const int BrandTop = 3;
    public const int BrandWidth = 24;
    public const int EyesLeftInBrand = 2;
    public const int EyesTopInBrand = 3;

    /// <summary>
    /// Forwards straight to UWLeatherBuilder.Build. Any checks on width, height or variant belong
    /// to the builder; none are made here.
    /// </summary>
    public static UWPicture BuildLeather(UWTextures pOTextures, int piWidth, int piHeight, int piVariant = 0)
    {
        return UWLeatherBuilder.Build(pOTextures, piWidth, piHeight, piVariant);
    }

    public static UWPicture BuildLeatherTab(UWTextures pOTextures, int piWidth, int piHeight)
    {
        return UWLeatherBuilder.BuildTab(pOTextures, piWidth, piHeight);
    }

    /// <summary>
    /// BrandLeft and BrandCentredLeft take only integers and no textures, so they can be evaluated
    /// before any art is loaded.
    /// </summary>
    public static int BrandLeft(int piWidth, int piOpenHalf)
    {
        return UWLeatherBuilder.BrandLeft(piWidth, piOpenHalf);
    }

    public static int BrandCentredLeft(int piWidth)
    {
        return UWLeatherBuilder.BrandCentredLeft(piWidth);
    }

    public static UWPicture BuildHeadingStrip(UWTextures pOTextures, int piWidth, int piOpenHalf, int piClosedWidth = StripClosedWidth)
    {
        return UWLeatherBuilder.BuildHeadingStrip(pOTextures, piWidth, piOpenHalf, piClosedWidth);
    }

    /// <summary>
    /// This is the second way to build the heading strip. It takes a brand column directly, instead
    /// of the open half and closed width that BuildHeadingStrip passes on.
    /// </summary>
    public static UWPicture BuildHeadingStripWithBrandAt(UWTextures pOTextures, int piWidth, int piBrandLeft)
    {
        return UWLeatherBuilder.BuildHeadingStripWithBrandAt(pOTextures, piWidth, piBrandLeft);
    }

    // ==================================================================
    //  Torch slots
    // ==================================================================

    public const int SlotSize = 17;

    public static UWPicture BuildSlotCircle(UWTextures pOTextures)
    {
        return UWSlotBuilder.BuildCircle(pOTextures);
    }

    /// <returns>
    ///   The slot frame. <paramref name="pOCarve"/> is handed on to the slot builder.
    /// </returns>
    public static UWPicture BuildSlotRing(UWTextures pOTextures, List<UWColor32>? pOCarve = null)
    {
        // pOCarve defaults to null and is passed on as it is; UWSlotBuilder decides what a missing
        // carve list means.
        return UWSlotBuilder.BuildRing(pOTextures, pOCarve);
    }


    // ==================================================================
    //  Page freeing
    // ==================================================================

    public static UWPicture FreeOnPage(UWTextures pOTextures, UWPicture pOBody, int piMainX, int piMainY, bool pbLargestOnly = true)
    {
        // pbLargestOnly defaults to true. pOBody, piMainX and piMainY reach UWPageFreer.Free
        // untouched.
        return UWPageFreer.Free(pOTextures, pOBody, piMainX, piMainY, pbLargestOnly);
    }

    // ==================================================================
    //  Paperdoll
    // ==================================================================

    public const int PaperdollPageWidth = 86;
    public const int PaperdollShift = 2;
    public const int PaperdollBodyX = 260;
    public const int PaperdollBodyY = 11;

    /// <summary>
    /// Read once from UWPaperdollBuilder when UWHudArt's static fields are initialized.
    /// </summary>
    public static readonly UWRectInt PaperdollPage = UWPaperdollBuilder.PaperdollPage;

    public static UWPicture BuildPaperdollPage(UWTextures pOTextures)
    {
        return UWPaperdollBuilder.BuildPage(pOTextures);
    }

    /// <summary>
    /// The column mapping is done entirely by UWPaperdollBuilder.PageColumnToMain; no arithmetic
    /// happens here.
    /// </summary>
    public static int PageColumnToMain(int piColumn)
    {
        return UWPaperdollBuilder.PageColumnToMain(piColumn);
    }

    public static UWPicture BuildPaperdollMarks(UWTextures pOTextures, List<UWColor32>? pOCarve = null)
    {
        return UWPaperdollBuilder.BuildMarks(pOTextures, pOCarve);
    }

    /// <param name="piBody">The body strip to draw.</param>
    /// <param name="pOAt">Where each armour picture lands.</param>
    /// <param name="piOriginX"/>
    /// <param name="piOriginY">The figure's origin.</param>
    public static UWPicture? ComposePaperdoll(UWTextures pOTextures,
        int piBody, IList<UWPicture> pOArmour, IList<(int x, int y)> pOAt,
        out int piOriginX, out int piOriginY)
    {
        // Returns null whenever UWPaperdollBuilder.BuildFigure does. The builder must assign both
        // out origins before it returns normally, as C# requires of out parameters.
        return UWPaperdollBuilder.BuildFigure(pOTextures, piBody, pOArmour, pOAt, out piOriginX, out piOriginY);
    }

    // ==================================================================
    //  The shelf's shade
    // ==================================================================

    public static UWPicture BuildShelf(UWTextures pOTextures, out UWShelfBuilder.ShelfLayout pOLayout, bool pbGemApart = false)
    {
        // The layout comes back through an out parameter of UWShelfBuilder's own ShelfLayout type,
        // filled by the same build call, so the picture and its layout always arrive together.
        return UWShelfBuilder.Build(pOTextures, out pOLayout, pbGemApart);
    }

    /// <summary>
    /// The three mask methods return flat bool arrays with no width or height attached, so the
    /// caller must know the shape the builder used.
    /// </summary>
    public static bool[] BuildFlaskMask(UWFlasks pOFlasks)
    {
        return UWShelfBuilder.BuildFlaskMask(pOFlasks);
    }

    public static bool[] BuildFreeFlaskMask(UWFlasks pOFlasks)
    {
        return UWShelfBuilder.BuildFreeFlaskMask(pOFlasks);
    }

    public static bool[] BuildGemMask(UWPowerGem pOGem)
    {
        return UWShelfBuilder.BuildGemMask(pOGem);
    }

    // ==================================================================
    //  The heading strip's gem stand
    // ==================================================================

    public const int GemStandX = 1;
    /// <summary>
    /// GemStandX and GemStandY are fixed published figures. They are separate from the piGemX and
    /// piGemY that BuildGemStand reports through its out parameters.
    /// </summary>
    public const int GemStandY = 139;

    /// <summary>
    /// Where the core paints the hand gem on the head's paper, and the stand that
    /// goes with it.
    /// </summary>
    public static UWPicture BuildGemStand(UWTextures pOTextures, out int piGemX, out int piGemY)
    {
        return UWFrameCutBuilder.BuildGemStand(pOTextures, out piGemX, out piGemY);
    }

    // ==================================================================
    //  The heading strip's rune hollow
    // ==================================================================

    public const int RuneHollowX = 173;
    /// <summary>
    /// The rune hollow figures are only published here. BuildRuneHollow itself takes just the
    /// textures and the outline flag.
    /// </summary>
    public const int RuneHollowY = 136;
    public const int RuneHollowRuneX = 3;
    public const int RuneHollowRuneY = 2;
    public const int RuneHollowPitch = 15;

    /// <summary>
    /// Where the core paints the spell rune on the head's paper, and the
    /// hollow that goes with it.
    /// </summary>
    public static UWPicture BuildRuneHollow(UWTextures pOTextures, bool pbOutline)
    {
        return UWFrameCutBuilder.BuildRuneHollow(pOTextures, pbOutline);
    }

    // ==================================================================
    //  The ledger's stone shelf
    // ==================================================================

    public const int StoneShelfMinWidth = 24;

    /// <summary>
    /// The book ledger's own stone shelf, in one width.
    /// </summary>
    public static UWPicture BuildStoneShelf(UWTextures pOTextures, int piWidth)
    {
        // piWidth is passed through as given. Any enforcement of StoneShelfMinWidth is left to
        // UWStoneShelfBuilder.
        return UWStoneShelfBuilder.Build(pOTextures, piWidth);
    }

    // ==================================================================
    //  The camera's wide-screen frame
    // ==================================================================

    public const int ClassicWideCameraLeft = 50;

    public const int ClassicWideCameraRight = 226;

    public const int ClassicWideScrollTop = 168;

    public const int ClassicWideCameraTop = 17;

    public const int ClassicWideCameraBottom = 138;
    public const int ClassicWideTopRows = 19;

    public const int ClassicWideLedgeTop = 128;

    /// <summary>
    /// ClassicWideShiftX and ClassicWideCut take only integers, so they can be evaluated per point
    /// without building the frame.
    /// </summary>
    public static int ClassicWideShiftX(int piX, int piY, int piExtra) => UWClassicWideBuilder.ClassicWideShiftX(piX, piY, piExtra);

    /// <summary>Row <paramref name="piRow"/>'s cut. See <see cref="UWClassicWideBuilder.ClassicWideCut"/>.</summary>
    public static int ClassicWideCut(int piRow, int piWhich) => UWClassicWideBuilder.ClassicWideCut(piRow, piWhich);

    /// <summary>
    /// The top of the Classic-Wide frame. See <see cref="UWClassicWideBuilder"/>.
    /// </summary>
    public static UWClassicWideBuilder.ClassicWideFrame BuildClassicWideFrame(UWTextures pOTextures, int piExtra)
    {
        // Returns UWClassicWideBuilder's ClassicWideFrame type rather than a UWPicture. The
        // piExtra taken here is the same kind of argument that ClassicWideShiftX takes.
        return UWClassicWideBuilder.Build(pOTextures, piExtra);
    }

    /// <summary>
    /// Read once from UWClassicWideBuilder during static initialization, like PaperdollPage.
    /// </summary>
    public static readonly UWRectInt ClassicWideHole = UWClassicWideBuilder.ClassicWideHole;

    // ==================================================================
    //  Conversation panel: paper header + parchment
    // ==================================================================

    public static UWPicture BuildConversationHeader(UWTextures pOTextures)
    {
        // Unlike the other builders, conversation art is routed through
        // UWGameProfiles.LayoutOf(pOTextures), so the layout chosen for these textures decides
        // which header is drawn.
        return UWGameProfiles.LayoutOf(pOTextures).BuildConversationHeader(pOTextures);
    }

    /// <param name="piWidth">The printed text's pixel width, or -1 for the parchment's figure.</param>
    public static UWPicture BuildConversationParchment(UWTextures pOTextures, int piRows, bool pbKnobRollers = false, int piWidth = -1)
    {
        // piWidth defaults to -1. piRows, pbKnobRollers and piWidth all pass unchanged to the
        // selected layout's BuildConversationParchment.
        return UWGameProfiles.LayoutOf(pOTextures).BuildConversationParchment(pOTextures, piRows, pbKnobRollers, piWidth);
    }

    /// <summary>
    /// These two rectangles come straight from UWConversationArtBuilder, not from the layout that
    /// LayoutOf selects. Being static readonly, they stay the same whatever textures are loaded.
    /// </summary>
    public static readonly UWRectInt ConversationHeader = UWConversationArtBuilder.ConversationHeader;
    public static readonly UWRectInt ConversationParchment = UWConversationArtBuilder.ConversationParchment;

    // ==================================================================
    //  Outline
    // ==================================================================

    public static UWPicture PadAndOutline(UWPicture pOPicture, bool pbOutline) => UWConversationArtBuilder.PadAndOutline(pOPicture, pbOutline);

    // ==================================================================
    //  Compass disc
    // ==================================================================

    public static UWPicture BuildCompassDisc(UWTextures pOTextures, bool pbOutline)
    {
        return UWCompassDiscBuilder.Build(pOTextures, pbOutline);
    }

    /// <summary>
    /// Answers for a single point and takes no picture or textures.
    /// </summary>
    public static int CompassDiscArrowAt(int piX, int piY) => UWCompassDiscBuilder.CompassDiscArrowAt(piX, piY);

    public const int CompassDiscX = 106;
    public const int CompassDiscY = 131;

    /// <summary>
    /// Takes a bare pixel array plus its width and height rather than a UWPicture, and returns a
    /// flat bool array.
    /// </summary>
    public static bool[] CompassCrossMask(UWColor32[] pyPixels, int piWidth, int piHeight) => UWCompassDiscBuilder.CompassCrossMask(pyPixels, piWidth, piHeight);

    // ==================================================================
    //  Compass lock
    // ==================================================================

    public static bool CompassTipKeeps(UWColor32 pOPixel) => UWCompassDiscBuilder.CompassTipKeeps(pOPixel);
}
