using System;

namespace SolneLia.Utils
{
    /// <summary>The description texts of the history rows (STOCK_TRANSACTIONS, APPOINTMENT_TRANSACTIONS).</summary>
    public static class TransactionAction
    {
        /// <summary>"NAME changed from 'original' to 'current'" for a (name, original, current) change; the verb may be given.</summary>
        public static string Updated(Tuple<string, string, string> change, string action = "changed")
        {
            return $"{change?.Item1} {action} from '{change?.Item2}' to '{change?.Item3}'";
        }
    }
}
