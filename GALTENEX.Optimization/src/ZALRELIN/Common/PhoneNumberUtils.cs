using System.Text;

namespace ZALRELIN.Common
{
    public static class PhoneNumberUtils
    {
        /// <summary>
        /// Digits matched from the end that make two numbers the same in the loose comparison
        /// (the digits before them are country and trunk prefixes).
        /// </summary>
        private const int MinMatch = 7;

        /// <summary>
        /// Whether two phone numbers name the same number. Separators (spaces, dashes, brackets,
        /// dots) do not count. Strict: all digits equal. Loose: the numbers end in the same
        /// 7 digits (the prefixes before them may differ); shorter numbers must be equal.
        /// Numbers without digits compare as text.
        /// </summary>
        public static bool compare(string a, string b, bool useStrictComparison)
        {
            if (a == null || b == null) return a == b;

            string digitsA = Digits(a);
            string digitsB = Digits(b);

            if (digitsA.Length == 0 || digitsB.Length == 0) return a == b;

            if (useStrictComparison) return digitsA == digitsB;

            int matched = 0;
            while (matched < digitsA.Length && matched < digitsB.Length
                && digitsA[digitsA.Length - 1 - matched] == digitsB[digitsB.Length - 1 - matched])
            {
                matched++;
            }

            if (matched == digitsA.Length && matched == digitsB.Length) return true;

            return matched >= MinMatch;
        }

        private static string Digits(string number)
        {
            var digits = new StringBuilder(number.Length);
            foreach (char c in number)
            {
                if (c >= '0' && c <= '9') digits.Append(c);
            }
            return digits.ToString();
        }
    }
}
