namespace UWDataImport.UWData
{
    /// <summary>
    /// A game's sound rules: which effect is played when one is asked for.
    /// </summary>
    public interface IUWSoundVariant
    {
        int PlayedEffect(int piEffect);
    }
}
