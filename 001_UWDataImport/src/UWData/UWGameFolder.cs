using System;
using System.IO;

namespace UWDataImport.UWData
{
    // Each game keeps its data, and what it writes, in its own folder under the root folder.
    public static class UWGameFolder
    {
        public const string Uw1 = "UW1";

        public static string Under(string psRoot, IUWGameProfile pOGame)
        {
            // A null root gives the game folder as a relative path.
            return Path.Combine(psRoot ?? string.Empty, pOGame.GameFolder);
        }

        // Files used to sit in the root folder itself. When the game adopts such files and one is
        // there but not yet in the game's folder, it is moved in. When both exist, the game's
        // folder wins with a warning. When the move fails, the old place is used. Returns the path
        // to use.
        public static string AdoptLegacyFile(string psRoot, IUWGameProfile pOGame, string psFileName,
            Action<string> pFLog, Action<string> pFWarn)
        {
            string sRoot = psRoot ?? string.Empty;
            string sUnder = Under(sRoot, pOGame);
            string sWanted = Path.Combine(sUnder, psFileName);
            string sLegacy = Path.Combine(sRoot, psFileName);
            // Without a file to adopt, the game's path is returned even if nothing exists there
            // yet.
            if (!pOGame.AdoptsLegacyFiles || !File.Exists(sLegacy)) return sWanted;
            if (File.Exists(sWanted))
            {
                if (pFWarn != null) pFWarn(psFileName + " exists twice: " + sWanted + " is used, " + sLegacy + " (from an earlier version) is not - merge or remove it.");
                return sWanted;
            }
            try
            {
                // The folder is created first, since File.Move does not create it.
                Directory.CreateDirectory(sUnder);
                File.Move(sLegacy, sWanted);
                if (pFLog != null) pFLog(psFileName + " moved into the game's folder: " + sWanted);
            }
            catch (Exception oException)
            {
                if (pFWarn != null) pFWarn(psFileName + " not moved into " + sUnder + " (" + oException.Message + "): used from its old place, " + sLegacy + ".");
                // Whatever failed, the file is still in the root folder, so that path is returned.
                return sLegacy;
            }
            return sWanted;
        }
    }
}
