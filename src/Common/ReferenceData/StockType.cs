namespace Common.ReferenceData
{
    /// <summary>The kinds of stock; the names in a row are the spellings the code uses for one kind.</summary>
    public enum StockType
    {
        Specframe = 2, SpecFrame = 2, SpectacleFrame = 2, FRAME = 2,
        Sunglass = 3, SUNGLASS = 3, SUN = 3,
        Speclens = 4, SpecLens = 4, LENS = 4,
        Contactlens = 5, ContactLens = 5, CONTACT = 5,
        Solution = 6, SEED = 6,
        Other = 7, OTHER = 7, Item = 7,
        SpeclensAddon = 8, SpectacleLensAddon = 8, ADDON = 8,
        SpeclensTint = 9, Tint = 9, TINT = 9,
        Contactlenstint = 10, ContactLensTint = 10, LENTINT = 10
    }
}
