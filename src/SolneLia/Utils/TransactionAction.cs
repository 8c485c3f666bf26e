using System;

namespace SolneLia.Utils
{
    /// <summary>Text of the history rows written for changed fields.</summary>
    public static class TransactionAction
    {
        /// <summary>(name, original value, current value): e.g. "Caption amended from 'A' to 'B'".</summary>
        public static string Updated(Tuple<string, string, string> change, string action = "changed")
        {
            return $"{change.Item1} {action} from '{change.Item2}' to '{change.Item3}'";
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
