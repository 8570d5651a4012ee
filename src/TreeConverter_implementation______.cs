/*
 * Provides a check that a type is neither void nor null.
 */
using System;

namespace TreeConverter_implementation______
{
    [TreeConverterImplementationAttribute]
    public class TreeConverter_implementation______
    {
        public static bool NoVoidOrNil(Type _type)
        {
			// E.g. typeof(int) gives true, while typeof(void) or null gives false.
			if (_type != typeof(void) && _type != null) return true;
			else return false;
        }
    }

    public class TreeConverterImplementationAttribute : Attribute
    {
    }
}
