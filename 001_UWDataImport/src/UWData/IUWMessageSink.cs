namespace UWDataImport.UWData
{
    /// <summary>
    /// Where the game's lines go: the message scroll, a conversation, or nowhere (UWSilentPresentation).
    /// </summary>
    public interface IUWMessageSink
    {
        void AddMessage(string psMessage);
        /// <summary>Adds general text piIndex (STRINGS.PAK block 1).</summary>
        void AddGeneralMessage(int piIndex);
        /// <summary>General text piIndex; never null.</summary>
        string GetGeneralMessage(int piIndex);
    }
}
