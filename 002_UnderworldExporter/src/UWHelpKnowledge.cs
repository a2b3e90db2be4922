/*
 * Turns a knowledge entry's source into a localised line saying how the player learned it. Talk
 * sources are split further by who spoke.
 */
using UWDataImport.UWData;
using static UWDataImport.UWData.UWKnowledge;
public static class UWHelpKnowledge
{
    public static string SourceText(Entry pOEntry)
    {
        switch (pOEntry.Source)
        {
            case SourceEnum.Book:
                return UWText.T("help.knowledge.from_book");
            case SourceEnum.Writing:
                return UWText.T("help.knowledge.from_writing");
            case SourceEnum.Talk:
                // The door is checked in both spellings before the named case, so it never shows
                // as a named speaker.
                if (pOEntry.Who == "door" || pOEntry.Who == "Door")
                {
                    return UWText.T("help.knowledge.from_door");
                }
                // A null or empty speaker falls back to the generic talk line.
                if (!string.IsNullOrEmpty(pOEntry.Who))
                {
                    return UWText.F("help.knowledge.from_named", pOEntry.Who);
                }
                return UWText.T("help.knowledge.from_talk");
            case SourceEnum.Chant:
                return UWText.T("help.knowledge.from_chant");
            case SourceEnum.Cast:
                return UWText.T("help.knowledge.from_cast");
            // Any other source gives an empty string, which callers still pass to Line.
            default:
                return string.Empty;
        }
    }
}
