namespace UWDataImport.UWData
{
    /// <summary>
    /// The armour on the paperdoll: ARMOR_M.GR and ARMOR_F.GR hold 15 pictures for each
    /// condition, worst first, five kinds (body, leggings, gloves, boots, helm) of three materials
    /// (leather, chain, plate) each; pictures past them take the best condition's band.
    /// </summary>
    public sealed class UWWearables
    {
        public enum Sex { Male = 0, Female = 1 }

        public enum ArmorMaterials { Leather = 0, Chain = 1, Plate = 2 }

        public enum ArmorConditions { Damaged = 0, Worn = 1, Servicable = 2, Excellent = 3 }

        public enum ArmorTypes { None = -1, Body = 0, Leggings = 1, Gloves = 2, Boots = 3, Helm = 4 }

        public const int PicturesPerCondition = 15;

        private readonly UWTextures mOTextures;

        /// <param name="pyBlack">The palette index the weapons draw black with.</param>
        public UWWearables(UWTextures pOTextures, byte pyBlack)
        {
            mOTextures = pOTextures;
            Black = pyBlack;
        }

        /// <summary>The black of the hand-held pictures, which the figure's outline shares.</summary>
        public byte Black { get; }

        /// <summary>A piece's picture, or null for no piece or a picture the data lacks.</summary>
        public UWTexture GetArmor(Sex peSex, ArmorMaterials peMaterial, ArmorConditions peCondition, ArmorTypes peType)
        {
            if (peType == ArmorTypes.None) return null;
            int liPicture = (int)peCondition * PicturesPerCondition + (int)peType * 3 + (int)peMaterial;
            return mOTextures.Find(peSex == Sex.Female ? UWTexture.TextureTypes.ARMOR_F : UWTexture.TextureTypes.ARMOR_M, liPicture);
        }

        /// <summary>
        /// The rows a piece is drawn lower than its picture on the figure: the boots 8 and the body
        /// armour and leggings 6, the same for every material and both sexes; a helm and gloves
        /// sit where their pictures are.
        /// </summary>
        public static int GetArmorDrop(Sex peSex, ArmorMaterials peMaterial, ArmorTypes peType)
        {
            switch (peType)
            {
                case ArmorTypes.Boots: return 8;
                case ArmorTypes.Body:
                case ArmorTypes.Leggings: return 6;
                default: return 0;
            }
        }
    }
}
