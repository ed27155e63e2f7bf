using Monitor;

namespace util.fiscal.io
{
    /// <summary>clsFunction's text checks, written after the text (pValue.IsEqual("X")).</summary>
    public static class clsStringExtension
    {
        public static bool IsEqual(this string pValue, string pOther, bool ignoreCase = false)
        {
            return clsFunction.IsEqual(pValue, pOther, ignoreCase);
        }

        /// <summary>Whether the text is the same as any of the others (an empty text as "").</summary>
        public static bool IsEqual(this string pValue, params string[] pOthers)
        {
            foreach (string varOther in pOthers)
            {
                if (clsFunction.IsEqual(pValue, varOther)) { return true; }
            }
            return false;
        }

        public static bool IsEmpty(this string pValue)
        {
            return clsFunction.IsEmpty(pValue);
        }

        public static bool Contains(this string pValue, string pPart, bool pIgnoreCase)
        {
            return clsFunction.Contains(pValue, pPart, pIgnoreCase);
        }
    }
}
