using System;
using ScannerUnit;
using SyntaxAnalyze;
using TreeConverter;
using CodeGen;
using CommonUnit;

namespace CompilerUnit
{
    [CompilerUnitAttribute]
    public class CompilerUnit
    {
        public static GScanner Scanner;
        
        public static GParser Parser;
        
        public static GConverter Converter;
        
        public static GCodeGenerator CodeGenerator;
    }

    public class CompilerUnitAttribute : Attribute
    {
    }
}
