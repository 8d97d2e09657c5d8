// Stand-in for UnityScript's runtime library (no registry serves UnityScript.Lang): parseInt and GetTypeOf as converted UnityScript code calls them.
using System;

namespace UnityScript.Lang
{
    public static class UnityBuiltins
    {
        // Like JavaScript's parseInt: the leading integer after optional spaces and sign; 0 when there is none.
        public static int parseInt(string value)
        {
            if (value == null)
            {
                return 0;
            }
            int i = 0;
            while (i < value.Length && char.IsWhiteSpace(value[i]))
            {
                i++;
            }
            bool negative = false;
            if (i < value.Length && (value[i] == '-' || value[i] == '+'))
            {
                negative = value[i] == '-';
                i++;
            }
            long n = 0;
            while (i < value.Length && value[i] >= '0' && value[i] <= '9' && n <= int.MaxValue)
            {
                n = n * 10 + (value[i] - '0');
                i++;
            }
            n = negative ? -n : n;
            return (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, n));
        }

        public static int parseInt(float value) => (int)value;

        public static int parseInt(int value) => value;
    }

    public static class UnityRuntimeServices
    {
        public static Type GetTypeOf(object o) => o?.GetType();
    }
}
