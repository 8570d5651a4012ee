/*
 * Declares an empty class tagged with an empty attribute type.
 */
using System;

namespace SyntaxAnalyze_implementation______
{
    [SyntaxAnalyzeImplementationAttribute]
    public class SyntaxAnalyze_implementation______
    {
    }

    public class SyntaxAnalyzeImplementationAttribute : Attribute
    {
    }
}
