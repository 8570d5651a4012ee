/*
 * Declares a class tagged with an empty attribute whose unit initializer method does nothing.
 */
using System;

namespace CompilerUnit_implementation______
{
    [CompilerUnitImplementationAttribute]
    public class CompilerUnit_implementation______
    {
        public static void __InitUnit__()
        {
        }
    }

    public class CompilerUnitImplementationAttribute : Attribute
    {
    }
}
