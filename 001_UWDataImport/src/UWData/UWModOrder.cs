using System;
using System.Collections.Generic;
using System.IO;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The running order and the on/off switches the player keeps next to the mod packages.
    /// </summary>
    /// <remarks>
    /// The running order is the ids from first to last as order.json lists them; the ids under
    /// "disabled" are switched off.
    /// </remarks>
    public sealed class UWModOrder
    {
        public const string FileName = "order.json";

        /// <summary>The running order, first to last; later mods win a change.</summary>
        public List<string> Order { get; } = new List<string>();

        /// <summary>Which ids are off this time.</summary>
        public HashSet<string> Disabled { get; } = new HashSet<string>(StringComparer.Ordinal);

        /// <summary>
        /// The file's order and off list. A missing file is an empty order; an unreadable or
        /// damaged one too, with psWarning saying so. Each id is kept only once, in its first place.
        /// </summary>
        public static UWModOrder Read(string psFolder, out string psWarning)
        {
            // Never throws for a missing or unreadable file; the result is then an empty order.
            psWarning = null;
            UWModOrder loOrder = new UWModOrder();
            string lsFile = string.IsNullOrEmpty(psFolder) ? null : Path.Combine(psFolder, FileName);
            if (lsFile == null || !File.Exists(lsFile))
                return loOrder;
            string lsJson;
            try
            {
                lsJson = File.ReadAllText(lsFile);
            }
            catch (Exception loException) when (loException is IOException || loException is UnauthorizedAccessException)
            {
                // An empty order ranks every id alike, so Compare falls back on the id, hence
                // "alphabetically".
                psWarning = FileName + ": " + loException.Message + " - every mod on, alphabetically";
                return loOrder;
            }
            Dictionary<string, object> loRoot = UWJsonReader.TryParseObject(lsJson, out string lsError);
            if (loRoot == null)
            {
                psWarning = FileName + ": " + lsError + " - every mod on, alphabetically";
                return loOrder;
            }
            foreach (string lsId in UWJsonReader.GetStrings(loRoot, "order"))
                if (!loOrder.Order.Contains(lsId)) // A file may hold an id more than once.
                    loOrder.Order.Add(lsId);
            foreach (string lsId in UWJsonReader.GetStrings(loRoot, "disabled"))
                loOrder.Disabled.Add(lsId);
            return loOrder;
        }

        /// <summary>Saves the order and switches to the folder; the error text, or null.</summary>
        public string Write(string psFolder)
        {
            try
            {
                Directory.CreateDirectory(psFolder);
                // UTF-8 without a byte order mark.
                File.WriteAllText(Path.Combine(psFolder, FileName), ToJson(), new System.Text.UTF8Encoding(false));
                return null;
            }
            catch (Exception loException) when (loException is IOException || loException is UnauthorizedAccessException)
            {
                return loException.Message;
            }
        }

        public string ToJson()
        {
            System.Text.StringBuilder oJson = new System.Text.StringBuilder();
            // The off list is sorted so that saving the same switches twice writes the same file.
            List<string> laDisabled = new List<string>(Disabled);
            laDisabled.Sort(StringComparer.Ordinal);
            oJson.Append("{\n  \"order\": [");
            fList(oJson, Order);
            oJson.Append("],\n  \"disabled\": [");
            fList(oJson, laDisabled);
            oJson.Append("]\n}\n");
            return oJson.ToString();
        }

        private static void fList(System.Text.StringBuilder pOJson, List<string> psIds)
        {
            for (int liIndex = 0; liIndex < psIds.Count; liIndex++)
            {
                pOJson.Append(liIndex == 0 ? "\n    \"" : ",\n    \"")
                    .Append(psIds[liIndex].Replace("\\", "\\\\").Replace("\"", "\\\""))
                    .Append('"');
            }
            // An empty list is written as "[]".
            if (psIds.Count > 0)
                pOJson.Append("\n  ");
        }

        /// <summary>The id's place in the order; new ids sit at the bottom.</summary>
        public int Rank(string psId)
        {
            int liIndex = Order.IndexOf(psId);
            // An unlisted id ranks after every listed one.
            return liIndex < 0 ? int.MaxValue : liIndex;
        }

        /// <summary>Before the other in the running order; ties fall back on the id.</summary>
        public int Compare(string psA, string psB)
        {
            int liComparison = Rank(psA).CompareTo(Rank(psB));
            // Only two unlisted ids tie on rank; they fall back to ordinal order of the id.
            return liComparison != 0 ? liComparison : string.CompareOrdinal(psA, psB);
        }
    }
}
