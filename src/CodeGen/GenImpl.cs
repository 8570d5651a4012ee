/*
 * Turns the semantic tree of a program or library, plus the units it uses, into a saved .exe or
 * .dll through Reflection.Emit. The constructor reads compiler directives, creates the assembly
 * and module, and calls GenModule. GenModule defines one public type per unit and for the program,
 * and puts the globals into one shared table as public static fields. GenMethod swaps in fresh
 * per-method tables and walks each body with GenStmt and GenExpr. The call path asks GenMethod to
 * generate a callee when its call is emitted. Unit types are created and the assembly is saved
 * after the program's type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Reflection;
using System.Reflection.Emit;
using System.Diagnostics.SymbolStore;
using CommonUnit;
using ASemanticTree;
using ASyntaxTree;
using PABCSystem;

namespace CodeGen
{
    public partial class GCodeGenerator
    {

        /// <summary>
        /// Both constructors call this. The public one sets ModuleName first, so only a null name
        /// becomes empty here. PEFileKind stays console until an apptype directive changes it.
        /// </summary>
        public void Initialize()
        {
            if (String.IsNullOrEmpty(ModuleName))
                ModuleName = "";
            PEFileKind = PEFileKinds.ConsoleApplication;
            // Collects the unit types, which the constructor creates only after all generation is
            // done.
            typeBuilders = new List<TypeBuilder>();
            GenExitMark = false;
            GenResult = false;
        }

        /// <summary>
        /// Defines the unit's public type, named UnitName.UnitName. It adds the unit's globals to
        /// the shared GlobalSymbolTable as public static fields and binds its functions to this
        /// module and type. It then recurses into the units this one uses. No method bodies are
        /// generated here.
        /// </summary>
        internal void GenUnit(SUnitTree UnitTree)
        {
            // модуль, используемый несколькими модулями (как SystemUnit), генерируется один раз
            if (typeBuilders.Exists(tb => tb.FullName == UnitTree.UnitName + "." + UnitTree.UnitName))
                return;

            TypeBuilder = Modb.DefineType(UnitTree.UnitName + "." + UnitTree.UnitName, TypeAttributes.Public);

            for (int i = 0; i <= UnitTree.GlobalVarList.Count - 1; i++)
            {
                if (UnitTree.GlobalVarList[i] is SGlobalDeclareNode)
                {
                    SGlobalDeclareNode tmpNode = (SGlobalDeclareNode)UnitTree.GlobalVarList[i];
                    // The globals of every unit and of the program share one table keyed by bare
                    // name. A name declared in two places therefore makes Dictionary.Add throw
                    // ArgumentException.
                    FieldBuilder tmpFieldBuilder = TypeBuilder.DefineField(tmpNode.Name, tmpNode._Type, FieldAttributes.Static | FieldAttributes.Public);
                    GlobalSymbolTable.Add(tmpNode.Name, tmpFieldBuilder);
                }
            }

            // Functions are bound to this module and type now, but their methods are defined only
            // when GenMethod reaches them.
            foreach (SFunctionNode SGeneric_Function in UnitTree.SGeneric_Functions)
                SGeneric_Function.ModulBuilder = Modb;
            foreach (SFunctionNode SGeneric_Function in UnitTree.SGeneric_Functions)
                SGeneric_Function.TypBuilder = TypeBuilder;
            // The type is registered before the recursion so the Exists check above sees it. For
            // units A and B that use each other: A is registered, B is generated, B's recursion
            // into A returns at once, and the recursion ends.
            typeBuilders.Add(TypeBuilder);
            // используемые модули - после того, как этот записан: взаимные uses не зацикливаются
            for (int i = 0; i <= UnitTree.UsedUnits.Count - 1; i++)
            {
                GenUnit(UnitTree.UsedUnits[i] as SUnitTree);
            }
            // Per-method state is cleared after unit setup. GenMethod installs fresh tables for
            // each body and restores the caller's afterwards.
            SymbolTable = null;
            LabelSymbolTable = null;
            Emitter = null;
        }

        /// <summary>
        /// Native functions get a P/Invoke builder in GenMethod(SFunctionNode) and have no IL body,
        /// so this overload emits nothing.
        /// </summary>
        internal void GenMethod(SNativeFunctionNode Mthd, bool EntryPoint)
        {
        }

        /// <summary>
        /// Sequence points need one symbol document per source file. Documents are created on first
        /// use and cached in docs by file name, so each file is defined once per module. GenStmt
        /// calls this only in debug builds, where the module is created with symbol support.
        /// </summary>
        internal void MarkSequencePoint(ILGenerator il, string fname, int BeginLine, int BeginColumn, int EndLine, int EndColumn)
        {
            if (docs.ContainsKey(fname))
                il.MarkSequencePoint(docs[fname], BeginLine, BeginColumn, EndLine, EndColumn);
            else
            {
                docs.Add(fname, Modb.DefineDocument(fname, SymDocumentType.Text, SymLanguageType.Pascal, SymLanguageVendor.Microsoft));
                il.MarkSequencePoint(docs[fname], BeginLine, BeginColumn, EndLine, EndColumn);
            }
        }

        /// <summary>
        /// Arguments are pushed left to right, each passed through GenArgument against its
        /// parameter type, and then the call is emitted. External .NET methods arrive with a
        /// MethodInfo. The program's own functions are first handed to GenMethod so that they have
        /// a builder.
        /// </summary>
        internal void GenFunction(SCallFunctionNode CFunctionNode)
        {
            if (CFunctionNode is SCallOtherFunctionNode)
            {
                SCallOtherFunctionNode OtherF = CFunctionNode as SCallOtherFunctionNode;
                for (int i = 0; i <= OtherF.PassedParameters.Count - 1; i++)
                    GenArgument(OtherF.PassedParameters[i], OtherF.MthdInfo.GetParameters()[i].ParameterType);
                // Virtual methods are called with callvirt, which also checks the receiver for
                // null at run time; all others use call.
                if (!OtherF.MthdInfo.IsVirtual)
                    Emitter.Emit(OpCodes.Call, OtherF.MthdInfo);
                else
                    Emitter.Emit(OpCodes.Callvirt, OtherF.MthdInfo);
            }
            else if (CFunctionNode is SCallOwnFunctionNode)
            {
                SCallOwnFunctionNode CFN = CFunctionNode as SCallOwnFunctionNode;
                // When this resolves to GenMethod(SFunctionNode), a callee whose MthdBuilder is
                // still null is defined and its body generated right here, nested inside the
                // caller's body. The caller's tables are saved and restored around that work. A
                // callee already built, including the function currently being generated, is
                // skipped.
                this.GenMethod(CFN._Function, false);
                for (int i = 0; i <= CFN.PassedParameters.Count - 1; i++)
                    GenArgument(CFN.PassedParameters[i], CFN._Function.ParametersType[i]._Type);
                MethodInfo meth = CFN._Function.MthdBuilder.GetBaseDefinition();
                if (!meth.IsVirtual)
                    Emitter.Emit(OpCodes.Call, meth);
                else
                    Emitter.Emit(OpCodes.Callvirt, meth);
            }
        }

        // значение значимого типа упаковывается для параметра ссылочного типа
        internal void GenArgument(SExprNode Expr, Type ParameterType)
        {
            GenExpr(Expr, Expr._Type);
            if (Expr._Type.IsValueType && !ParameterType.IsValueType)
                Emitter.Emit(OpCodes.Box, Expr._Type);
        }

        /// <summary>
        /// Emits IL for operator nodes. The operands are generated first, in order, leaving their
        /// values on the stack, and then one or more opcodes combine them into a single result.
        /// </summary>
        internal void GenActionExprNode(SActionNode Expr, params Type[] ExpectedTypes)
        {
            if (Expr is SBinaryOperation)
            {
                // Exactly two operands make a real binary operation. A subtraction with a single
                // operand is handled below as unary minus, and any other count is rejected.
                if (Expr.Operands.Count == 2)
                {
                    // Both operands are generated at the node's own type, so GenExpr converts an
                    // Int32 operand of a Double operation. Example: for 1 + 2.5 the code is ldc.i4
                    // 1, conv.r8, ldc.r8 2.5, add.
                    GenExpr(Expr.Operands[0], Expr._Type);
                    GenExpr(Expr.Operands[1], Expr._Type);
                    if (Expr._Type == typeof(System.Int32) || Expr._Type == typeof(System.Double))
                    {
                        // The same opcodes serve Int32 and Double. With Int32 operands, div
                        // truncates toward zero, so 7 / 2 gives 3; with Double operands the result
                        // is 3.5.
                        if (Expr is SAddBinaryOperation)
                            switch ((Expr as SAddBinaryOperation).Action)
                            {
                                case AddBinaryOperations.Addition:
                                    {
                                        Emitter.Emit(OpCodes.Add);
                                        break;
                                    }
                                case AddBinaryOperations.Subtraction:
                                    {
                                        Emitter.Emit(OpCodes.Sub);
                                        break;
                                    }
                            }
                        else if (Expr is SMulBinaryOperation)
                            switch ((Expr as SMulBinaryOperation).Action)
                            {
                                case MulBinaryOperations.Multiplication:
                                    {
                                        Emitter.Emit(OpCodes.Mul);
                                        break;
                                    }
                                case MulBinaryOperations.Division:
                                    {
                                        Emitter.Emit(OpCodes.Div);
                                        break;
                                    }


                            }


                    }
                    else if (Expr._Type == typeof(System.String))
                    {
                        // String operands are joined with String.Concat(string, string), which
                        // consumes both stack values and pushes the joined string.
                        Emitter.Emit(OpCodes.Call, typeof(System.String).GetMethod("Concat", new Type[] { typeof(string), typeof(string) }));
                    }
                    else
                        throw new CodeGenException(String.Format("Бинарная операция {0} не преминима к типу {1}", Expr.ToString(), Expr._Type.ToString()), Expr);
                }
                else if (Expr.Operands.Count == 1 && (Expr is SAddBinaryOperation) && (Expr as SAddBinaryOperation).Action == AddBinaryOperations.Subtraction)
                {
                    // A subtraction with one operand is unary minus: the operand is loaded and
                    // then negated with neg.
                    GenExpr(Expr.Operands[0], Expr._Type);
                    Emitter.Emit(OpCodes.Neg);
                }
                else
                    throw new Exception("Бинарные операции должны иметь 2 операнда");
            }
            else if (Expr is SIntegerOperation)
            {
                if (Expr.Operands.Count == 2)
                {
                    // Integer div and mod follow IL rules: 7 div 2 = 3 and 7 mod 2 = 1. Also -7
                    // mod 2 = -1, because rem keeps the sign of the dividend. A zero divisor
                    // raises DivideByZeroException at run time.
                    GenExpr(Expr.Operands[0], typeof(System.Int32));
                    GenExpr(Expr.Operands[1], typeof(System.Int32));
                    switch ((Expr as SIntegerOperation).Action)
                    {
                        case IntegerOperations.DivisionInteger:
                            {
                                Emitter.Emit(OpCodes.Div);
                                break;
                            }
                        case IntegerOperations.ModInteger:
                            {
                                Emitter.Emit(OpCodes.Rem);
                                break;
                            }
                    }
                }
                else
                    throw new Exception("Целочисленные операции должны иметь 2 операнда");
            }
            else if (Expr is SCompareOperation)
            {
                if (Expr.Operands.Count == 2)
                {
                    // Each operand is generated at its own type, and no conversion is inserted
                    // between the two before ceq, cgt or clt.
                    GenExpr(Expr.Operands[0], Expr.Operands[0]._Type);
                    GenExpr(Expr.Operands[1], Expr.Operands[1]._Type);
                    switch ((Expr as SCompareOperation).Action)
                    {
                        case CompareOperations.Equal:
                            {
                                Emitter.Emit(OpCodes.Ceq);
                                break;
                            }
                        // IL has no not-equal, greater-or-equal or less-or-equal opcodes. The
                        // opposite comparison is made and its 0/1 result is compared with 0 to
                        // invert it. Example for 3 <> 5: ceq gives 0, and ceq with 0 then gives 1,
                        // meaning true. Greater-or-equal is built the same way as "not less than",
                        // and less-or-equal as "not greater than".
                        case CompareOperations.NoEqual:
                            {
                                Emitter.Emit(OpCodes.Ceq);
                                Emitter.Emit(OpCodes.Ldc_I4, 0);
                                Emitter.Emit(OpCodes.Ceq);
                                break;
                            }
                        case CompareOperations.GreaterThan:
                            {
                                Emitter.Emit(OpCodes.Cgt);
                                break;
                            }
                        case CompareOperations.GreaterThanOrEqual:
                            {
                                Emitter.Emit(OpCodes.Clt);
                                Emitter.Emit(OpCodes.Ldc_I4, 0);
                                Emitter.Emit(OpCodes.Ceq);
                                break;
                            }
                        case CompareOperations.LessThan:
                            {
                                Emitter.Emit(OpCodes.Clt);
                                break;
                            }
                        case CompareOperations.LessThanOrEqual:
                            {
                                Emitter.Emit(OpCodes.Cgt);
                                Emitter.Emit(OpCodes.Ldc_I4, 0);
                                Emitter.Emit(OpCodes.Ceq);
                                break;
                            }
                    }
                }
                else
                    throw new Exception("Операции сравнения должны иметь 2 операнда");
            }
            else if (Expr is SLogicalOperation)
            {
                if ((Expr as SLogicalOperation).Action == ASyntaxTree.LogicalOperations.logic_not)
                {
                    if (Expr.Operands.Count == 1)
                    {
                        // The Boolean operand is compared with 0, which turns 1 into 0 and 0 into
                        // 1.
                        GenExpr(Expr.Operands[0], typeof(System.Boolean));
                        Emitter.Emit(OpCodes.Ldc_I4, 0);
                        Emitter.Emit(OpCodes.Ceq);
                    }
                    else
                        throw new Exception("Логическая операция \"not\" должна иметь один операнд");
                }
                else if (Expr.Operands.Count == 2)
                {
                    switch ((Expr as SLogicalOperation).Action)
                    {
                        case LogicalOperations.logic_and:
                            {
                                // Short-circuit and: the first value is duplicated, and brfalse
                                // consumes the copy. If the value is false, control jumps past the
                                // second operand and the remaining false is the result. Otherwise
                                // the second operand is evaluated and and-ed with the remaining
                                // true. Either way one Boolean is left on the stack.
                                GenExpr(Expr.Operands[0], typeof(System.Boolean));
                                Label Label1 = Emitter.DefineLabel();
                                Emitter.Emit(OpCodes.Dup);
                                Emitter.Emit(OpCodes.Brfalse, Label1);
                                GenExpr(Expr.Operands[1], typeof(System.Boolean));
                                Emitter.Emit(OpCodes.And);
                                Emitter.MarkLabel(Label1);
                                break;
                            }
                        case LogicalOperations.logic_or:
                            {
                                // Short-circuit or mirrors and: a true first value skips the
                                // second operand and stays on the stack as the result.
                                GenExpr(Expr.Operands[0], typeof(System.Boolean));
                                Label Label1 = Emitter.DefineLabel();
                                Emitter.Emit(OpCodes.Dup);
                                Emitter.Emit(OpCodes.Brtrue, Label1);
                                GenExpr(Expr.Operands[1], typeof(System.Boolean));
                                Emitter.Emit(OpCodes.Or);
                                Emitter.MarkLabel(Label1);
                                break;
                            }
                        case LogicalOperations.logic_xor:
                            {
                                // xor always evaluates both operands, with no short circuit.
                                GenExpr(Expr.Operands[0], typeof(System.Boolean));
                                GenExpr(Expr.Operands[1], typeof(System.Boolean));
                                Emitter.Emit(OpCodes.Xor);
                                break;
                            }
                    }
                }
                else
                    throw new Exception("Логические операции (and, or, xor) должны иметь 2 операнда");
            }
            else
                throw new Exception("Не знаю как сгенерировать выражение" + Expr.GetType().ToString());
        }

        /// <summary>
        /// Pushes the value of one expression and then checks its static type against
        /// ExpectedTypes, converting where that is allowed. IsDotExpr asks for the address instead
        /// of the value; member access on value types needs it.
        /// </summary>
        internal void GenExpr(SExprNode Expr, params Type[] ExpectedTypes)
        {
            if (Expr is SStringLiteral)
                Emitter.Emit(OpCodes.Ldstr, (Expr as SStringLiteral).Value);
            else if (Expr is SCostantNullNode)
                Emitter.Emit(OpCodes.Ldnull);
            else if (Expr is SIntegerLiteral)
                Emitter.Emit(OpCodes.Ldc_I4, (Expr as SIntegerLiteral).Value);
            else if (Expr is SRealLiteral)
                Emitter.Emit(OpCodes.Ldc_R8, (Expr as SRealLiteral).Value);
            else if (Expr is SCharLiteral)
                Emitter.Emit(OpCodes.Ldc_I4, (Expr as SCharLiteral).Value);
            else if (Expr is SBooleanLiteral)
            {
                // Booleans are pushed as Int32 1 or 0, the form IL uses for bool values.
                if ((Expr as SBooleanLiteral).Value)
                    Emitter.Emit(OpCodes.Ldc_I4, 1);
                else
                    Emitter.Emit(OpCodes.Ldc_I4, 0);
            }
            else if (Expr is SVariableNode)
            {
                string Name = (Expr as SVariableNode).Name;
                // Names are looked up as locals first, then arguments, then globals, then the
                // implicit result. An inner name therefore hides an outer name of the same
                // spelling.
                if (SymbolTable.ContainsKey(Name))
                {
                    if (!Expr.IsDotExpr)
                        Emitter.Emit(OpCodes.Ldloc, SymbolTable[Name]);
                    else
                        Emitter.Emit(OpCodes.Ldloca, SymbolTable[Name]);
                }
                else if (ArgsSymbolTable.ContainsKey(Name))
                {
                    if (!Expr.IsDotExpr)
                        Emitter.Emit(OpCodes.Ldarg, ArgsSymbolTable[Name]);
                    else
                        Emitter.Emit(OpCodes.Ldarga, ArgsSymbolTable[Name]);
                }
                else if (GlobalSymbolTable.ContainsKey(Name))
                {
                    if (!Expr.IsDotExpr)
                        Emitter.Emit(OpCodes.Ldsfld, GlobalSymbolTable[Name]);
                    else
                        Emitter.Emit(OpCodes.Ldsflda, GlobalSymbolTable[Name]);
                }
                else if ((Name.ToLower() == "result") && GenResult)
                {
                    // The result local exists only after an assignment has declared it through
                    // Store. Reading result before that, or in a procedure, reaches the
                    // undeclared-variable exception. The name is matched case-insensitively.
                    if (!Expr.IsDotExpr)
                        Emitter.Emit(OpCodes.Ldloc, ResultVar);
                    else
                        Emitter.Emit(OpCodes.Ldloca, ResultVar);
                }
                else
                    throw new Exception("необъявленная переменная \"" + Name + "\"");
            }
            else if (Expr is SDotNode)
                GenStmt(Expr as SDotNode, true);
            else if (Expr is SPropertyNode)
                GenStmt(Expr as SPropertyNode, true);
            else if (Expr is SCallFunctionNode)
                GenFunction(Expr as SCallFunctionNode);
            else if (Expr is SArrayElemNode)
                GenStmt(Expr as SArrayElemNode, true);
            else if (Expr is SFieldNode)
            {
                FieldInfo Field = (Expr as SFieldNode).Field;
                // A literal (const) field has no storage to load from, so its value is read now
                // and embedded with a matching load opcode. Other fields go through ldsfld at the
                // end.
                object Value = Field.IsLiteral ? Field.GetRawConstantValue() : null; // у константы нет поля для чтения
                // Unsigned constants are reinterpreted bit for bit. A UInt32 of 4294967295 is
                // pushed as Int32 -1, and a UInt64 of 18446744073709551615 as Int64 -1, which
                // leave the same bits on the stack.
                if (Value is string)
                    Emitter.Emit(OpCodes.Ldstr, (string)Value);
                else if (Value is float)
                    Emitter.Emit(OpCodes.Ldc_R4, (float)Value);
                else if (Value is long || Value is ulong)
                    Emitter.Emit(OpCodes.Ldc_I8, Value is long ? (long)Value : unchecked((long)(ulong)Value));
                else if (Value is uint)
                    Emitter.Emit(OpCodes.Ldc_I4, unchecked((int)(uint)Value));
                else
                    Emitter.Emit(OpCodes.Ldsfld, Field);
            }
            else if (Expr is SNewArrayNode)
            {
                SNewArrayNode Arr = (SNewArrayNode)Expr;
                // A missing Length gives an empty array, for example an Int32 array of length 0.
                if (Arr.Length != null)
                    GenExpr(Arr.Length, typeof(int));
                else
                    Emitter.Emit(OpCodes.Ldc_I4, 0);
                Emitter.Emit(OpCodes.Newarr, Arr.OfType);
            }
            else if (Expr is STypeOfNode)
            {
                STypeOfNode TypeOf = (STypeOfNode)Expr;
                // typeof is lowered to ldtoken followed by Type.GetTypeFromHandle, which yields
                // the System.Type object.
                Emitter.Emit(OpCodes.Ldtoken, TypeOf.TypeExpr);
                Emitter.Emit(OpCodes.Call, typeof(Type).GetMethod("GetTypeFromHandle", new Type[] { typeof(RuntimeTypeHandle) }));
            }
            else if (Expr is SSizeOfNode)
            {
                // sizeof loads the default value of a new local of that type, boxes it, and passes
                // it to Marshal.SizeOf(object). The size is therefore the unmanaged marshalled
                // size, computed at run time.
                SSizeOfNode SizeOf = (SSizeOfNode)Expr;
                Emitter.Emit(OpCodes.Ldloc, Emitter.DeclareLocal(SizeOf.TypeExpr));
                Emitter.Emit(OpCodes.Box, SizeOf.TypeExpr);
                Emitter.Emit(OpCodes.Call, typeof(System.Runtime.InteropServices.Marshal).GetMethod("SizeOf", new Type[] { typeof(Object) }));
            }
            else if (Expr is SNewObjNode)
            {
                SNewObjNode NewObj = Expr as SNewObjNode;
                // Constructor arguments go through GenArgument, so value types are boxed for
                // reference-typed parameters. newobj then consumes the arguments and pushes the
                // new object.
                for (int i = 0; i <= NewObj.PassedParameters.Count - 1; i++)
                    GenArgument(NewObj.PassedParameters[i], NewObj.ConstInfo.GetParameters()[i].ParameterType);
                Emitter.Emit(OpCodes.Newobj, NewObj.ConstInfo);
            }
            else if (Expr is SActionNode)
                GenActionExprNode((Expr as SActionNode), ExpectedTypes);
            else
                throw new Exception("не знаю как сгенерировать след. выражение типа " + Expr.GetType().ToString());



            // The type check runs after emission. A type that derives from an expected type, or
            // that appears in the list, passes unchanged. Otherwise: if String is expected, a
            // non-string value passes with no conversion; if Double is expected, an Int32 gets
            // conv.r8; anything else throws. Example: print expects Object, and Int32 derives from
            // Object through ValueType, so it passes without boxing.
            foreach (Type tp in ExpectedTypes)
            {
                if (Expr._Type.IsSubclassOf(tp))
                    return;
            }
            if (Array.IndexOf(ExpectedTypes, Expr._Type) == -1)
                if (Array.IndexOf(ExpectedTypes, typeof(string)) != -1 && Expr._Type != typeof(string))
                    return;
                else if (Array.IndexOf(ExpectedTypes, typeof(double)) != -1 && Expr._Type == typeof(System.Int32))
                    Emitter.Emit(OpCodes.Conv_R8);
                else
                    throw new Exception("Нельзя преобразовать тип " + Expr._Type.Name + " к  " + ExpectedTypes.ArrayToStr<Type>(","));
        }

        /// <summary>
        /// Pops the stack top into the named variable. Globals are checked first, then result, then
        /// locals, which is a different order from GenExpr's lookup. The stored type must equal the
        /// local's declared type exactly. Callers pass the expression's own type, so a Double local
        /// given an Int32 value throws instead of converting.
        /// </summary>
        internal void Store(String Name, Type _type)
        {
            LocalBuilder lb = null;
            if (GlobalSymbolTable.ContainsKey(Name))
            {
                Emitter.Emit(OpCodes.Stsfld, GlobalSymbolTable[Name]);
            }
            else
            {
                // result is matched case-insensitively and is only allowed in functions. Its first
                // assignment declares ResultVar with the method's return type and sets GenResult.
                // Later reads of result and GenMethod's final load both depend on this.
                if (Name.ToLower() == "result")
                {
                    if (methodBuilder.ReturnType != typeof(void))
                    {
                        if (!GenResult)
                        {
                            GenResult = true;
                            ResultVar = Emitter.DeclareLocal(methodBuilder.ReturnType);
                        }
                        lb = ResultVar;
                    }
                    else
                        throw new Exception("Нельзя использовать переменную result в процедуре");
                }
                else if (SymbolTable.ContainsKey(Name))
                    lb = SymbolTable[Name];
                if (lb != null)
                {
                    if (lb.LocalType == _type)
                        Emitter.Emit(OpCodes.Stloc, lb);
                    else
                        throw new Exception("переменная \"" + Name + "\" обьявлена как " + lb.LocalType.Name + " , но присваивается к типу " + _type.Name);
                }
                else
                    throw new Exception("необъявленная переменная \"" + Name + "\"");
            }
        }

        /// <summary>
        /// Emits IL for one statement node. AsExpr is true when the node's value must stay on the
        /// stack, as for a member access or call inside an expression. It is false for a standalone
        /// statement, in which case an unused call result is popped. Array-element, member and
        /// property nodes reach this method from GenExpr as well.
        /// </summary>
        internal void GenStmt(SStmtNode Stmt, bool AsExpr)
        {
            // Nested expression nodes carry no FileName, so only statements with a source position
            // get a sequence point.
            if (CommonUnit.CommonUnit.Options.Debug && Stmt.FileName != null) // у вложенных узлов выражений нет позиции
                MarkSequencePoint(Emitter, Stmt.FileName, Stmt.BeginLine, Stmt.BeginColumn, Stmt.EndLine, Stmt.EndColumn);
            if (Stmt is SStmtListNode)
            {
                for (int i = 0; i <= (Stmt as SStmtListNode).StmtList.Count - 1; i++)
                {
                    // The statements of a block are emitted in order, each as a standalone
                    // statement.
                    GenStmt((Stmt as SStmtListNode).StmtList[i], false);
                }
            }
            else if (Stmt is SArrayElemNode)
            {
                // Loads the array, then each index as Int32, then ldelem with the element type.
                // The array is expected as the one-dimensional array type of the element type.
                SArrayElemNode Array = (SArrayElemNode)Stmt;
                GenExpr(Array.Arr, Array._Type.MakeArrayType());
                foreach (SExprNode Expr in Array.Index)
                    GenExpr(Expr, typeof(System.Int32));
                Emitter.Emit(OpCodes.Ldelem, Array._Type);
            }
            else if (Stmt is SDotAssignNode)
            {
                SDotAssignNode DotEqual = Stmt as SDotAssignNode;
                // The target object is pushed first and the assigned value second. The member part
                // is then generated with both values on the stack.
                GenExpr(DotEqual.DotNode.FirstStmt, DotEqual.DotNode.FirstStmt._Type);
                GenExpr(DotEqual.Expr, DotEqual.Expr._Type);
                GenStmt(DotEqual.DotNode.SecondStmt, AsExpr);
            }
            else if (Stmt is SPropertyAssignNode)
            {
                SPropertyAssignNode PropertyEqual = Stmt as SPropertyAssignNode;
                // The value is pushed first, at the property's type, and the property node then
                // emits its accessor call.
                GenExpr(PropertyEqual.Expr, PropertyEqual.Prop._Type);
                GenStmt(PropertyEqual.Prop, AsExpr);
            }
            else if (Stmt is SVarAssignNode)
            {
                SVarAssignNode VarAssign = Stmt as SVarAssignNode;
                // The value is generated at its own type, so Store's exact type check applies and
                // no conversion is made.
                GenExpr(VarAssign.Expr, VarAssign.Expr._Type);
                Store(VarAssign.Variable.Name, VarAssign.Expr._Type);
            }
            else if (Stmt is SArrayAssignNode)
            {
                SArrayAssignNode ArrayAssign = Stmt as SArrayAssignNode;
                // stelem needs the array, then the indexes, then the value on the stack, in
                // exactly this order.
                GenExpr(ArrayAssign.Arr.Arr, ArrayAssign.Arr._Type.MakeArrayType());
                foreach (SExprNode Expr in ArrayAssign.Arr.Index)
                    GenExpr(Expr, typeof(System.Int32));
                GenExpr(ArrayAssign.Expr, ArrayAssign.Expr._Type);
                Emitter.Emit(OpCodes.Stelem, ArrayAssign.Arr._Type);
            }
            else if (Stmt is SDeclareNode)
            {
                SDeclareNode DeclareNode = Stmt as SDeclareNode;
                // Each declaration gets a new IL local. Declaring the same name again in the same
                // method replaces the table entry, and the earlier local is no longer reachable by
                // that name.
                SymbolTable[DeclareNode.Name] = Emitter.DeclareLocal(DeclareNode._Type);
            }
            else if (Stmt is SDeclareAndAssignNode)
            {
                SDeclareAndAssignNode DeclareAndAssignNode = Stmt as SDeclareAndAssignNode;
                // Reuses the declaration and assignment paths by building synthetic nodes. The
                // declaration is generated first so that Store finds the new local.
                SDeclareNode DeclareNode = new SDeclareNode();
                DeclareNode.Name = DeclareAndAssignNode.Name;
                DeclareNode._Type = DeclareAndAssignNode._Type;
                GenStmt(DeclareNode, false);
                SVarAssignNode VarAssign = new SVarAssignNode();
                VarAssign.Variable = DeclareAndAssignNode;
                VarAssign.Expr = DeclareAndAssignNode.Expr;
                GenStmt(VarAssign, false);
            }
            else if (Stmt is SVarListNode)
            {
                for (int i = 0; i <= (Stmt as SVarListNode).VarList.Count - 1; i++)
                {
                    GenStmt((Stmt as SVarListNode).VarList[i], false);
                }
            }
            else if (Stmt is SPropertyNode)
            {
                SPropertyNode Property = (SPropertyNode)Stmt;
                foreach (SExprNode Expr in Property.PassedParameters)
                    GenExpr(Expr, Expr._Type);
                MethodInfo tempmethodinfo;
                // The getter is used when reading and the setter otherwise. Any indexer arguments
                // are already on the stack before the call.
                if (Property.NeedRead)
                    tempmethodinfo = Property.Prop.GetGetMethod();
                else
                    tempmethodinfo = Property.Prop.GetSetMethod();
                if (!tempmethodinfo.IsVirtual)
                    Emitter.Emit(OpCodes.Call, tempmethodinfo);
                else
                    Emitter.Emit(OpCodes.Callvirt, tempmethodinfo);
            }
            else if (Stmt is SDotNode)
            {
                SDotNode DotNode = (SDotNode)Stmt;
                // член значимого типа вызывается по адресу переменной; сам узел переменной общий для всех её чтений
                DotNode.FirstStmt.IsDotExpr = DotNode.FirstStmt._Type.IsValueType;
                GenExpr(DotNode.FirstStmt, DotNode.FirstStmt._Type);
                DotNode.FirstStmt.IsDotExpr = false;
                // A value-type value that is not a variable, such as a struct returned by a
                // function, has no address. It is stored in a new temporary local, and that
                // local's address is loaded instead.
                if (DotNode.FirstStmt._Type.IsValueType && !(DotNode.FirstStmt is SVariableNode))
                { // иное значение значимого типа вызывается по адресу временной переменной
                    LocalBuilder temp = Emitter.DeclareLocal(DotNode.FirstStmt._Type);
                    Emitter.Emit(OpCodes.Stloc, temp);
                    Emitter.Emit(OpCodes.Ldloca, temp);
                }
                // The member part then runs with the receiver, either a value or an address, on
                // the stack.
                GenStmt(DotNode.SecondStmt, AsExpr);
            }
            else if (Stmt is SCallFunctionNode)
            {
                GenFunction(Stmt as SCallFunctionNode);
                // A call used as a statement would leave its non-void result on the stack; pop
                // keeps the stack balanced.
                if ((Stmt as SCallFunctionNode)._Type != typeof(void) && !AsExpr)
                    Emitter.Emit(OpCodes.Pop);
            }
            else if (Stmt is SExitNode)
            {
                // The exit label is created at the first exit in a method. GenMethod marks it just
                // before the final result load and ret, so exit returns whatever result holds at
                // that point.
                if (!GenExitMark)
                {
                    ExitLabel = Emitter.DefineLabel();
                    GenExitMark = true;
                }
                Emitter.Emit(OpCodes.Br, ExitLabel);
            }
            else if (Stmt is SBreakNode)
            {
                // Branches to the end of the innermost enclosing loop. Each loop pushes its labels
                // before its parts are generated and pops them afterwards.
                if (BreakLabels.Count>0)
                    Emitter.Emit(OpCodes.Br, BreakLabels.Peek());
                else
                    throw new Exception("Нельзя вставлять процедуру break вне тела цикла");
            }
            else if (Stmt is SContinueNode)
            {
                if (ContinueLabels.Count>0)
                    Emitter.Emit(OpCodes.Br, ContinueLabels.Peek());
                else
                    throw new Exception("Нельзя вставлять процедуру continue вне тела цикла");
            }
            else if (Stmt is SReturnNode)
            {
                // Return leaves the method at once with its expression, converted to the return
                // type; an Int32 expression in a Double function gets conv.r8. It is rejected in
                // procedures.
                if (methodBuilder.ReturnType != typeof(void))
                {
                    SReturnNode RS = Stmt as SReturnNode;
                    GenExpr(RS.Expr, methodBuilder.ReturnType);
                    Emitter.Emit(OpCodes.Ret);
                }
                else
                    throw new Exception("Нельзя использовать функцию return в процедуре");
            }
            else if (Stmt is SPrintNode)
            {
                SPrintNode PS = Stmt as SPrintNode;
                // Object is the expected type, so any value passes GenExpr unboxed. WriteLine's
                // overload is chosen by the expression's static type; for example, Int32 picks
                // WriteLine(Int32).
                GenExpr(PS.Expr, typeof(object));
                Emitter.Emit(OpCodes.Call, typeof(System.Console).GetMethod("WriteLine", new Type[] { PS.Expr._Type }));
            }
            else if(Stmt is SRaiseNode)
            {
                SRaiseNode RS = Stmt as SRaiseNode;
                // The expression must be an Exception or a subclass of it; throw consumes it.
                GenExpr(RS.Expr, typeof(System.Exception));
                Emitter.Emit(OpCodes.Throw);
            }
            else if (Stmt is SIfNode)
            {
                SIfNode IfNode = (SIfNode)Stmt;
                // With an else part, a false condition jumps to ElsePart, and the then-branch ends
                // with a jump over the else part to EndIf. Without an else part, only the one
                // label after the then-branch is needed.
                if (IfNode.ElseBody != null)
                {
                    Label ElsePart = Emitter.DefineLabel();
                    Label EndIf = Emitter.DefineLabel();
                    GenExpr(IfNode.Condition, typeof(System.Boolean));
                    Emitter.Emit(OpCodes.Brfalse, ElsePart);
                    GenStmt(IfNode.ThenBody, false);
                    Emitter.Emit(OpCodes.Br, EndIf);
                    Emitter.MarkLabel(ElsePart);
                    GenStmt(IfNode.ElseBody, false);
                    Emitter.MarkLabel(EndIf);
                }
                else
                {
                    GenExpr(IfNode.Condition, typeof(System.Boolean));
                    Label EndIf = Emitter.DefineLabel();
                    Emitter.Emit(OpCodes.Brfalse, EndIf);
                    GenStmt(IfNode.ThenBody, false);
                    Emitter.MarkLabel(EndIf);
                }
            }
            else if (Stmt is SLabelDefNode)
            {
                string labelname = (Stmt as SLabelDefNode).LabelNode.Name;
                // A goto can come before its label, so both the label definition and the goto
                // create the Label on first mention; MarkLabel fixes its position. Labels are per
                // method because GenMethod gives each body a fresh table.
                if (!LabelSymbolTable.ContainsKey(labelname))
                    LabelSymbolTable[labelname] = Emitter.DefineLabel();
                Emitter.MarkLabel(LabelSymbolTable[labelname]);
                // A label can carry a statement, which is emitted right after the mark.
                if ((Stmt as SLabelDefNode).Body != null)
                    GenStmt((Stmt as SLabelDefNode).Body, false);
            }
            else if (Stmt is SGotoNode)
            {
                string labelname = (Stmt as SGotoNode).LabelNode.Name;
                if (!LabelSymbolTable.ContainsKey(labelname))
                    LabelSymbolTable[labelname] = Emitter.DefineLabel();
                Emitter.Emit(OpCodes.Br, LabelSymbolTable[labelname]);
            }
            else if (Stmt is SForNode)
            {
                SForNode For = (Stmt as SForNode);
                // Layout: init; br L1; L2: body; L3: increment; L1: condition; brtrue L2; L4. The
                // condition is tested at the bottom, but the first jump to L1 tests it before the
                // first pass, so a false condition runs the body zero times. continue goes to L3
                // and still runs the increment; break goes to L4.
                Label L1 = Emitter.DefineLabel();
                Label L2 = Emitter.DefineLabel();
                Label L3 = Emitter.DefineLabel();
                Label L4 = Emitter.DefineLabel();
                // The labels are pushed before any part of the loop is generated, so break and
                // continue in nested code see this loop. They are popped afterwards, which
                // restores the outer loop's targets.
                BreakLabels.Push(L4);
                ContinueLabels.Push(L3);

                GenStmt((Stmt as SForNode).InitStmt, false);
                Emitter.Emit(OpCodes.Br, L1);
                Emitter.MarkLabel(L2);
                GenStmt((Stmt as SForNode).Body, false);
                Emitter.MarkLabel(L3);
                GenStmt((Stmt as SForNode).IncStmt, false);
                Emitter.MarkLabel(L1);
                GenExpr((Stmt as SForNode).WhileExpr, typeof(System.Boolean));
                Emitter.Emit(OpCodes.Brtrue, L2);
                Emitter.MarkLabel(L4);

                BreakLabels.Pop();
                ContinueLabels.Pop();
            }
            else if (Stmt is SRepeatNode)
            {
                // repeat runs its body at least once and loops back while the until-condition is
                // false. break jumps to L2, past the test.
                SRepeatNode Repeat = (SRepeatNode)Stmt;
                Label L1 = Emitter.DefineLabel();
                Label L2 = Emitter.DefineLabel();
                Label L3 = Emitter.DefineLabel();
                BreakLabels.Push(L2);
                ContinueLabels.Push(L3); // continue проверяет условие until
                Emitter.MarkLabel(L1);
                GenStmt(Repeat.Body, false);
                Emitter.MarkLabel(L3);
                GenExpr(Repeat.Condition, typeof(System.Boolean));
                Emitter.Emit(OpCodes.Brfalse, L1);
                Emitter.MarkLabel(L2);
                BreakLabels.Pop();
                ContinueLabels.Pop();
            }
            else if (Stmt is SWhileNode)
            {
                SWhileNode While = (SWhileNode)Stmt;
                // The test is at the top, so continue to L1 evaluates the condition again, and
                // break leaves through L2.
                Label L1 = Emitter.DefineLabel();
                Label L2 = Emitter.DefineLabel();
                BreakLabels.Push(L2);
                ContinueLabels.Push(L1);
                Emitter.MarkLabel(L1);
                GenExpr(While.Condition, typeof(System.Boolean));
                Emitter.Emit(OpCodes.Brfalse, L2);
                GenStmt(While.Body, false);
                Emitter.Emit(OpCodes.Br, L1);
                Emitter.MarkLabel(L2);
                BreakLabels.Pop();
                ContinueLabels.Pop();
            }
            else if (Stmt is STryNode)
            {
                STryNode Try = (STryNode)Stmt;
                // Each filter becomes a typed catch clause. On entry to a catch, the runtime has
                // pushed the exception object, so a local is declared for the variable and Store
                // pops the object into it before the handler body runs.
                Emitter.BeginExceptionBlock();
                GenStmt(Try.TryStatements, false);
                if (Try.ExceptionFilters != null)
                {
                    foreach (SExceptionFilterNode SEHFilter in Try.ExceptionFilters)
                    {
                        Emitter.BeginCatchBlock(SEHFilter.ExceptionType);
                        // Replaces any earlier entry with this name, so the handler's variable
                        // hides an outer local of the same name for the rest of the method.
                        SymbolTable[SEHFilter.ExceptionVar.Name] = Emitter.DeclareLocal(SEHFilter.ExceptionVar._Type);
                        Store(SEHFilter.ExceptionVar.Name, SEHFilter.ExceptionVar._Type);
                        GenStmt(SEHFilter.Body, false);
                    }
                }
                if (Try.FinallyStatements != null)
                {
                    // The finally part is optional; EndExceptionBlock closes the whole protected
                    // region in both cases.
                    Emitter.BeginFinallyBlock();
                    GenStmt(Try.FinallyStatements, false);
                }
                Emitter.EndExceptionBlock();
            }
            else
            {
                throw new Exception("Не знаю как сгенерировать " + Stmt.GetType().ToString());
            }
        }

        /// <summary>
        /// Generates the IL body of a managed function. All per-method state is saved first and
        /// restored at the end, because this can run in the middle of another body when a call
        /// triggers generation of its callee. Parameter i maps to IL argument i, so in these static
        /// methods the first parameter is argument 0.
        /// </summary>
        internal void GenMethod(SNetFunctionNode Mthd, bool EntryPoint)
        {
            Dictionary<int, Type> _ArgsTypes = ArgsTypes;
            Dictionary<string, int> _ArgsSymbolTable = ArgsSymbolTable;
            Dictionary<string, LocalBuilder> _SymbolTable = SymbolTable;
            Dictionary<string, Label> _LabelSymbolTable = LabelSymbolTable;
            Stack<Label> _ContinueLabels = ContinueLabels;
            Stack<Label> _BreakLabels = BreakLabels;
            bool _GenExitMark = GenExitMark;
            bool _GenResult = GenResult;
            LocalBuilder _ResultVar = ResultVar;
            Label _ExitLabel = ExitLabel;
            ILGenerator _il = Emitter;
            // Each body starts with fresh tables and empty loop stacks, so a break or continue
            // outside any loop of this body is rejected.
            ArgsTypes = new Dictionary<int, Type>();
            ArgsSymbolTable = new Dictionary<string, int>();
            SymbolTable = new Dictionary<string, LocalBuilder>();
            LabelSymbolTable = new Dictionary<string, Label>();
            ContinueLabels = new Stack<Label>();
            BreakLabels = new Stack<Label>();
            GenExitMark = false;
            GenResult = false;
            for (int i = 0; i <= Mthd.ParametersType.Count - 1; i++)
            {
                ArgsSymbolTable[Mthd.ParametersType[i].Name] = i;
                ArgsTypes[i] = Mthd.ParametersType[i]._Type;
            }
            methodBuilder = Mthd.MthdBuilder;
            // The entry point uses the PE kind chosen by the apptype directive, which the
            // constructor reads before GenModule runs.
            if (EntryPoint)
                Asmb.SetEntryPoint(methodBuilder, PEFileKind);
            // Every Emit from GenStmt and GenExpr now goes into this method's body.
            Emitter = methodBuilder.GetILGenerator();
            GenStmt(Mthd.Body, false);
            // Both normal fall-through and every exit branch arrive here. A function then returns
            // ResultVar, and a procedure returns nothing.
            if (GenExitMark) // exit тоже возвращает result
                Emitter.MarkLabel(ExitLabel);
            // GenResult is true only if result was assigned somewhere in this body.
            if (Mthd.ReturnType != typeof(void) && GenResult)
                Emitter.Emit(OpCodes.Ldloc, ResultVar);
            else
                Emitter.Emit(OpCodes.Nop);
            Emitter.Emit(OpCodes.Ret);
            // The state goes back into the same fields saved above; methodBuilder itself is
            // restored by GenMethod(SFunctionNode).
            ArgsTypes = _ArgsTypes;
            ArgsSymbolTable = _ArgsSymbolTable;
            SymbolTable = _SymbolTable;
            LabelSymbolTable = _LabelSymbolTable;
            ContinueLabels = _ContinueLabels;
            BreakLabels = _BreakLabels;
            GenExitMark = _GenExitMark;
            GenResult = _GenResult;
            ResultVar = _ResultVar;
            ExitLabel = _ExitLabel;
            Emitter = _il;
        }

        /// <summary>
        /// Defines a function's builder and generates the function once; a non-null MthdBuilder
        /// means this was already done, and nothing happens. Managed functions become static public
        /// methods on the type that GenUnit or GenModule stored in TypBuilder. Native functions
        /// become P/Invoke methods on the current TypeBuilder, using the WinAPI calling convention.
        /// </summary>
        internal void GenMethod(SFunctionNode Mthd, bool EntryPoint)
        {
            if (Mthd.MthdBuilder == null)
            {
                // Saved here and restored at the end, because the nested generation overwrites
                // methodBuilder.
                MethodBuilder _methodBuilder = methodBuilder; // вызывающая функция, если эта генерируется из её тела
                Type[] ParType = new Type[Mthd.ParametersType.Count];
                for (int i = 0; i <= Mthd.ParametersType.Count - 1; i++)
                {
                    ParType[i] = Mthd.ParametersType[i]._Type;
                }
                if (Mthd is SNetFunctionNode)
                    methodBuilder = Mthd.TypBuilder.DefineMethod(Mthd.Name, MethodAttributes.Static | MethodAttributes.Public, Mthd.ReturnType, ParType);
                else if (Mthd is SNativeFunctionNode)
                {
                    // The first argument becomes the method name and the second names the library.
                    // CharSet comes from the node as an integer cast to the interop enum.
                    methodBuilder = TypeBuilder.DefinePInvokeMethod((Mthd as SNativeFunctionNode).DllNameMethod,
                    (Mthd as SNativeFunctionNode).DllName, MethodAttributes.Static | MethodAttributes.Public |
                      MethodAttributes.PinvokeImpl | MethodAttributes.HideBySig,
                      CallingConventions.Standard, Mthd.ReturnType, ParType,
                      System.Runtime.InteropServices.CallingConvention.Winapi, (System.Runtime.InteropServices.CharSet)(Mthd as SNativeFunctionNode).CharSet
                      );
                    // PreserveSig returns the native value as declared, with no
                    // HRESULT-to-exception translation.
                    methodBuilder.SetImplementationFlags(MethodImplAttributes.PreserveSig);
                }
                else
                    throw new Exception("фигня");
                // Set before the body is generated, so a recursive call inside the body finds a
                // builder and emits only the call instead of generating the function again.
                Mthd.MthdBuilder = methodBuilder;
                if (Mthd is SNativeFunctionNode)
                    GenMethod(Mthd as SNativeFunctionNode, false);
                else if (Mthd is SNetFunctionNode)
                    GenMethod(Mthd as SNetFunctionNode, EntryPoint);
                else
                    throw new Exception("фигня");
                methodBuilder = _methodBuilder;
            }
        }

        /// <summary>
        /// Used units are generated first, so their globals are in GlobalSymbolTable and their
        /// types are registered before the program body refers to them. Then the program or library
        /// type gets its own globals and functions. Function 0 is the main block. In a program the
        /// other functions are left to be generated from the calls to them. In a library every
        /// function from index 1 is generated after the main block.
        /// </summary>
        internal void GenModule()
        {
            for (int i = 0; i <= Module.UsedUnits.Count - 1; i++)
            {
                GenUnit(Module.UsedUnits[i] as SUnitTree);
            }

            // A library's type is named Name.Name after the assembly, and a program's type is
            // Name.Program.
            if (Module is SLibraryTree)
                TypeBuilder = Modb.DefineType(AsmbName.Name + "." + AsmbName.Name, TypeAttributes.Public);
            else
                TypeBuilder = Modb.DefineType(AsmbName.Name + "." + "Program", TypeAttributes.Public);

            for (int i = 0; i <= Module.GlobalVarList.Count - 1; i++)
            {
                if (Module.GlobalVarList[i] is SGlobalDeclareNode)
                {
                    SGlobalDeclareNode tmpNode = (SGlobalDeclareNode)Module.GlobalVarList[i];
                    FieldBuilder tmpFieldBuilder = TypeBuilder.DefineField(tmpNode.Name, tmpNode._Type, FieldAttributes.Static | FieldAttributes.Public);
                    GlobalSymbolTable.Add(tmpNode.Name, tmpFieldBuilder);
                }
            }

            foreach (SFunctionNode SGeneric_Function in Module.SGeneric_Functions)
                SGeneric_Function.ModulBuilder = Modb;
            foreach (SFunctionNode SGeneric_Function in Module.SGeneric_Functions)
                SGeneric_Function.TypBuilder = TypeBuilder;
            // Only a program sets an entry point; a library's first function is generated as an
            // ordinary method.
            if (Module is SProgramTree)
                GenMethod(Module.SGeneric_Functions[0], true);
            else
                GenMethod(Module.SGeneric_Functions[0], false);
            
            if (!(Module is SProgramTree))
                for (int i = 1; i <= Module.SGeneric_Functions.Count - 1; i++)
                {
                    GenMethod(Module.SGeneric_Functions[i], false);
                }

            // Only the program type is created here. The constructor creates the unit types
            // afterwards, once every function body placed in them has been generated.
            TypeBuilder.CreateType();
        }

        /// <summary>
        /// Compiles Module into an executable or DLL named after ModuleName and placed next to it.
        /// The working directory is switched to the source file's folder, so relative paths in
        /// directives and the output resolve there, and finally puts it back.
        /// </summary>
        public GCodeGenerator(string ModuleName, SProgramNode Module)
        {
            string tmp = Environment.CurrentDirectory;
            Environment.CurrentDirectory = Path.GetDirectoryName(ModuleName);
            try // при ошибке генерации рабочая папка тоже возвращается
            {
                this.ModuleName = ModuleName;
                this.Module = Module;
                string ext = ".exe";
                // Libraries get .dll and programs .exe; the same extension names both the module
                // file and the saved assembly.
                if (Module is SLibraryTree)
                    ext = ".dll";
                // Any earlier output file with the same name is deleted first.
                PABCSystem.PABCSystem.DeleteFile(Path.ChangeExtension(ModuleName, ext));
                Initialize();
                AsmbName = new AssemblyName(Path.GetFileNameWithoutExtension(ModuleName));
                // Save access lets the dynamic assembly be written to disk by Asmb.Save below.
                Asmb = Thread.GetDomain().DefineDynamicAssembly(AsmbName, AssemblyBuilderAccess.Save);
                // без /optimize отладочная сборка запрещает JIT-оптимизацию, как у компиляторов .NET
                if (CommonUnit.CommonUnit.Options.Debug && !CommonUnit.CommonUnit.Options.Optimize)
                    Asmb.SetCustomAttribute(new CustomAttributeBuilder(typeof(System.Diagnostics.DebuggableAttribute).GetConstructor(new Type[] { typeof(System.Diagnostics.DebuggableAttribute.DebuggingModes) }),
                        new object[] { System.Diagnostics.DebuggableAttribute.DebuggingModes.Default | System.Diagnostics.DebuggableAttribute.DebuggingModes.DisableOptimizations }));

                bool ExistWin32res = false;
                bool ExistRes = false;
                string FileVersionInfoProduct = "";
                string FileVersionInfoProductVersion = "";
                string FileVersionInfoCompany = "";
                string FileVersionInfoCopyright = "";
                string FileVersionInfoTrademark = "";
                // Directives are applied before the module is created and before GenModule runs,
                // so apptype is known when SetEntryPoint runs. Names and values are compared
                // case-insensitively. An unknown apptype value stops compilation with a
                // CodeGenException tied to the directive.
                foreach (CompilerDirective CD in CommonUnit.CommonUnit.Options.CompilerDirectives)
                    if (CD.Name.ToLower() == "apptype")
                    {
                        if (CD.Value.ToLower() == "windows" || CD.Value.ToLower() == "window")
                            PEFileKind = PEFileKinds.WindowApplication;
                        else if (CD.Value.ToLower() == "console")
                            PEFileKind = PEFileKinds.ConsoleApplication;
                        else
                            throw new CodeGenException("ожидалось значение \"windows\" или \"console\" для директивы \"apptype\".", CD);
                    }
                    else if (CD.Name.ToLower() == "product")
                    {
                        // Any version-field directive asks for a Win32 version resource, which is
                        // built after generation from the collected values; fields that were not
                        // set stay empty strings.
                        ExistWin32res = true;
                        FileVersionInfoProduct = CD.Value;
                    }
                    else if (CD.Name.ToLower() == "productversion")
                    {
                        ExistWin32res = true;
                        FileVersionInfoProductVersion = CD.Value;
                    }
                    else if (CD.Name.ToLower() == "company")
                    {
                        ExistWin32res = true;
                        FileVersionInfoCompany = CD.Value;
                    }
                    else if (CD.Name.ToLower() == "copyright")
                    {
                        ExistWin32res = true;
                        FileVersionInfoCopyright = CD.Value;
                    }
                    else if (CD.Name.ToLower() == "trademark")
                    {
                        ExistWin32res = true;
                        FileVersionInfoTrademark = CD.Value;
                    }
                    else if (CD.Name.ToLower() == "win32res")
                    {
                        // win32res embeds a ready-made unmanaged resource file as given.
                        Asmb.DefineUnmanagedResource(CD.Value);
                    }
                    else if (CD.Name.ToLower() == "res" || CD.Name.ToLower() == "resource")
                    {
                        try
                        {
                            // The resource is linked under its file name alone. A failure, such as
                            // a missing file, is reported as a CodeGenException for that
                            // directive.
                            Asmb.AddResourceFile(Path.GetFileName(CD.Value), CD.Value, ResourceAttributes.Public);
                            ExistRes = true;
                        }
                        catch (Exception e)
                        {
                            throw new CodeGenException("Не удалось добавить ресурс " + CD.Value + ": " + e.Message, CD);
                        }
                    }
                // The last argument turns on symbol emission only in debug builds, which
                // MarkSequencePoint relies on.
                Modb = Asmb.DefineDynamicModule(AsmbName.Name, AsmbName.Name + ext, CommonUnit.CommonUnit.Options.Debug);
                docs = new Dictionary<string, ISymbolDocumentWriter>();
                GlobalSymbolTable = new Dictionary<string, FieldBuilder>();
                GenModule();
                // The version resource is defined only when no res or resource directive has added
                // a file.
                if (ExistWin32res && ExistRes == false)
                {
                    Asmb.DefineVersionInfoResource(FileVersionInfoProduct,
                    FileVersionInfoProductVersion, FileVersionInfoCompany,
                    FileVersionInfoCopyright, FileVersionInfoTrademark);
                }
                // Unit types are created last, so functions generated into them during the program
                // body are included.
                foreach(TypeBuilder tb in typeBuilders)
                    tb.CreateType();
                // Global functions are finished before Save writes the file named after the
                // assembly plus the extension.
                Modb.CreateGlobalFunctions();
                Asmb.Save(AsmbName.Name + ext);



                SymbolTable = null;
                LabelSymbolTable = null;
                Emitter = null;
            }
            finally
            {
                Environment.CurrentDirectory = tmp;
            }
            // Runs after the working directory is restored; the module's FullyQualifiedName is its
            // full path, which is reported as the output file.
            CommonUnit.CommonUnit.Options.OutFile = this.Modb.FullyQualifiedName;
        }
        
    }
}
