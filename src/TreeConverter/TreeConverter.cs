/*
 * Declares five shared static collections: types by name, assemblies, namespace names, unit file
 * names and converter instances. Each is created empty before the class is first used.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace TreeConverter
{
    [TreeConverterAttribute]
    public class TreeConverter
    {
        public static Dictionary<string, Type> Types = new Dictionary<string, Type>();
        
        public static List<Assembly> Assemblies = new List<Assembly>();

        public static List<string> namespaces = new List<string>();
        
        public static List<string> AllUnitsFilenames = new List<string>();
        
        public static List<GConverter> AllUnits = new List<GConverter>();
    }

    public class TreeConverterAttribute : Attribute
    {
    }
}
