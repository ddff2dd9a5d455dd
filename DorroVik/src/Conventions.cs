using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace StandardsLibrary
{
    /// <summary>The program's named values: the roles of a user in a domain or group, by rank.</summary>
    public static class Conventions
    {
        public const int ROLE_User = 0;
        public const int ROLE_SubAdmin = 1;
        public const int ROLE_Admin = 2;

        /// <summary>The constants of type whose names start with prefix: name and value.</summary>
        public static IEnumerable<KeyValuePair<string, object>> BuildConstants(string prefix, Type type)
        {
            return type.GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => f.IsLiteral && f.Name.StartsWith(prefix))
                .Select(f => new KeyValuePair<string, object>(f.Name, f.GetRawConstantValue()));
        }
    }
}
