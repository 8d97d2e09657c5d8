// Stand-in for Boo's runtime library (no registry serves Boo.Lang): the callable interface, Hash, and the equality helper converted Boo code calls.
using System;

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
