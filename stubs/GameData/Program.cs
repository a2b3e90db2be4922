// A stand-in for the game's data. The original game's data folders are not part of the project and
// cannot be had, so this program writes small ones of its own, in the formats the project's readers
// read: for each game a game folder (its executable, DATA, SOUND, CUTS, CRIT, the second game's disc
// image) and a save folder (SAVE1), with plain pictures, stand-in texts and two small levels. Nothing
// in it is the original's.
using System;
using System.IO;

namespace GameData
{
    /// <summary>
    /// dotnet run --project stubs/GameData -- FOLDER [--settings]: writes FOLDER/UW1 and FOLDER/UW2;
    /// with --settings the user's settings.json is pointed at them as well.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] paArgs)
        {
            if (paArgs.Length < 1 || paArgs[0].StartsWith("-", StringComparison.Ordinal))
            {
                Console.WriteLine("usage: GameData FOLDER [--settings]");
                return 2;
            }
            string lsFolder = Path.GetFullPath(paArgs[0]);
            StandInData.Folders lOFolders = StandInData.Write(lsFolder);
            Console.WriteLine("first game:  " + lOFolders.Uw1 + " (save " + lOFolders.Uw1Save + ")");
            Console.WriteLine("second game: " + lOFolders.Uw2 + " (save " + lOFolders.Uw2Save + ")");
            if (Array.IndexOf(paArgs, "--settings") > 0)
            {
                UWUserSettings.GogInstallPath = lOFolders.Uw1;
                UWUserSettings.GogInstallPathUw2 = lOFolders.Uw2;
                UWUserSettings.Save();
                Console.WriteLine("settings:    " + UWUserSettings.FilePath);
            }
            return 0;
        }
    }
}
