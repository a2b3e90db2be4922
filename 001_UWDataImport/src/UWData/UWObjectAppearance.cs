/*
 * Chooses the world picture (Texture) and the inventory picture (Icon) for an object from a
 * UWTextures set, by object id and flags. Apply first gives each object with an id up to 460 its
 * OBJECTS picture as Texture. It then runs a series of id rules, each of which may replace Texture
 * and set Icon. Some rules index the optional texture-info table, and a table of 70 entries
 * selects the Uw2 start offsets. Every lookup goes through fGet, which returns null instead of
 * throwing, so a missing picture leaves Texture null and Apply returns false.
 */
using System;

namespace UWDataImport.UWData
{
    /// <summary>
    /// Textures belonging to particular object ids.
    /// </summary>
    public static class UWObjectAppearance
    {
        /// <summary>
        /// The highest object id that has its own picture.
        /// </summary>
        public const int LastPicturedObjectId = 460;

        /// <summary>
        /// Start indexes of the door and bridge floor entries in the texture
        /// table, for each game.
        /// </summary>
        public const int DoorTextureTableStart = 58;
        public const int BridgeFloorTableStart = 48;
        public const int Uw2DoorTextureTableStart = 64;
        public const int Uw2BridgeFloorTableStart = 0;

        /// <summary>
        /// The TMOBJ texture used for the chair.
        /// </summary>
        public const int DocumentedChairTexture = 38;

        /// <summary>
        /// A table of exactly 70 entries counts as the Uw2 table. Any other length, or null, uses
        /// the other start offsets.
        /// </summary>
        private static bool fIsUw2Table(ushort[] pOTextureInfos)
        {
            return pOTextureInfos != null && pOTextureInfos.Length == 70;
        }

        /// <summary>
        /// Applies the picture rules for the object's id.
        /// Returns true when the object ended with a world picture.
        /// </summary>
        public static bool Apply(UWObject pOObject, UWTextures pOTextures,
            ushort[] pOTextureInfos = null)
        {
            if (pOObject == null || pOTextures == null)
                return false;

            // Every rule below is a separate if, so a matching rule overwrites the Texture set by
            // the generic lookup or by an earlier rule.
            int id = pOObject.ID;

            if (id <= LastPicturedObjectId)
                pOObject.Texture = fGet(pOTextures,
                    UWTexture.TextureTypes.OBJECTS, id);

            // rubble: flags 0..3
            if (id == 352)
            {
                // Rubble keeps its OBJECTS picture as the icon, while its world picture is one of
                // TMOBJ 0 to 3.
                pOObject.Icon = fGet(pOTextures, UWTexture.TextureTypes.OBJECTS, id);
                pOObject.Texture = fGet(pOTextures,
                    UWTexture.TextureTypes.TMOBJ, pOObject.Flags & 3);
            }

            // webs: TMOBJ 4..11
            if (id == 353)
                pOObject.Texture = fGet(pOTextures,
                    UWTexture.TextureTypes.TMOBJ, (pOObject.Flags & 7) + 4);

            // levers: flags 0,1 vertical, 2 and up from the bridge floor table
            if (id == 356)
            {
                pOObject.Icon = fGet(pOTextures, UWTexture.TextureTypes.OBJECTS, id);
                if (pOObject.Flags < 2)
                    pOObject.Texture = fGet(pOTextures,
                        UWTexture.TextureTypes.TMOBJ, pOObject.Flags + 30);

                // Example: flags 3 with a non-Uw2 table reads entry 3 - 2 + 48 = 49 and uses that
                // value as a FLOOR index. With no table, flags 2 and up keep the generic picture.
                if (pOObject.Flags > 1 && pOTextureInfos != null)
                    pOObject.Texture = fGet(pOTextures, UWTexture.TextureTypes.FLOOR,
                        pOTextureInfos[pOObject.Flags - 2
                            + (fIsUw2Table(pOTextureInfos) ? Uw2BridgeFloorTableStart
                                : BridgeFloorTableStart)]);
            }

            // fountain
            if (id == 358)
            {
                // Frames 0 to 7 map to TMOBJ 20 to 27, and the fountain gets no separate Icon
                // here.
                int liFrame = pOObject.Flags & 7;
                pOObject.Texture = fGet(pOTextures, UWTexture.TextureTypes.TMOBJ,
                    liFrame + 20);
            }

            // cauldron: bit 0 filled
            if (id == 357)
            {
                pOObject.Icon = fGet(pOTextures, UWTexture.TextureTypes.OBJECTS, id);
                // Bit 0 of the flags picks TMOBJ 28 when clear or 29 when set.
                pOObject.Texture = fGet(pOTextures,
                    UWTexture.TextureTypes.TMOBJ,
                    (pOObject.Flags & 1) + 28);
            }

            // field
            if (id == 344)
            {
                pOObject.Icon = fGet(pOTextures, UWTexture.TextureTypes.OBJECTS, id);
                pOObject.Texture = fGet(pOTextures,
                    UWTexture.TextureTypes.TMOBJ, 32);
            }

            // chair, clamped to the TMOBJ textures loaded
            if (id == 348)
            {
                System.Collections.Generic.List<UWTexture> loChairs =
                    pOTextures.GetTexturesByType(UWTexture.TextureTypes.TMOBJ);
                // The documented index 38 is lowered to the last TMOBJ texture loaded, e.g. 25
                // loaded gives 24. With none loaded, it asks for index 0.
                int liChair = loChairs != null && loChairs.Count > 0
                    ? Math.Min(DocumentedChairTexture, loChairs.Count - 1) : 0;
                pOObject.Icon = fGet(pOTextures, UWTexture.TextureTypes.OBJECTS, id);
                pOObject.Texture = fGet(pOTextures, UWTexture.TextureTypes.TMOBJ,
                    liChair);
            }

            // signs
            if (id == 365 || id == 366 || id == 367)
            {
                pOObject.Icon = fGet(pOTextures, UWTexture.TextureTypes.OBJECTS, id);
                // Signs take a WALL texture through the table entry at the object's Owner value.
                // Without a table they keep the generic picture.
                if (pOTextureInfos != null)
                    pOObject.Texture = fGet(pOTextures, UWTexture.TextureTypes.WALL,
                        pOTextureInfos[(int)pOObject.Owner]);
            }

            // mirrors
            if (id >= 368 && id <= 383)
            {
                // id & 15 turns ids 368 to 383 into frames 0 to 15.
                int liFrame = id & 15;
                pOObject.Icon = fGet(pOTextures, UWTexture.TextureTypes.OBJECTS, id);
                pOObject.Texture = fGet(pOTextures, UWTexture.TextureTypes.TMFLAT,
                    liFrame);
            }

            // doors
            if (UWObjectIds.IsDoor(id))
            {
                pOObject.Icon = fGet(pOTextures, UWTexture.TextureTypes.OBJECTS, id);
                if (pOTextureInfos != null)
                {
                    int liOffset = fIsUw2Table(pOTextureInfos)
                        ? Uw2DoorTextureTableStart : DoorTextureTableStart;
                    // Ids 320 to 325 and 328 to 333 both map to table entries offset + 0 to offset
                    // + 5, e.g. id 330 with a non-Uw2 table reads entry 58 + 2 = 60. Ids 326, 327
                    // and 334 and up get no DOORS texture here.
                    if (id < 326)
                        pOObject.Texture = fGet(pOTextures, UWTexture.TextureTypes.DOORS,
                            pOTextureInfos[id - 320 + liOffset]);
                    else if (id >= 328 && id < 334)
                        pOObject.Texture = fGet(pOTextures, UWTexture.TextureTypes.DOORS,
                            pOTextureInfos[id - 328 + liOffset]);
                }
            }

            // True only when the generic lookup or some rule left a world picture.
            return pOObject.Texture != null;
        }

        /// <summary>
        /// An object's picture by its id.
        /// </summary>
        public static UWTexture Picture(UWTextures pOTextures, int piObjectId)
        {
            if (pOTextures == null)
                return null;
            return fGet(pOTextures, UWTexture.TextureTypes.OBJECTS, piObjectId);
        }

        /// <summary>
        /// A container's open picture by its closed id.
        /// </summary>
        public static UWTexture OpenContainerPicture(UWTextures pOTextures,
            UWObject pOContainer)
        {
            if (pOContainer == null)
                return null;
            // UWObjectIds.OpenPicture maps the container's closed id to the id whose picture is
            // used for it open.
            return Picture(pOTextures, UWObjectIds.OpenPicture(pOContainer.ID));
        }

        private static UWTexture fGet(UWTextures pOTextures,
            UWTexture.TextureTypes peType, int piIndex)
        {
            try
            {
                // Any exception from the lookup, such as one from a bad index, becomes null, so
                // callers need no handling of their own.
                return pOTextures.GetTextureByType(peType, piIndex);
            }
            catch
            {
                return null;
            }
        }
    }
}
