using System;

namespace SolneLia.Utils
{
    /// <summary>The description texts of the STOCK_TRANSACTIONS rows.</summary>
    public static class TransactionAction
    {
        /// <summary>"NAME changed from 'original' to 'current'" for a (name, original, current) change.</summary>
        public static string Updated(Tuple<string, string, string> change)
        {
            return $"{change?.Item1} changed from '{change?.Item2}' to '{change?.Item3}'";
        }
    }
}
