using System;
using System.IO;

namespace UWDataImport.UWData
{
    /// <summary>
    /// Reads the -mods folder off the command line - where the mod packages live; absolute, or
    /// else relative to the working directory.
    /// </summary>
    public static class UWModFolderArgument
    {
        /// <summary>
        /// Matched ignoring case, either as "-mods folder" or as "-mods=folder".
        /// </summary>
        public const string Argument = "-mods";

        /// <summary>
        /// The named folder - resolved against <paramref name="psWorkingDirectory"/> if relative -
        /// or null when no -mods is on the command line, or when it names no folder.
        /// </summary>
        public static string Find(string[] paArguments, string psWorkingDirectory)
        {
            if (paArguments == null)
                return null;
            // The first -mods with a usable value wins. A -mods with none is passed over and the
            // scan goes on.
            for (int liIndex = 0; liIndex < paArguments.Length; liIndex++)
            {
                string lsArgument = paArguments[liIndex];
                if (lsArgument == null)
                    continue;
                string lsValue = null;
                if (string.Equals(lsArgument, Argument, StringComparison.OrdinalIgnoreCase))
                    lsValue = liIndex + 1 < paArguments.Length ? paArguments[liIndex + 1] : null;
                else if (lsArgument.StartsWith(Argument + "=", StringComparison.OrdinalIgnoreCase))
                    lsValue = lsArgument.Substring(Argument.Length + 1);
                // A value starting with "-" is the next switch, not a folder.
                if (string.IsNullOrWhiteSpace(lsValue) || lsValue.StartsWith("-", StringComparison.Ordinal))
                    continue;
                // Whitespace is trimmed first, then the quotes a shell may leave around the path.
                lsValue = lsValue.Trim().Trim('"');
                // With no working directory given, GetFullPath resolves against the process's
                // current directory.
                if (!Path.IsPathRooted(lsValue) && !string.IsNullOrEmpty(psWorkingDirectory))
                    return Path.GetFullPath(Path.Combine(psWorkingDirectory, lsValue));
                return Path.GetFullPath(lsValue);
            }
            return null;
        }
    }
}
