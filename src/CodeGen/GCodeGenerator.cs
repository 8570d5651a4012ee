/*
 * Holds the state that one code-generation run shares across its methods. This covers the dynamic
 * assembly, module and type builders, and the shared table of global fields. It also covers the
 * per-method tables of locals, arguments, labels and loop targets, which method generation swaps
 * in and then restores.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Diagnostics.SymbolStore;
using CommonUnit;
using ASemanticTree;
using ASyntaxTree;

namespace CodeGen
{
    public partial class GCodeGenerator
    {
        internal string ModuleName;
        internal SProgramNode Module;
        internal AssemblyName AsmbName;
        internal AssemblyBuilder Asmb;
        internal PEFileKinds PEFileKind;
        internal ModuleBuilder Modb;
        internal Dictionary<string, ISymbolDocumentWriter> docs;
        internal Dictionary<string, FieldBuilder> GlobalSymbolTable;
        internal TypeBuilder TypeBuilder;
        internal List<TypeBuilder> typeBuilders;
        internal Dictionary<string, LocalBuilder> SymbolTable;
        internal Dictionary<string, Label> LabelSymbolTable;
        internal ILGenerator Emitter;
        internal MethodBuilder methodBuilder;
        internal Dictionary<int, Type> ArgsTypes;
        internal Dictionary<string, int> ArgsSymbolTable;
        /// <summary>
        /// The innermost loop's continue target is on top, and continue branches to that top entry;
        /// BreakLabels works the same way for break.
        /// </summary>
        internal Stack<Label> ContinueLabels;
        internal Stack<Label> BreakLabels;
        internal bool GenExitMark;
        internal bool GenResult;
        internal LocalBuilder ResultVar;
        internal Label ExitLabel;

        protected internal GCodeGenerator()
        {
            Initialize();
        }
    }
}
