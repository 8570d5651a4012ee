/*
 * Declares an empty class tagged with an empty attribute type.
 */
using System;

namespace SyntaxAnalyze
{
    [SyntaxAnalyzeAttribute]
    public class SyntaxAnalyze
    {
    }

    public class SyntaxAnalyzeAttribute : Attribute
    {
    }
}
