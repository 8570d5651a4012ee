/*
 * Declares an empty class tagged with an empty attribute type.
 */
using System;

namespace CodeGen_implementation______
{
    [CodeGenImplementationAttribute]
    public class CodeGen_implementation______
    {
    }

    public class CodeGenImplementationAttribute : Attribute
    {
    }
}
