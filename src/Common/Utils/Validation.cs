using System.Linq;

namespace Common.Utils
{
    public static class Validation
    {
        private static readonly int[] MedicareWeights = { 1, 3, 7, 9, 1, 3, 7, 9 };

        /// <summary>
        /// A Medicare card number: 10 digits (8 digits starting with 2 to 6, the check digit, the
        /// issue number), optionally followed by the card holder's reference number (1 to 9). The check
        /// digit is the sum of the first 8 digits weighted 1, 3, 7, 9, 1, 3, 7, 9, modulo 10.
        /// The key is the caller's and takes no part in the rule.
        /// </summary>
        public static bool IsValidMedicareNumber(string medicareNumber, string key)
        {
            if (medicareNumber == null || (medicareNumber.Length != 10 && medicareNumber.Length != 11) || !medicareNumber.All(c => c >= '0' && c <= '9'))
                return false;

            var digits = medicareNumber.Select(c => c - '0').ToArray();
            if (digits[0] < 2 || digits[0] > 6)
                return false;

            if (digits.Length == 11 && digits[10] == 0)
                return false;

            return MedicareWeights.Select((weight, i) => weight * digits[i]).Sum() % 10 == digits[8];
        }
    }
}
