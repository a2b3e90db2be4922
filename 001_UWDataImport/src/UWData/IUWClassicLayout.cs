using System;
using System.Collections.Generic;
using UWDataImport.Presentation;

namespace UWDataImport.UWData
{
    /// <summary>
    /// Where the two games' classic screens differ: the geometry of their pages and the builders of
    /// their pictures (UWClassicLayout, UWClassicLayoutUw2).
    /// </summary>
    public interface IUWClassicLayout
    {
        UWGame Game { get; }
        UWPaperdollGeometry Paperdoll { get; }
        UWCompassGeometry Compass { get; }
        UWStatsPageGeometry StatsPage { get; }
        UWRuneTabletGeometry RuneTablet { get; }
        UWClassicWideGeometry ClassicWide { get; }
        UWConversationLook Conversation { get; }
        /// <summary>Whether the frame fills the screen's height (else it is black-barred to 4:3).</summary>
        bool FrameIsWholeScreen { get; }
        UWLeatherBuilder.Frame LeatherFrame { get; }
        UWMaskText GargoyleHead { get; }
        UWRectInt RuneHollow { get; }

        /// <summary>The shelf's first rune inside the rune hollow, and the pitch between runes.</summary>
        void RuneHollowRunes(out int piX, out int piY, out int piPitch);

        UWPicture BuildCompassDisc(UWTextures pOTextures, bool pbOutline);
        UWPicture BuildScrollPaper(UWTextures pOTextures, UWPicture pOWideFrame, int piExtra, int piEdgeFrame, int piWiden);
        UWPicture BuildStoneShelf(UWTextures pOTextures, int piWidth);
        UWPicture BuildPaperdollPage(UWTextures pOTextures);
        UWPicture BuildPaperdollMarks(UWTextures pOTextures, List<UWColor32> pOCarve);
        UWPicture BuildPaperdollFigure(UWTextures pOTextures, int piBody, UWPicture pOBody,
            IList<UWPicture> pOArmour, IList<ValueTuple<int, int>> pOAt, out int piOriginX, out int piOriginY);
        UWPicture BuildSlotCircle(UWTextures pOTextures);
        UWPicture BuildSlotRing(UWTextures pOTextures, List<UWColor32> pOCarve);
        UWPicture BuildConversationHeader(UWTextures pOTextures);
        UWPicture BuildConversationParchment(UWTextures pOTextures, int piRows, bool pbKnobRollers, int piWidth);
    }
}
