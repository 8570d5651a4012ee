/*
 * Declares an empty class tagged with an empty attribute type.
 */
using System;

namespace ASemanticTree
{
    [ASemanticTreeAttribute]
    public class ASemanticTree
    {
    }

    public class ASemanticTreeAttribute : Attribute
    {
    }
}
