/*
 * Declares an empty class tagged with an empty attribute type.
 */
using System;

namespace ASyntaxTree
{
    [ASyntaxTreeAttribute]
    public class ASyntaxTree
    {
    }

    public class ASyntaxTreeAttribute : Attribute
    {
    }
}
