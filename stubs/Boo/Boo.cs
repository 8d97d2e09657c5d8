// Stand-in for Boo's runtime library (no registry serves Boo.Lang): the callable interface, Hash, and the string/equality helpers converted Boo code calls.
using System;
using System.Globalization;

namespace Boo.Lang
{
    public interface ICallable
    {
        object Call(object[] args);
    }

    public class Hash : System.Collections.Hashtable
    {
    }
}

namespace Boo.Lang.Runtime
{
    public static class RuntimeServices
    {
        public static string op_Addition(string lhs, string rhs) => (lhs ?? "") + (rhs ?? "");

        public static string op_Addition(string lhs, object rhs) => (lhs ?? "") + Convert.ToString(rhs, CultureInfo.InvariantCulture);

        // Boo's ==: null-safe Equals.
        public static bool EqualityOperator(object lhs, object rhs)
        {
            if (ReferenceEquals(lhs, rhs))
            {
                return true;
            }
            if (lhs == null)
            {
                return rhs.Equals(null);
            }
            if (rhs == null)
            {
                return lhs.Equals(null);
            }
            return lhs.Equals(rhs);
        }
    }
}
