/*
 * Declares an empty class tagged with an empty attribute type.
 */
using System;

namespace ASemanticTree_implementation______
{
    [ASemanticTreeImplementationAttribute]
    public class ASemanticTree_implementation______
    {
    }

    public class ASemanticTreeImplementationAttribute : Attribute
    {
    }
}
