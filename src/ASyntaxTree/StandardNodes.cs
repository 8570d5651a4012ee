/*
 * Node classes of the syntax tree, as plain data holders with public fields and no behaviour
 * beyond IdentNode.ToString. Every node derives from SyntaxNode, which inherits
 * CommonUnit.Location, so each node carries a source position. Expression and statement nodes each
 * have their own base class. TypeExpression, ExceptionFilterNode and the declaration nodes derive
 * straight from SyntaxNode, so none of them fits a slot typed as an expression or a statement. All
 * classes are marked Serializable so whole trees can be passed to .NET serialization. List fields
 * have no initializer and stay null until a builder assigns them, while most name strings start as
 * "".
 */
using System;
using System.Collections.Generic;

namespace ASyntaxTree
{
    /// <summary>
    /// Root of every node type; it adds nothing beyond the inherited location.
    /// </summary>
    [Serializable]
    public class SyntaxNode : CommonUnit.Location
    {
    }

    #region Expressions

    [Serializable]
    public class ExpressionNode : SyntaxNode
    {
    }

    [Serializable]
    public class ExpressionsNode : ExpressionNode
    {
        /// <summary>
        /// Child expressions kept in source order; null until assigned.
        /// </summary>
        public List<ExpressionNode> Nodes;
    }

    [Serializable]
    public class TypeExpression : SyntaxNode
    {
    }

    [Serializable]
    public class IdentNode : SyntaxNode
    {
        /// <summary>
        /// Dotted name parts, joined by ToString.
        /// </summary>
        public List<string> IdentList;
        public List<ExpressionNode> BracketList;
        public List<ExpressionNode> SquareBracketList;
        /// <summary>
        /// Nested identifier hanging off this one; null when there is none.
        /// </summary>
        public IdentNode SubIdentNode;

        public override string ToString()
        {
            // Joins only IdentList, so bracket and sub-identifier parts are left out, e.g.
            // ["a","b"] gives "a.b".
            return string.Join(".", IdentList);
        }
    }

    [Serializable]
    public class IdentNodeExpr : ExpressionNode
    {
        public IdentNode Ident;
    }

    [Serializable]
    public class ExprDot : ExpressionNode
    {
        /// <summary>
        /// Target expression whose member is then reached through SubIdent.
        /// </summary>
        public ExpressionNode Expr;
        public IdentNode SubIdent;
    }

    [Serializable]
    public class ConstantNullNodeExpr : ExpressionNode
    {
    }

    [Serializable]
    public class StringLiteral : ExpressionNode
    {
        public string Value = "";
    }

    [Serializable]
    public class IntegerLiteral : ExpressionNode
    {
        public int Value;
    }

    [Serializable]
    public class RealLiteral : ExpressionNode
    {
        public double Value;
    }

    [Serializable]
    public class BooleanLiteral : ExpressionNode
    {
        public bool Value;
    }

    #endregion

    #region Statements

    [Serializable]
    public class StatementNode : SyntaxNode
    {
    }

    [Serializable]
    public class StatementsNode : StatementNode
    {
        /// <summary>
        /// Statements of a block in order; null until assigned.
        /// </summary>
        public List<StatementNode> Statements;
    }

    [Serializable]
    public class AssignNode : StatementNode
    {
        public IdentNode Ident;
        public ExpressionNode Expr;
    }

    [Serializable]
    public class IdentNodeStmt : StatementNode
    {
        public IdentNode Ident;
    }

    [Serializable]
    public class ExprDeclareNode : StatementNode
    {
        /// <summary>
        /// Every name in VarList shares the single Expr.
        /// </summary>
        public List<string> VarList;
        public ExpressionNode Expr;
    }

    [Serializable]
    public class TypeDeclareNode : StatementNode
    {
        public List<string> VarList;
        public TypeExpression Expr;
    }

    [Serializable]
    public class IfNode : StatementNode
    {
        public ExpressionNode Condition;
        public StatementNode ThenBody;
        /// <summary>
        /// Null when the if has no else branch.
        /// </summary>
        public StatementNode ElseBody;
    }

    [Serializable]
    public class ForNode : StatementNode
    {
        /// <summary>
        /// Whether the counter named CounterName is declared by the loop itself rather than being
        /// an existing variable.
        /// </summary>
        public bool DeclareCounter;
        public string CounterName = "";
        public ExpressionNode FromExpression;
        public ExpressionNode ToExpression;
        /// <summary>
        /// When true the counter moves from FromExpression down to ToExpression instead of up.
        /// </summary>
        public bool DownTo;
        public StatementNode Body;
    }

    [Serializable]
    public class WhileNode : StatementNode
    {
        public ExpressionNode Condition;
        public StatementNode Body;
    }

    [Serializable]
    public class RepeatNode : StatementNode
    {
        /// <summary>
        /// Typed as StatementsNode, so the repeat body is always a statement list, unlike the
        /// single Body of WhileNode.
        /// </summary>
        public StatementsNode Body;
        public ExpressionNode Condition;
    }

    [Serializable]
    public class GotoNode : StatementNode
    {
        public string Name = "";
    }

    [Serializable]
    public class LabelNode : StatementNode
    {
        public string Name = "";
        /// <summary>
        /// Statement the label is attached to.
        /// </summary>
        public StatementNode Body;
    }

    /// <summary>
    /// One handler clause of a try; it holds the variable name, the exception type it catches and
    /// the handler body.
    /// </summary>
    [Serializable]
    public class ExceptionFilterNode : SyntaxNode
    {
        public string ExceptionVarName = "";
        public TypeExpression ExceptionType;
        public StatementsNode Body;
    }

    [Serializable]
    public class TryNode : StatementNode
    {
        public StatementsNode TryStatements;
        /// <summary>
        /// Handlers listed in source order; FinallyStatements sits beside them and is null when
        /// absent.
        /// </summary>
        public List<ExceptionFilterNode> ExceptionFilters;
        public StatementsNode FinallyStatements;
    }

    [Serializable]
    public class PrintNode : StatementNode
    {
        public ExpressionNode Expr;
    }

    [Serializable]
    public class RaiseNode : StatementNode
    {
        public ExpressionNode Expr;
    }

    [Serializable]
    public class ReturnNode : StatementNode
    {
        public ExpressionNode Expr;
    }

    [Serializable]
    public class ExitNode : StatementNode
    {
    }

    [Serializable]
    public class BreakNode : StatementNode
    {
    }

    [Serializable]
    public class ContinueNode : StatementNode
    {
    }

    #endregion

    #region Declarations

    [Serializable]
    public class FunctionParameter : SyntaxNode
    {
        /// <summary>
        /// Type shared by the parameter or parameters declared by a subclass.
        /// </summary>
        public TypeExpression TypeExpr;
    }

    [Serializable]
    public class FunctionParameterVar : FunctionParameter
    {
        public string Name = "";
    }

    [Serializable]
    public class FunctionParameterList : FunctionParameter
    {
        /// <summary>
        /// Several names declared together with one TypeExpr.
        /// </summary>
        public List<string> ParList;
    }

    [Serializable]
    public class FunctionNode : SyntaxNode
    {
        public string Name = "";
        /// <summary>
        /// Mix of single-name and list parameter entries.
        /// </summary>
        public List<FunctionParameter> ParametersType;
        public TypeExpression ReturnType;
        /// <summary>
        /// Separates a function that yields ReturnType from a procedure.
        /// </summary>
        public bool IsFunction;
    }

    [Serializable]
    public class NetFunctionNode : FunctionNode
    {
        /// <summary>
        /// Body of a function written in the source language, in contrast to NativeFunctionNode,
        /// which names an external DLL entry.
        /// </summary>
        public StatementNode Body;
    }

    [Serializable]
    public class NativeFunctionNode : FunctionNode
    {
        public string DllName = "";
        public string DllNameMethod = "";
        /// <summary>
        /// Unlike the other string fields it has no initializer, so it is null when not set.
        /// </summary>
        public string CharSet;
    }

    [Serializable]
    public class TypeNode : SyntaxNode
    {
        public string Name = "";
        public TypeExpression Expr;
    }

    [Serializable]
    public class ConstNode : SyntaxNode
    {
        public string Name = "";
        public ExpressionNode Expr;
    }

    [Serializable]
    public class TypeVarNode : SyntaxNode
    {
        public string Name = "";
        public TypeExpression Expr;
    }

    #endregion
}
