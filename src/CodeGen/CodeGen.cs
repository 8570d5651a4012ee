/*
 * Declares an empty class tagged with an empty attribute type.
 */
using System;

namespace CodeGen
{
    [CodeGenAttribute]
    public class CodeGen
    {
    }

    public class CodeGenAttribute : Attribute
    {
    }
}
