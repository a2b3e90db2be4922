using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UWDataImport.UWData;

/// <summary>
/// What the help window keeps with a save game, beside the game's own files: the player's own
/// notes, the knowledge journal, and the bags the modern interface had open (as item paths, bag
/// numbers and item ids). It is written into the slot with every save (SaveTo) and read back when
/// a game begins from that slot (Follow, each time the scene starts).
/// </summary>
public static class UWHelpNotes
{
    /// <summary>The file in the save slot.</summary>
    public const string FileName = "NOTES.TXT";

    private const string NotesSection = "[notes]";
    private const string KnowledgeSection = "[knowledge]";
    private const string BagsSection = "[bags]";

    /// <summary>The player's own notes.</summary>
    public static string Text { get; set; } = string.Empty;

    /// <summary>Counts the loads, so the open bags are rebuilt once per load.</summary>
    public static int LoadCount { get; private set; }

    public static string[] OpenBagPaths { get; set; } = new string[0];
    public static int[] OpenBagNumbers { get; set; } = new int[0];
    public static int[] OpenBagIds { get; set; } = new int[0];

    /// <summary>The id saved at this place; -1 when there is none.</summary>
    public static int IdAt(int[] paIds, int piAt)
    {
        return paIds != null && piAt >= 0 && piAt < paIds.Length ? paIds[piAt] : -1;
    }

    /// <summary>Whether the thing a path led to is not the one saved there (its id differs).</summary>
    public static bool IsStale(UWObject pOFound, int piSavedId)
    {
        return pOFound == null || (piSavedId >= 0 && pOFound.ID != piSavedId);
    }

    /// <summary>
    /// Takes up what the game begins with: the slot's notes when it begins from a save, nothing
    /// for a new character or none.
    /// </summary>
    public static void Follow()
    {
        if (UWGameStart.StartedFrom == UWGameStart.KindEnum.Save && !string.IsNullOrEmpty(UWGameStart.SavePath))
        {
            Load(UWGameStart.SavePath);
        }
        else
        {
            fClear();
            UWKnowledge.Current = new UWKnowledge();
            LoadCount++;
        }
    }

    /// <summary>Reads the slot's notes; a slot without them starts the journal afresh.</summary>
    public static void Load(string psSlot)
    {
        fClear();
        List<string> lOKnowledge = new List<string>();
        string lsFile = Path.Combine(psSlot ?? string.Empty, FileName);
        if (File.Exists(lsFile))
        {
            fRead(File.ReadAllLines(lsFile), lOKnowledge);
        }
        UWKnowledge.Current = lOKnowledge.Count > 0 ? UWKnowledge.Import(lOKnowledge.ToArray()) : new UWKnowledge();
        LoadCount++;
    }

    /// <summary>Writes the notes into a save slot.</summary>
    public static void SaveTo(string psSlot)
    {
        if (string.IsNullOrEmpty(psSlot)) return;
        StringBuilder lOText = new StringBuilder();
        lOText.Append(NotesSection).Append('\n');
        foreach (string lsLine in (Text ?? string.Empty).Replace("\r", string.Empty).Split('\n'))
        {
            // A line starting with '[' is kept from reading as a section by a leading blank.
            lOText.Append(lsLine.StartsWith("[", StringComparison.Ordinal) || lsLine.StartsWith(" ", StringComparison.Ordinal) ? " " + lsLine : lsLine).Append('\n');
        }
        lOText.Append(KnowledgeSection).Append('\n');
        if (UWKnowledge.Current != null)
        {
            foreach (string lsLine in UWKnowledge.Current.Export()) lOText.Append(lsLine).Append('\n');
        }
        lOText.Append(BagsSection).Append('\n');
        for (int i = 0; OpenBagPaths != null && i < OpenBagPaths.Length; i++)
        {
            lOText.Append(OpenBagPaths[i]).Append('|').Append(IdAt(OpenBagNumbers, i)).Append('|').Append(IdAt(OpenBagIds, i)).Append('\n');
        }
        Directory.CreateDirectory(psSlot);
        File.WriteAllText(Path.Combine(psSlot, FileName), lOText.ToString());
    }

    private static void fRead(string[] psLines, List<string> pOKnowledge)
    {
        List<string> lONotes = new List<string>();
        List<string> lOPaths = new List<string>();
        List<int> lONumbers = new List<int>();
        List<int> lOIds = new List<int>();
        string lsSection = null;
        foreach (string lsLine in psLines)
        {
            if (lsLine == NotesSection || lsLine == KnowledgeSection || lsLine == BagsSection)
            {
                lsSection = lsLine;
                continue;
            }
            if (lsSection == NotesSection)
            {
                lONotes.Add(lsLine.StartsWith(" ", StringComparison.Ordinal) ? lsLine.Substring(1) : lsLine);
            }
            else if (lsSection == KnowledgeSection)
            {
                pOKnowledge.Add(lsLine);
            }
            else if (lsSection == BagsSection)
            {
                string[] lsParts = lsLine.Split('|');
                // A line that does not read as path, number and id is left out.
                if (lsParts.Length != 3 || lsParts[0].Length == 0
                    || !int.TryParse(lsParts[1], out int liNumber) || !int.TryParse(lsParts[2], out int liId)) continue;
                lOPaths.Add(lsParts[0]);
                lONumbers.Add(liNumber);
                lOIds.Add(liId);
            }
        }
        Text = string.Join("\n", lONotes);
        OpenBagPaths = lOPaths.ToArray();
        OpenBagNumbers = lONumbers.ToArray();
        OpenBagIds = lOIds.ToArray();
    }

    private static void fClear()
    {
        Text = string.Empty;
        OpenBagPaths = new string[0];
        OpenBagNumbers = new int[0];
        OpenBagIds = new int[0];
    }
}
