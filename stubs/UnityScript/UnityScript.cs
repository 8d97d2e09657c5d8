// Stand-in for UnityScript's runtime library (no registry serves UnityScript.Lang): parseInt as converted UnityScript code calls it.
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
    }
}
