/*
 * Defines the semantic tree, a set of plain data classes that mirror the syntax tree but carry
 * resolved information such as System.Type values, reflection members and Reflection.Emit
 * builders. Nodes link through typed child fields and lists. Statements derive from SStmtNode and
 * expressions from SExprNode, which itself derives from SStmtNode, so an expression can stand
 * wherever a statement is expected. Operation nodes reuse the operator enums of ASyntaxTree, so
 * the operator kind passes over from the syntax tree unchanged. Only the SExprNode constructor and
 * the SDotNode accessors contain code; every other member is a field left for the tree's builder
 * to fill.
 */
using System;
using System.Collections.Generic;

// Синтаксическое дерево первой фазы - семантическое
namespace ASemanticTree
{
    // Семантические узлы
    [Serializable]
    public class SNode : CommonUnit.Location
    {
    }

    /// <summary>
    /// Function signature plus the emit builders that belong to it; each entry of ParametersType is
    /// a full parameter node with its own Name and _Type, not a bare type.
    /// </summary>
    [Serializable()]
    public class SFunctionNode : SNode
    {
        public string Name = "";
        public System.Type ReturnType;
        public List<SParameterNode> ParametersType;
        /// <summary>
        /// The module, type and method builders are stored on the node, so any node that links to
        /// this function, such as SCallOwnFunctionNode, can reach MthdBuilder through it.
        /// </summary>
        public System.Reflection.Emit.ModuleBuilder ModulBuilder;
        public System.Reflection.Emit.TypeBuilder TypBuilder;
        public System.Reflection.Emit.MethodBuilder MthdBuilder;
    }

    [Serializable()]
    public class SStmtNode : SNode
    {
    }

    /// <summary>
    /// Base of all expressions; because it derives from SStmtNode, an expression can be placed in
    /// statement lists and bodies.
    /// </summary>
    [Serializable()]
    public class SExprNode : SStmtNode
    {
        /// <summary>
        /// Resolved type of the value this expression produces.
        /// </summary>
        public System.Type _Type;
        public bool IsDotExpr;

        /// <summary>
        /// Every expression, SDotNode included, starts with IsDotExpr false, since no derived
        /// constructor here changes it; whoever builds the tree must set it explicitly.
        /// </summary>
        public SExprNode()
        {
            IsDotExpr = false;
        }
    }

    /// <summary>
    /// Member-access chain; FirstStmt is an expression, while SecondStmt is typed as a statement,
    /// so the second part can be any statement or expression node, including another SDotNode.
    /// </summary>
    [Serializable()]
    public class SDotNode : SExprNode
    {
        internal SExprNode _FirstStmt;
        public SDotNode()
        {
        }

        internal void SetFirstStmt(SExprNode value)
        {
            _FirstStmt = value;
        }

        internal SExprNode GetFirstStmt()
        {
            return _FirstStmt;
        }

        /// <summary>
        /// Public property that forwards to the internal accessors over _FirstStmt without any
        /// check, so null passes straight through.
        /// </summary>
        public SExprNode FirstStmt
        {
            get
            {
                return GetFirstStmt();
            }
            set
            {
                SetFirstStmt(value);
            }
        }


        public SStmtNode SecondStmt;
    }

    [Serializable()]
    public class SVariableNode : SExprNode
    {
        public string Name = "";
    }

    [Serializable()]
    public class SActionNode : SExprNode
    {
        /// <summary>
        /// Operand expressions in order; the Action enum on each subclass says how they are
        /// combined.
        /// </summary>
        public List<SExprNode> Operands;
    }

    [Serializable()]
    public class SBinaryOperation : SActionNode
    {
    }

    [Serializable()]
    public class SAddBinaryOperation : SBinaryOperation
    {
        /// <summary>
        /// Operator kind copied from the syntax tree's enum of the same name.
        /// </summary>
        public ASyntaxTree.AddBinaryOperations Action;
    }

    [Serializable()]
    public class SMulBinaryOperation : SBinaryOperation
    {
        public ASyntaxTree.MulBinaryOperations Action;
    }

    [Serializable()]
    public class SIntegerOperation : SActionNode
    {
        public ASyntaxTree.IntegerOperations Action;
    }

    [Serializable()]
    public class SCompareOperation : SActionNode
    {
        public ASyntaxTree.CompareOperations Action;
    }

    [Serializable()]
    public class SLogicalOperation : SActionNode
    {
        public ASyntaxTree.LogicalOperations Action;
    }

    [Serializable()]
    public class SCostantNode : SExprNode
    {
    }

    /// <summary>
    /// Null constant; it derives from SExprNode rather than SCostantNode, so a test for
    /// SCostantNode does not match it.
    /// </summary>
    [Serializable()]
    public class SCostantNullNode : SExprNode
    {
    }
    
    [Serializable()]
    public class SStringLiteral : SCostantNode
    {
        public string Value = "";
    }

    [Serializable()]
    public class SIntegerLiteral : SCostantNode
    {
        public int Value;
    }

    [Serializable()]
    public class SRealLiteral : SCostantNode
    {
        public double Value;
    }

    [Serializable()]
    public class SBooleanLiteral : SCostantNode
    {
        public bool Value;
    }

    [Serializable()]
    public class SCharLiteral : SCostantNode
    {
        /// <summary>
        /// Character stored as its integer code, as in the syntax tree's CharLiteral.
        /// </summary>
        public int Value;
    }

    [Serializable()]
    public class SVarListNode : SStmtNode
    {
        public List<SVariableNode> VarList;
    }

    //Объявления переменных
    [Serializable()]
    public class SGlobalVarNode : SVariableNode
    {
    }

    /// <summary>
    /// As a subclass of SGlobalVarNode, a global declaration fits into SProgramNode.GlobalVarList.
    /// </summary>
    [Serializable()]
    public class SGlobalDeclareNode : SGlobalVarNode
    {
    }


    [Serializable()]
    public class SDeclareNode : SVariableNode
    {
    }

    [Serializable()]
    public class SDeclareAndAssignNode : SVariableNode
    {
        /// <summary>
        /// Initial value assigned at the point of declaration.
        /// </summary>
        public SExprNode Expr;
    }


    /// <summary>
    /// Parameters are declarations, so each carries Name and _Type like a local variable.
    /// </summary>
    [Serializable()]
    public class SParameterNode : SDeclareNode
    {
    }

    /// <summary>
    /// Property access: PassedParameters holds the arguments passed to Prop. SPropertyAssignNode
    /// wraps this node when the property is an assignment target.
    /// </summary>
    [Serializable()]
    public class SPropertyNode : SExprNode
    {
        public List<SExprNode> PassedParameters;
        public bool NeedRead;
        public System.Reflection.PropertyInfo Prop;
    }

    [Serializable()]
    // статическое поле или константа сборки
    public class SFieldNode : SExprNode
    {
        public System.Reflection.FieldInfo Field;
    }

    /// <summary>
    /// Array creation of OfType elements, with the element count coming from the Length expression.
    /// </summary>
    [Serializable()]
    public class SNewArrayNode: SExprNode
    {
        public SExprNode Length;
        public System.Type OfType;
    }

    [Serializable()]
    // Индексатор
    public class SArrayElemNode : SExprNode
    {
        public SExprNode Arr;
        /// <summary>
        /// Index is a list, so one element access can carry several index expressions.
        /// </summary>
        public List<SExprNode> Index;
    }

    [Serializable()]
    // Конструктор класса
    public class SNewObjNode : SExprNode
    {
        public List<SExprNode> PassedParameters; 
        /// <summary>
        /// Constructor resolved for the new object; PassedParameters are its arguments.
        /// </summary>
        public System.Reflection.ConstructorInfo ConstInfo;
    }

    [Serializable()]
    // typeof
    public class STypeOfNode : SExprNode
    {
        public System.Type TypeExpr;
    }

    [Serializable()]
    // Узел sizeof
    public class SSizeOfNode : SExprNode
    {
        public System.Type TypeExpr;
    }

    [Serializable()]
    public class SCallFunctionNode : SExprNode
    {
    }

    /// <summary>
    /// Call to a method known through reflection, with MthdInfo as the target.
    /// </summary>
    [Serializable()]
    public class SCallOtherFunctionNode : SCallFunctionNode
    {
        public System.Reflection.MethodInfo MthdInfo;
        public List<SExprNode> PassedParameters;
    }

    [Serializable()]
    public class SCallOwnFunctionNode : SCallFunctionNode
    {
        public List<SExprNode> PassedParameters;
        /// <summary>
        /// Link to the called SFunctionNode, whose builders give the target of the call.
        /// </summary>
        public SFunctionNode _Function;
    }

    [Serializable()]
    public class SStmtListNode : SStmtNode
    {
        public List<SStmtNode> StmtList;
    }

    /// <summary>
    /// Store into an array element: Arr supplies the array and its indices, and Expr the value to
    /// store.
    /// </summary>
    [Serializable()]
    public class SArrayAssignNode : SStmtNode
    {
        public SArrayElemNode Arr;
        public SExprNode Expr;
    }

    [Serializable()]
    public class SVarAssignNode : SStmtNode
    {
        public SVariableNode Variable;
        public SExprNode Expr;
    }

    /// <summary>
    /// Assignment whose target is a member-access chain.
    /// </summary>
    [Serializable()]
    public class SDotAssignNode : SStmtNode
    {
        public SDotNode DotNode;
        public SExprNode Expr;
    }

    [Serializable()]
    public class SPropertyAssignNode : SStmtNode
    {
        public SPropertyNode Prop;
        public SExprNode Expr;
    }

    [Serializable()]
    public class SExitNode : SStmtNode
    {
    }

    [Serializable()]
    public class SBreakNode : SStmtNode
    {
    }

    [Serializable()]
    public class SContinueNode : SStmtNode
    {
    }

    [Serializable()]
    public class SReturnNode : SStmtNode
    {
        public SExprNode Expr;
    }

    [Serializable()]
    public class SPrintNode : SStmtNode
    {
        public SExprNode Expr;
    }

    [Serializable()]
    public class SRaiseNode : SStmtNode
    {
        public SExprNode Expr;
    }

    /// <summary>
    /// Condition selects between ThenBody and ElseBody.
    /// </summary>
    [Serializable()]
    public class SIfNode : SStmtNode
    {
        public SExprNode Condition;
        public SStmtNode ThenBody;
        public SStmtNode ElseBody;
    }


    #region Операторы на лейблах

    /// <summary>
    /// One SLabelNode object is referenced by both SLabelDefNode and SGotoNode; the two flags, both
    /// false at first, record whether a definition and a goto have been seen for this label.
    /// </summary>
    public class SLabelNode : SNode
    {
        public string Name = "";
        public bool HasLabelDefNode = false;
        public bool HasGotoNode = false;
    }


    public class SLabelDefNode : SStmtNode
    {
        /// <summary>
        /// Body is the statement that carries the label.
        /// </summary>
        public SLabelNode LabelNode;
        public SStmtNode Body;
    }

    public class SGotoNode : SStmtNode
    {
        public SLabelNode LabelNode;
    }

    #endregion


    #region Циклы

    /// <summary>
    /// For loop kept as its four parts: InitStmt, WhileExpr, IncStmt and Body.
    /// </summary>
    public class SForNode : SStmtNode
    {
        public SStmtNode InitStmt;
        public SStmtNode Body;
        public SStmtNode IncStmt;
        public SExprNode WhileExpr;
    }

    public class SRepeatNode : SStmtNode
    {
        public SStmtNode Body;
        public SExprNode Condition;
    }


    public class SWhileNode : SStmtNode
    {
        public SStmtNode Body;
        public SExprNode Condition;
    }

    #endregion

    #region Обработка исключений

    /// <summary>
    /// Catch clause: ExceptionType selects the exceptions it takes, ExceptionVar receives the
    /// caught object, and Body handles it. It derives from ASyntaxTree.StatementNode rather than
    /// SStmtNode, so it is held in the typed STryNode.ExceptionFilters list.
    /// </summary>
    [Serializable]
    public class SExceptionFilterNode : ASyntaxTree.StatementNode
    {
        public System.Type ExceptionType;
        public SVariableNode ExceptionVar;
        public SStmtNode Body;
    }

    /// <summary>
    /// Try statement made of TryStatements, then the filters in list order, then FinallyStatements.
    /// </summary>
    [Serializable]
    public class STryNode : SStmtNode
    {
        public SStmtNode TryStatements;
        public List<SExceptionFilterNode> ExceptionFilters;
        public SStmtNode FinallyStatements;
    }
    #endregion


    /// <summary>
    /// Function with a semantic Body of statements.
    /// </summary>
    [Serializable()]
    public class SNetFunctionNode : SFunctionNode
    {
        public SStmtNode Body;
    }

    /// <summary>
    /// Function imported from a native library: DllName names the library, DllNameMethod names the
    /// entry point, and CharSet sets how strings are marshaled in the platform call.
    /// </summary>
    [Serializable()]
    public class SNativeFunctionNode : SFunctionNode
    {
        public string DllName = "";

        public string DllNameMethod = "";

        public System.Runtime.InteropServices.CharSet CharSet;
    }
    
    /// <summary>
    /// Shared root for programs, units and libraries. UsedUnits holds further SProgramNode trees,
    /// so the trees of used units hang under the tree that uses them.
    /// </summary>
    [Serializable()]
    public class SProgramNode : SNode
    {
        public List<SGlobalVarNode> GlobalVarList;
        public List<SFunctionNode> SGeneric_Functions;
        public List<SProgramNode> UsedUnits;
    }

    [Serializable()]
    public class SProgramTree : SProgramNode
    {
        public string ProgramName = "";
    }

    [Serializable()]
    public class SUnitTree : SProgramNode
    {
        public string UnitName = "";
    }

    [Serializable()]
    public class SLibraryTree : SProgramNode
    {
        public string LibraryName = "";
    }	
}
