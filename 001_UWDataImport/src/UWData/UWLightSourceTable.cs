/*
 * Holds a fixed table of light-source rows and serves them either as built in or, when
 * UWRules.Current is set, with the id, palette light level and open-fire flag taken from the rule
 * arrays at the same row index. The Original arrays copy those three columns of the built-in table
 * as ints, in row order, the same order fWithRules uses for the rule arrays. GetRow reads by
 * position. TryGet and the Is helpers search by id only through the rule ids, so they report no
 * match when no rules are current.
 */
namespace UWDataImport.UWData
{
    public static class UWLightSourceTable
    {
        public const float FallbackRed = 1.0f;
        public const float FallbackGreen = 0.78f;
        public const float FallbackBlue = 0.50f;

        public const float LavaTiles = 3.0f;
        public const float LavaBrightness = 0.7f;
        public const float LavaFlicker = 0.12f;
        public const float LavaRed = 1.0f;
        public const float LavaGreen = 0.45f;
        public const float LavaBlue = 0.12f;

        public const float LavaPaletteLightLevel = 1.0f;
        public const float LavaPaletteDim = 3.0f;

        /// <summary>
        /// One light source; any field left out of a row's initializer below stays 0, so rows
        /// without Fire or GlowThreshold carry 0 for them.
        /// </summary>
        public struct Row
        {
            public int Id;

            public float Tiles;

            public float Brightness;

            public float Flicker;

            public bool Shadows;

            public bool OpenFire;

            public float Glow;

            public float GlowThreshold;

            public float Fire;

            public float PaletteLightLevel;
        }

        /// <summary>
        /// Row order is the index shared with the rule arrays in fWithRules and TryGet, so
        /// reordering rows changes which rule entry each row pairs with.
        /// </summary>
        private static readonly Row[] msRows = new Row[]
        {
            new Row { Id=145, Tiles=3.0f, Brightness=0.8f,  Flicker=1.0f,  Shadows=true,  OpenFire=true,  Glow=1.50f, Fire=1.0f,  PaletteLightLevel=2.0f },
            new Row { Id=146, Tiles=1.5f, Brightness=0.5f,  Flicker=0.9f,  Shadows=false, OpenFire=true,  Glow=1.20f, Fire=0.35f, PaletteLightLevel=1.0f },
            new Row { Id=144, Tiles=3.5f, Brightness=0.9f,  Flicker=0.08f, Shadows=true,  OpenFire=false, Glow=1.00f,            PaletteLightLevel=3.0f },
            new Row { Id=298, Tiles=4.0f, Brightness=1.1f,  Flicker=1.2f,  Shadows=true,  OpenFire=true,  Glow=1.80f, Fire=1.8f,  PaletteLightLevel=3.0f },
            new Row { Id=120, Tiles=4.0f, Brightness=1.0f,  Flicker=1.2f,  Shadows=false, OpenFire=true,  Glow=2.00f, GlowThreshold=0.25f, Fire=1.4f, PaletteLightLevel=3.0f },
            new Row { Id=297, Tiles=2.0f, Brightness=0.35f, Flicker=0f,    Shadows=false, OpenFire=false, Glow=1.00f,            PaletteLightLevel=1.0f },
            new Row { Id=184, Tiles=1.5f, Brightness=0.25f, Flicker=0f,    Shadows=false, OpenFire=false, Glow=0.8f,             PaletteLightLevel=1.0f },
            new Row { Id=279, Tiles=2.5f, Brightness=0.6f,  Flicker=0f,    Shadows=true,  OpenFire=false, Glow=2.0f, GlowThreshold=0.25f, PaletteLightLevel=2.0f },
            new Row { Id=274, Tiles=2.5f, Brightness=0.6f,  Flicker=0f,    Shadows=true,  OpenFire=false, Glow=2.0f, GlowThreshold=0.25f, PaletteLightLevel=2.0f },
        };

        /// <summary>
        /// Static initializers run in textual order, so msRows must stay declared above these
        /// columns; otherwise fColumn would read a null array and the type initializer would throw.
        /// </summary>
        internal static readonly int[] OriginalIds = fColumn(lORow => lORow.Id);

        /// <summary>
        /// The cast truncates toward zero: 2.0f becomes 2, and a level such as 2.5f would also
        /// become 2.
        /// </summary>
        internal static readonly int[] OriginalPaletteLightLevels = fColumn(
            lORow => (int)lORow.PaletteLightLevel);

        /// <summary>
        /// True is stored as 1 and false as 0, the encoding fWithRules reads back as non-zero.
        /// </summary>
        internal static readonly int[] OriginalOpenFire = fColumn(
            lORow => lORow.OpenFire ? 1 : 0);

        private static int[] fColumn(System.Func<Row, int> pFValue)
        {
            int[] liOut = new int[msRows.Length];
            for (int liIndex = 0; liIndex < msRows.Length; liIndex++)
                liOut[liIndex] = pFValue(msRows[liIndex]);
            return liOut;
        }

        public static int Count => msRows.Length;


        /// <summary>
        /// piIndex must be 0 to Count-1; both paths index msRows directly, so any other value
        /// throws IndexOutOfRangeException.
        /// </summary>
        public static Row GetRow(int piIndex)
        {
            UWRules leRules = UWRules.Current;
            if (leRules == null)
                return msRows[piIndex];
            return fWithRules(piIndex, leRules.Lights.Sources);
        }

        public static bool TryGet(int piId, out Row pORow)
        {
            UWRules leRules = UWRules.Current;
            if (leRules == null)
            {
                pORow = default(Row);
                return false;
            }
            UWRulesLights.SourceRules leSources = leRules.Lights.Sources;
            // Rule ids are scanned in row order and the first hit wins, so a duplicated id
            // resolves to its lowest row; the bound is msRows.Length, so the rule id array must be
            // at least that long.
            for (int liRow = 0; liRow < msRows.Length; liRow++)
            {
                if (leSources.Ids[liRow] == piId)
                {
                    pORow = fWithRules(liRow, leSources);
                    return true;
                }
            }
            pORow = default(Row);
            return false;
        }

        private static Row fWithRules(int piIndex, UWRulesLights.SourceRules pORules)
        {
            // Row is a struct, so this is a copy and the static table is never altered; only three
            // fields are overridden and the rest keep their built-in values.
            Row leRow = msRows[piIndex];
            leRow.Id = pORules.Ids[piIndex];
            leRow.PaletteLightLevel = pORules.PaletteLightLevel[piIndex];
            // Any non-zero entry counts as open fire.
            leRow.OpenFire = pORules.OpenFire[piIndex] != 0;
            return leRow;
        }

        public static bool IsLightSource(int piId) => TryGet(piId, out _);
        /// <summary>
        /// False both when the id is not found and when its row is not open fire.
        /// </summary>
        public static bool IsOpenFire(int piId) => TryGet(piId, out Row leRow) && leRow.OpenFire;
    }
}
