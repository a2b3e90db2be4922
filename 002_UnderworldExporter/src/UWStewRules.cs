using System.Collections.Generic;
using UWDataImport;
using UWDataImport.UWData;

/// <summary>
/// The rotworm stew: using its recipe with the ingredients in the pack makes the stew of them.
/// </summary>
public static class UWStewRules
{
    /// <summary>The book text of the stew's recipe.</summary>
    public const int RecipeBookString = 138;
    /// <summary>"You mix the stew."</summary>
    public const int MixedMessage = 282;
    /// <summary>"You lack what the recipe asks for."</summary>
    public const int MissingMessage = 283;

    /// <summary>A dead rotworm, a plant and a bottle of port.</summary>
    private static readonly int[] miIngredients =
    {
        UWFoodTable.DeadRotwormObjectId, UWFoodTable.PlainPlantObjectId, UWFoodTable.PortObjectId
    };

    public static bool IsRecipe(UWObject pOItem)
    {
        return pOItem != null && pOItem.GetCategory() == UWObject.ObjectCategoryEnum.Notes
            && UWObjectMechanics.GetBookStringIndex(pOItem) == RecipeBookString;
    }

    /// <summary>Mixes the stew when every ingredient is carried: they are spent and the stew is in the pack. The message to show.</summary>
    public static int TryMix(UWInventoryModel pOInventory, DataImport pOData)
    {
        if (pOInventory == null)
        {
            return MissingMessage;
        }

        List<UWObject> lOFound = new List<UWObject>();
        foreach (int liId in miIngredients)
        {
            UWObject lOItem = null;
            foreach (UWObject lOCarried in pOInventory.EnumerateAll())
            {
                if (lOCarried != null && lOCarried.ID == liId && !lOFound.Contains(lOCarried))
                {
                    lOItem = lOCarried;
                    break;
                }
            }

            if (lOItem == null)
            {
                return MissingMessage;
            }

            lOFound.Add(lOItem);
        }

        UWObject lOStew = UWObjectFactory.Create(UWFoodTable.WormyStewObjectId, pOData);
        if (lOStew == null)
        {
            return MissingMessage;
        }

        foreach (UWObject lOItem in lOFound)
        {
            if (!UWStackRules.TryTakeOne(lOItem))
            {
                pOInventory.RemoveItem(lOItem);
            }
        }

        // The stew takes the place the ingredients left.
        pOInventory.TryStoreAnywhere(lOStew);
        pOInventory.NotifyChanged();
        return MixedMessage;
    }
}
