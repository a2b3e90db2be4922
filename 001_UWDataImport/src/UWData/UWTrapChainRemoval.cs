using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// Takes traps and triggers out of the chains that hold them. An object's quantity names the
    /// first object it holds and each link the next one, so taking one out joins its holder (or
    /// the one before it) to the one after it; what it held goes with it.
    /// </summary>
    public static class UWTrapChainRemoval
    {
        /// <summary>The first trigger id; a game's trigger mask keeps it (IUWTrapVariant.ChainTriggerIdMask).</summary>
        private const int FirstTriggerId = 0x1A0;

        /// <summary>
        /// A one-shot trigger has fired: it leaves the world. A trap standing in as its own trigger
        /// (one the game's trigger mask does not take) leaves instead.
        /// </summary>
        public static void AfterOneShotTrigger(UWObject pOTrigger, UWObject pOTrap, UWLevel pOLevel, IUWTrapVariant pIVariant)
        {
            if (pOTrigger == null || pOLevel == null)
            {
                return;
            }

            UWObject lOGone = IsTrigger(pOTrigger.ID, pIVariant) || pOTrap == null ? pOTrigger : pOTrap;
            fUnlink(lOGone, pOLevel, null);
            // Nothing fires through the removed trigger any more, wherever a copy of it is held.
            if (lOGone == pOTrigger && !pOTrigger.HasQuantity)
            {
                pOTrigger.Quantity = 0;
            }
        }

        /// <summary>The delete-object trap on a trap or trigger: it is taken out of the chains of the square named.</summary>
        public static void DeleteTrapObject(UWObject pOObject, UWTile pOTile, UWLevel pOLevel, IUWTrapVariant pIVariant)
        {
            if (pOObject == null || pOLevel == null)
            {
                return;
            }

            fUnlink(pOObject, pOLevel, pOTile);
            if (IsTrigger(pOObject.ID, pIVariant) && !pOObject.HasQuantity)
            {
                pOObject.Quantity = 0;
            }
        }

        /// <summary>Takes a trap out of the chain an object holds (its contents, or the level's records).</summary>
        public static void RemoveTrapFromChain(UWObject pOOwner, UWObject pOTrap, UWLevel pOLevel)
        {
            if (pOOwner == null || pOTrap == null)
            {
                return;
            }

            if (pOOwner.Contents != null)
            {
                pOOwner.Contents.Remove(pOTrap);
            }

            if (pOLevel != null)
            {
                fUnlink(pOTrap, pOLevel, null);
            }
            else
            {
                pOTrap.Link = 0;
            }
        }

        /// <summary>Whether the id is a trigger under the game's trigger mask; without a game, any trigger id.</summary>
        public static bool IsTrigger(int piObjectId, IUWTrapVariant pIVariant)
        {
            return pIVariant != null
                ? (piObjectId & pIVariant.ChainTriggerIdMask) == (FirstTriggerId & pIVariant.ChainTriggerIdMask)
                : UWObjectIds.IsTrigger(piObjectId);
        }

        /// <summary>Joins around the object in every chain of the level and every loaded list; the given tile's list first.</summary>
        private static void fUnlink(UWObject pOObject, UWLevel pOLevel, UWTile pOTile)
        {
            if (pOTile != null)
            {
                pOTile.ObjectsInTile.Remove(pOObject);
            }

            List<UWObject> lOMaster = pOLevel.Masterlist;
            int liIndex = lOMaster != null ? lOMaster.IndexOf(pOObject) : -1;
            if (lOMaster != null)
            {
                foreach (UWObject lOOther in lOMaster)
                {
                    if (lOOther == null || lOOther == pOObject)
                    {
                        continue;
                    }

                    if (lOOther.Contents != null)
                    {
                        lOOther.Contents.Remove(pOObject);
                    }

                    // Index 0 is no object, so only a real index is joined around.
                    if (liIndex <= 0)
                    {
                        continue;
                    }

                    if (lOOther.Link == liIndex)
                    {
                        lOOther.Link = pOObject.Link;
                    }

                    if (!lOOther.HasQuantity && lOOther.Quantity == liIndex)
                    {
                        lOOther.Quantity = pOObject.Link;
                    }
                }
            }

            // A tile holding it lists it no more: the tile word is rewritten from the list when saved.
            UWTile lOTile = pOLevel.GetTile(pOObject.TileX, pOObject.TileY);
            if (lOTile != null && lOTile != pOTile)
            {
                lOTile.ObjectsInTile.Remove(pOObject);
            }

            pOObject.Link = 0;
        }
    }
}
