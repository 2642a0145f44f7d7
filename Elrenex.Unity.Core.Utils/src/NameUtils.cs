using System.Collections.Generic;

namespace Elrenex.Unity.Core.Utils
{
    public static class NameUtils
    {
        /// <summary>
        /// The desired name when no existing name equals it, else the engine's sibling form
        /// "Name (1)", "Name (2)", ... with the lowest number not taken.
        /// </summary>
        public static string GetUniqueName(IEnumerable<string> existingNames, string desiredName)
        {
            var taken = new HashSet<string>(existingNames);
            if (!taken.Contains(desiredName))
            {
                return desiredName;
            }

            var number = 1;
            while (taken.Contains($"{desiredName} ({number})"))
            {
                number++;
            }
            return $"{desiredName} ({number})";
        }
    }
}
