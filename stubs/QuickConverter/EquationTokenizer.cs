// Replacement for the QuickConverter library, which no registry here serves: only the member the
// program calls. It keeps the namespaces that converter expressions may name.
using System;
using System.Collections.Generic;

namespace QuickConverter
{
    public static class EquationTokenizer
    {
        private static readonly List<string> Namespaces = new List<string>();

        /// <summary>
        /// Registers the namespace (and assembly) of the given type, once.
        /// </summary>
        public static void AddNamespace(Type type)
        {
            string name = type.Namespace + "," + type.Assembly.GetName().Name;
            if (!Namespaces.Contains(name))
            {
                Namespaces.Add(name);
            }
        }
    }
}
