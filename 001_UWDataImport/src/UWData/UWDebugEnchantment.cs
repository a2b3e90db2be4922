namespace UWDataImport.UWData {
    /// <summary>One enchantment the player wears, as the debug report lists it: the slot it is worn
    /// in, the object, the spell's major and minor class, and its protection when it has one.</summary>
    public sealed class UWDebugEnchantment {
        public string Slot = string.Empty;
        public int ObjectId;
        public int Major;
        public int Minor;
        public int Protection;
    }
}
