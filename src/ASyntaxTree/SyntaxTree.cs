/*
 * Defines syntax-tree nodes that the parser produces before any type is resolved: literals,
 * creation expressions, type expressions, operator nodes and the program roots. Types are still
 * names (TypeExpressionRef.TypeName) or nested type expressions, rather than the System.Type
 * values the semantic tree holds. Operator nodes carry the operation enums that the semantic tree
 * copies as they are.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

// Синтаксическое дерево
namespace ASyntaxTree
{
    [Serializable]
    public class CharLiteral : ExpressionNode
    {
        /// <summary>
        /// Character held as an integer code.
        /// </summary>
        public int Value;
    }

    [Serializable]
    public class BracketNode : ExpressionsNode
    {
    }

    // Выражения создания

    [Serializable]
    public class NewNode : ExpressionNode
    {
        /// <summary>
        /// Type to create, still unresolved, with Parameters as the arguments passed to it.
        /// </summary>
        public TypeExpression TypeExpr;
        public List<ExpressionNode> Parameters;
    }

    [Serializable]
    public class TypeOfNode : ExpressionNode
    {
        public TypeExpression TypeExpr;
    }

    [Serializable]
    public class SizeOfNode : ExpressionNode
    {
        public TypeExpression TypeExpr;
    }

    [Serializable]
    public class TypeExpressionRef: TypeExpression
    {
        public string TypeName = "";
    }

    [Serializable]
    public class TypeExprArray: TypeExpression
    {
        /// <summary>
        /// Array type described by the type expression of its elements.
        /// </summary>
        public TypeExpression OfType;
    }

    [Serializable]
    public class TypeExprArrayWithIndex: TypeExprArray
    {
        /// <summary>
        /// Adds an expression to the array type alongside its element type.
        /// </summary>
        public ExpressionNode IndexExpr;
    }

    [Serializable]
    public class BinaryOperation : ExpressionsNode
    {
    }

    [Serializable]
    public class AddBinaryOperation : BinaryOperation
    {
        public AddBinaryOperations Action;
    }

    [Serializable]
    public class MulBinaryOperation : BinaryOperation
    {
        public MulBinaryOperations Action;
    }

    [Serializable]
    public class IntegerOperation : ExpressionsNode
    {
        public IntegerOperations Action;
    }

    [Serializable]
    public class CompareOperation : ExpressionsNode
    {
        public CompareOperations Action;
    }
    
    [Serializable]
    public class LogicalOperation : ExpressionsNode
    {
        public LogicalOperations Action;
    }
	
    #region Program Nodes

    /// <summary>
    /// Root of one parsed source file, holding top-level functions, used units and their aliases,
    /// types, constants and variables, with MainFunction as the main statement block.
    /// </summary>
    [Serializable]
    public class ProgramNode: SyntaxNode
    {
        public string SourceFilename = "";
        public List<FunctionNode> Generic_Functions;
        /// <summary>
        /// Alias map keyed by IdentNode; keys match by reference unless IdentNode overrides
        /// equality.
        /// </summary>
        public Dictionary<IdentNode, IdentNode> Generic_UsesAliases;
        public List<IdentNode> Generic_Uses;
        public List<TypeNode> Generic_Types;
        public List<ConstNode> Generic_Const;
        public List<TypeVarNode> Generic_Vars;
        public StatementsNode MainFunction;
    }
	
	[Serializable]
	public class ProgramTree: ProgramNode
	{
		public string ProgramName = "";		
	}

	[Serializable]
    public class UnitTree: ProgramNode
    {
    	public string UnitName = "";		
    }
	
	[Serializable]
    public class LibraryTree: ProgramNode
    {
    	public string LibraryName = "";		
    }

    #endregion
}
