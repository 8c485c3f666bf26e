namespace Common.ReferenceData
{
    /// <summary>The kinds of stock (the STOCK_TYPE values).</summary>
    public enum StockType
    {
        SpectacleFrame = 2,
        Sunglass = 3,
        SpectacleLens = 4,
        ContactLens = 5,
        Solution = 6,
        Other = 7,
        SpectacleLensAddon = 8,
        SpectacleLensTint = 9,
        ContactLensTint = 10
    }
}
