/*
 * Runs a full compile of the source file named in the shared options: scanning, parsing,
 * converting the syntax tree to a semantic tree, then generating the output file. Each stage is
 * built from the previous stage's result. Any exception raised along the way becomes an error
 * message sent through the output callback, and Compile returns whether the run succeeded. Used
 * units are found and parsed on demand through GetSyntaxTree, which the converter receives as a
 * callback.
 */
using System;
using System.IO;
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
        /// <summary>
        /// These hold the stage objects from the most recent Compile call. When a run fails early,
        /// the fields for the stages after the failing one still hold objects from an earlier run.
        /// </summary>
        public static GScanner Scanner;
        
        public static GParser Parser;
        
        public static GConverter Converter;
        
        public static GCodeGenerator CodeGenerator;
    }

    public class Compiler
    {
        // используемый модуль: <имя>.pas в папке исходника, иначе в папке LibSource рядом с компилятором
        internal static ASyntaxTree.UnitTree GetSyntaxTree(string name, string InDirectory)
        {
            string fname = Path.Combine(InDirectory, name + ".pas");
            // For name 'Math' and directory 'src', 'src/Math.pas' is tried first; the fallback
            // path is used without checking that it exists.
            if (!File.Exists(fname))
                fname = Path.Combine(Path.GetDirectoryName(typeof(Compiler).Assembly.Location), GinCompiler.GinCompiler.LibSource, name + ".pas");
            try
            {
                // The cast uses 'as', so a parsed tree that is not a UnitTree comes back as null
                // rather than throwing.
                return new GParser(new GScanner(fname, CommonUnit.CommonUnit.Options.DefineList).Tokens, fname).SyntaxTree as ASyntaxTree.UnitTree;
            }
            catch (ScannerException e)
            {
                // Scanner errors get this unit's file name on their location, so the message
                // points at the used unit rather than the main source; the same exception is then
                // rethrown.
                e.Loc.FileName = fname;
                throw;
            }
        }

        internal static void Error(string Text, Location Loc)
        {
            // A location with no file name is attributed to the main source file.
            if (Loc.FileName == null)
                Loc.FileName = CommonUnit.CommonUnit.Options.SourceFile;
            string prefix = string.Format("{0}<{1},{2}> error: ", Loc.FileName, Loc.BeginLine, Loc.BeginColumn);
            CommonUnit.CommonUnit.OutputProc(new MessageInfo(Text.StartsWith(prefix) ? Text : prefix + Text, MessageType.Error, Loc));
        }

        public bool Compile(MessageProc OutputProc)
        {
            // Stored before the stages run, so Error can report through it if any stage throws.
            CommonUnit.CommonUnit.OutputProc = OutputProc;
            try
            {
                CompilerUnit.Scanner = new GScanner(CommonUnit.CommonUnit.Options.SourceFile, CommonUnit.CommonUnit.Options.DefineList);
                CompilerUnit.Parser = new GParser(CompilerUnit.Scanner.Tokens, CommonUnit.CommonUnit.Options.SourceFile);
                // GetSyntaxTree is handed over as a callback for loading used units by name and
                // directory.
                CompilerUnit.Converter = new GConverter(CompilerUnit.Parser.SyntaxTree, GetSyntaxTree);
                CompilerUnit.CodeGenerator = new GCodeGenerator(CommonUnit.CommonUnit.Options.OutFile, CompilerUnit.Converter.SemanticTree);
                OutputProc(new MessageInfo("Компиляция завершена: " + CommonUnit.CommonUnit.Options.OutFile));
                return true;
            }
            catch (ScannerException e) { Error(e.Message, e.Loc); }
            catch (ParserException e) { Error(e.Message, e.Loc); }
            catch (SemanticException e) { Error(e.Message, e.Loc); }
            catch (CodeGenException e) { Error(e.Message, e.Loc); }
            catch (Exception e) { Error(e.Message, new Location()); }
            // Reached only after a catch block has reported the error. Exceptions outside the four
            // compiler kinds are reported with a default-constructed Location.
            return false;
        }
    }

    public class CompilerUnitAttribute : Attribute
    {
    }
}
