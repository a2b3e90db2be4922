using System;
using System.IO;
using UWDataImport.UWData;
using UnityEngine;

/// <summary>
/// Path is worked out on first use. After that only MakePortable changes it during the run.
/// </summary>
public static class UWUserFolder
{
    /// <summary>The marker file beside the program that makes the build portable.</summary>
    public const string MarkerName = "portable.txt";

    /// <summary>The folder beside the program that keeps the portable data.</summary>
    public const string PortableFolderName = "UserData";

    /// <summary>The command line argument that asks for a portable build.</summary>
    public const string PortableArgument = "-portable";

    private static string msPath;

    /// <summary>Where this build keeps its settings, its extracted game data and its mods:
    /// the folder UserData beside the program when the program is portable, and
    /// Application.persistentDataPath when it is not.</summary>
    public static string Path
    {
        get
        {
            if (msPath == null)
            {
                fResolve();
            }

            return msPath;
        }
    }

    /// <summary>Whether this build keeps its data in the folder UserData beside the program.</summary>
    public static bool IsPortable { get; private set; }

    /// <summary>Why the portable folder could not be used, or null.</summary>
    public static string Problem { get; private set; }

    /// <summary>The folder the program is in - null in the editor.</summary>
    public static string ProgramFolder
    {
        get
        {
            // The parent of Application.dataPath is taken as the program folder.
            return Application.isEditor ? null : System.IO.Path.GetDirectoryName(Application.dataPath);
        }
    }

    /// <summary>The folder used instead of the normal user folder when the program is
    /// portable: UserData beside the program.</summary>
    public static string PortableFolder
    {
        get
        {
            string lsProgram = ProgramFolder;

            return lsProgram != null ? System.IO.Path.Combine(lsProgram, PortableFolderName) : null;
        }
    }

    /// <summary>Whether the marker file, the portable folder or the command line asks for a
    /// portable build.</summary>
    public static bool WantsPortable
    {
        get
        {
            string lsProgram = ProgramFolder;

            if (lsProgram == null)
            {
                return false;
            }

            // The UserData folder alone is enough, so deleting only the marker keeps the build
            // portable.
            if (File.Exists(System.IO.Path.Combine(lsProgram, MarkerName)) || Directory.Exists(PortableFolder))
            {
                return true;
            }

            foreach (string lsArgument in Environment.GetCommandLineArgs())
            {
                // Matched case-insensitively, so -Portable counts too.
                if (string.Equals(lsArgument, PortableArgument, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }
    }

    private static void fResolve()
    {
        // The defaults come first, so every early return and every failure below leaves the normal
        // folder in use.
        msPath = Application.persistentDataPath;
        IsPortable = false;
        Problem = null;

        if (!WantsPortable)
        {
            return;
        }

        string lsPortable = PortableFolder;
        // Taken before CreateDirectory; afterwards the folder always exists and nothing would be
        // copied.
        bool lbNew = !Directory.Exists(lsPortable);

        try
        {
            // The test is a file that is written and deleted: writing in the folder is what the
            // game wants to do, so that is what is tried.
            Directory.CreateDirectory(lsPortable);

            string lsProbe = System.IO.Path.Combine(lsPortable, ".write-probe");

            File.WriteAllText(lsProbe, "ok");
            File.Delete(lsProbe);

            msPath = lsPortable;
            IsPortable = true;
        }
        catch (Exception lOException) when (lOException is IOException or UnauthorizedAccessException)
        {
            // A failure at any of the three steps keeps persistentDataPath, with Problem set.
            Problem = lOException.Message;
            Debug.LogWarning("[Portable] " + lsPortable + " cannot be written (" + lOException.Message + ") - using " + msPath);

            return;
        }

        // On a first start in a new portable folder the files of the normal user folder are
        // copied over.
        if (lbNew)
        {
            try
            {
                fCopyUserFiles(Application.persistentDataPath, lsPortable);

                Debug.Log("[Portable] first start in " + lsPortable + ": the files of " + Application.persistentDataPath + " copied over");
            }
            catch (Exception lOException) when (lOException is IOException or UnauthorizedAccessException)
            {
                Debug.LogWarning("[Portable] copying the files of " + Application.persistentDataPath + " failed (" + lOException.Message + ")");
            }
        }
    }

    /// <summary>Copies settings.json, graphics.json, the folder of every game, and the MT32 and
    /// Mods folders from one user folder to another; a file already in the target is not
    /// written over.</summary>
    private static void fCopyUserFiles(string psSource, string psTarget)
    {
        // Nothing is copied when the source is missing or is the target itself, compared by full
        // path and ignoring case.
        if (string.IsNullOrEmpty(psSource) || !Directory.Exists(psSource) || string.Equals(System.IO.Path.GetFullPath(psSource), System.IO.Path.GetFullPath(psTarget), StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        foreach (string lsFile in new[] { "settings.json", "graphics.json" })
        {
            string lsFrom = System.IO.Path.Combine(psSource, lsFile);
            string lsTo = System.IO.Path.Combine(psTarget, lsFile);

            // A file already in the target is never written over.
            if (File.Exists(lsFrom) && !File.Exists(lsTo))
            {
                File.Copy(lsFrom, lsTo);
            }
        }

        foreach (IUWGameProfile lOProfile in UWGameProfiles.All)
        {
            fCopyFolder(System.IO.Path.Combine(psSource, lOProfile.GameFolder), System.IO.Path.Combine(psTarget, lOProfile.GameFolder));
        }

        foreach (string lsOther in new[] { "MT32", "Mods" })
        {
            fCopyFolder(System.IO.Path.Combine(psSource, lsOther), System.IO.Path.Combine(psTarget, lsOther));
        }
    }

    public static string Combine(string psName)
    {
        return System.IO.Path.Combine(Path, psName);
    }

    /// <summary>How a path goes into the files of the user folder: relative to the program folder
    /// when this build is portable and the path is on the program's drive; the path exactly as it
    /// is otherwise.</summary>
    public static string StorePath(string psPath)
    {
        string lsProgram = ProgramFolder;

        // Only rooted paths in a portable build are changed. With the program in D:\Games\UW,
        // D:\Data\UW1 is stored as ..\..\Data\UW1, and a path on C: stays as it is.
        if (!IsPortable || string.IsNullOrEmpty(psPath) || lsProgram == null || !System.IO.Path.IsPathRooted(psPath))
        {
            return psPath;
        }

        try
        {
            string lsFull = System.IO.Path.GetFullPath(psPath);

            return !string.Equals(System.IO.Path.GetPathRoot(lsFull), System.IO.Path.GetPathRoot(lsProgram), StringComparison.OrdinalIgnoreCase)
                ? psPath
                : System.IO.Path.GetRelativePath(lsProgram, lsFull);
        }
        catch (Exception lOException) when (lOException is ArgumentException or NotSupportedException or System.IO.PathTooLongException)
        {
            return psPath;
        }
    }

    /// <summary>What a path in the files of the user folder points at: relative to the program
    /// folder, not to the working folder.</summary>
    public static string ResolvePath(string psPath)
    {
        string lsProgram = ProgramFolder;

        if (lsProgram == null || string.IsNullOrEmpty(psPath))
        {
            return psPath;
        }

        try
        {
            // Relative paths are resolved against the program folder. ..\..\Data\UW1 with the
            // program in D:\Games\UW gives D:\Data\UW1. In the editor every path comes back as it
            // is.
            return System.IO.Path.IsPathRooted(psPath) ? psPath : System.IO.Path.GetFullPath(System.IO.Path.Combine(lsProgram, psPath));
        }
        catch (Exception lOException) when (lOException is ArgumentException or NotSupportedException or System.IO.PathTooLongException)
        {
            return psPath;
        }
    }

    /// <summary>Makes the folder UserData beside the running program the user folder, copies the
    /// current user files into it and writes the marker that says so. Null when everything is
    /// done, the words of the failure otherwise.</summary>
    public static string MakePortable()
    {
        string lsProgram = ProgramFolder;

        if (lsProgram == null)
        {
            return "not in the editor";
        }

        string lsPortable = PortableFolder;
        // Read before anything changes, so the files come from the folder in use now.
        string lsCurrent = Path;

        try
        {
            Directory.CreateDirectory(lsPortable);

            // The marker is written before the copy. If the copy throws, the marker and the folder
            // stay, so the next start is portable even though this call returned the error.
            File.WriteAllText(System.IO.Path.Combine(lsProgram, MarkerName), "Underworld Revisited keeps its settings, its extracted game data and the mods in the folder\n" + PortableFolderName + " beside the program while this file OR that folder is here.\n\nTo go back to the normal user folder, delete this file and the folder " + PortableFolderName + " - or, to keep\nyour settings, first copy what is in " + PortableFolderName + " to the normal folder:\n\n    " + Application.persistentDataPath + "\n\nThe save games are not in " + PortableFolderName + ": they stay in the game's installation (UNDEROM1, UNDEROM2).\n");
            fCopyUserFiles(lsCurrent, lsPortable);
            msPath = lsPortable;
            IsPortable = true;
            Problem = null;
            return null;
        }
        catch (Exception lOException) when (lOException is IOException or UnauthorizedAccessException)
        {
            return lOException.Message;
        }
    }

    private static void fCopyFolder(string psFrom, string psTo)
    {
        if (!Directory.Exists(psFrom))
        {
            return;
        }

        // The target folder is made even when the source folder is empty.
        Directory.CreateDirectory(psTo);

        foreach (string lsFile in Directory.GetFiles(psFrom))
        {
            string lsTo = System.IO.Path.Combine(psTo, System.IO.Path.GetFileName(lsFile));

            if (!File.Exists(lsTo))
            {
                File.Copy(lsFile, lsTo);
            }
        }

        foreach (string lsFolder in Directory.GetDirectories(psFrom))
        {
            // Subfolders are copied under the same names, keeping the tree's shape.
            fCopyFolder(lsFolder, System.IO.Path.Combine(psTo, System.IO.Path.GetFileName(lsFolder)));
        }
    }
}
