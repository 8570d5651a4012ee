/*
 * Declares an empty class tagged with an empty attribute type.
 */
using System;

namespace ASyntaxTree_implementation______
{
    [ASyntaxTreeImplementationAttribute]
    public class ASyntaxTree_implementation______
    {
    }

    public class ASyntaxTreeImplementationAttribute : Attribute
    {
    }
}
