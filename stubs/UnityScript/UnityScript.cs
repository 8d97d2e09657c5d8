// Stand-in for UnityScript's runtime library (no registry serves UnityScript.Lang): parseInt and GetTypeOf as converted UnityScript code calls them.
using System;
using System.Text.RegularExpressions;

namespace UnityScript.Lang
{
    public static class UnityBuiltins
    {
        // Like JavaScript's parseInt: the leading integer after optional spaces and sign; 0 when there is none.
        public static int parseInt(string value)
        {
            Match number = Regex.Match(value ?? "", @"^\s*[-+]?\d+");
            return number.Success ? int.Parse(number.Value) : 0;
        }

        public static int parseInt(float value) => (int)value;

        public static int parseInt(int value) => value;
    }

    public static class UnityRuntimeServices
    {
        public static Type GetTypeOf(object o) => o?.GetType();
    }
}
