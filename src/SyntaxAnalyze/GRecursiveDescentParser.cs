/*
 * Turns a scanned token list into an ASyntaxTree program, unit or library tree by recursive
 * descent over one shared cursor. The constructor stores the tokens and file name and calls
 * ParseProgram. ParseProgram reads an optional header, then top-level uses, var, type, const,
 * procedure and function sections, then the main statements, calling ParseStatement,
 * ParseExpression, ParseIdent, ParseTypeExpression and ParseParameterType, each of which reads
 * tokens[index] and leaves index on the first token it did not consume. Expressions are first
 * gathered as a flat sequence of operands and operator nodes and then handed to
 * ExpressionStructurer for grouping, where OperatorGrouper folds one operator together with its
 * operands. Compound assignments such as x += e are parsed by rewriting the token list itself and
 * parsing the rewritten statement again.
 */
using System;  
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CommonUnit;
using ScannerUnit;  

namespace SyntaxAnalyze
{
    public partial class GParser
    {
        /// <summary>
        /// Source name stamped onto every parsed statement and onto the tree; ResetState turns a
        /// null or empty value into an empty string.
        /// </summary>
        internal string fname;
        /// <summary>
        /// Token list shared by all parse methods. It is not read-only: the compound-assignment
        /// branch of ParseStatement changes a token's Kind in place and inserts tokens, so every
        /// position after the rewrite point shifts.
        /// </summary>
        internal List<Token> tokens;
        /// <summary>
        /// Cursor into tokens. Each parse method starts at tokens[index] and returns with index on
        /// the first token it did not consume, which is why the last consumed token is always
        /// tokens[index - 1] when end positions are set.
        /// </summary>
        internal int index;
        /// <summary>
        /// Result of ParseProgram: a ProgramTree, UnitTree or LibraryTree depending on the header
        /// keyword; stays null when the constructor receives an empty token list.
        /// </summary>
        public ASyntaxTree.ProgramNode SyntaxTree;
        /// <summary>
        /// When false, ParseProgram treats an unrecognised top-level token as the start of
        /// headerless main statements. ResetState clears it.
        /// </summary>
        internal bool isUnit;

        /// <summary>
        /// Puts the cursor back on the first token and clears isUnit; a non-empty fname is kept,
        /// and tokens and SyntaxTree are left untouched.
        /// </summary>
        public void ResetState()
        {
            if (String.IsNullOrEmpty(fname)) fname = "";
            index = 0;
            isUnit = false;
        }
        /// <summary>
        /// Checks that TK has the expected kind and then advances the shared cursor by one,
        /// whichever token TK is, so callers pass tokens[index]. A mismatch throws a
        /// ParserException naming the expected keyword through TokenKind2Str and carrying TK for
        /// its position. The return value is always false and callers ignore it.
        /// </summary>
        internal bool ExpectKW(Token TK, TokenKind KW)
        {
            if (TK.Kind != KW) throw new ParserException("ожидалось \"" + CommonUnit.CommonUnit.TokenKind2Str(KW) + "\"", TK);
            index++;
            return false;
        }
        /// <summary>
        /// Cursor-based form that checks tokens[index]. Past the end of the list it throws a plain
        /// Exception rather than a ParserException, because there is no token to attach a position
        /// to.
        /// </summary>
        internal bool ExpectKW(TokenKind KW)
        {
            if (index < tokens.Count) return ExpectKW(tokens[index], KW);
            else throw new Exception("неожиданный конец, ожидалось \"" + CommonUnit.CommonUnit.TokenKind2Str(KW) + "\"");
        }
        /// <summary>
        /// Parses a type: 'array [expr] of T', 'array [] of T', 'array of T', or a possibly dotted
        /// type name such as System.Int32. The element type is parsed recursively, so 'array of
        /// array of integer' nests two array nodes. Returns null, with no position set, when the
        /// cursor is already past the end; any other starting token throws.
        /// </summary>
        internal ASyntaxTree.TypeExpression ParseTypeExpression()
        {
            ASyntaxTree.TypeExpression te = null;
            // The start position is captured before anything is consumed; it is null only when no
            // token is left, in which case te also stays null and the position step at the end is
            // skipped.
            var tstart = (index < tokens.Count) ? new TextPos(tokens[index].BeginLine, tokens[index].BeginColumn) : null;
            if (index < tokens.Count)
            {
                if (tokens[index].Kind == TokenKind.ARRAY_IDENT)
                {
                    index++;
                    // After 'array' a square bracket selects the indexed form; any other token
                    // must be the word 'of'.
                    if (tokens[index].Kind == TokenKind.SQUARE_BRACKET_OPEN)
                    {
                        ASyntaxTree.TypeExprArrayWithIndex texpr;
                        texpr = new ASyntaxTree.TypeExprArrayWithIndex();
                        index++;
                        // Empty brackets leave IndexExpr unset and just step over ']'; otherwise
                        // the index expression is parsed and ']' is required after it.
                        if (tokens[index].Kind != TokenKind.SQUARE_BRACKET_CLOSE)
                        {
                            texpr.IndexExpr = ParseExpression();
                            ExpectKW(TokenKind.SQUARE_BRACKET_CLOSE);
                        }
                        else index++;
                        // 'of' is not a keyword token but an identifier compared
                        // case-insensitively, so 'OF' and 'Of' are accepted as well.
                        if ((tokens[index].Kind == TokenKind.STRING_IDENT) && ((((string)tokens[index].Data).ToLower() == "of")))
                        {
                            index++;
                            texpr.OfType = ParseTypeExpression();
                            te = texpr;
                        }
                        else
                            throw new ParserException("ожидалось \"of\"", tokens[index]);
                    }
                    else
                    {
                        if ((tokens[index].Kind == TokenKind.STRING_IDENT) && ((((string)tokens[index].Data).ToLower() == "of")))
                        {
                            index++;
                            ASyntaxTree.TypeExprArray texpr;
                            texpr = new ASyntaxTree.TypeExprArray();
                            texpr.OfType = ParseTypeExpression();
                            te = texpr;
                        }
                        else
                            throw new ParserException("ожидалось \"of\"", tokens[index]);
                    }
                }
                else
                    if (tokens[index].Kind == TokenKind.STRING_IDENT)
                    {
                        ASyntaxTree.TypeExpressionRef texpr;
                        string str = "";
                        texpr = new ASyntaxTree.TypeExpressionRef();
                        // Collects leading 'name.' pairs into str: System . Collections . List
                        // gives 'System.Collections.' and stops at List because no dot follows it.
                        // tokens[index + 1] is read here, so another token is assumed to follow
                        // the name.
                        while (true)
                        {
                            if (!((index < tokens.Count) && (tokens[index].Kind == TokenKind.STRING_IDENT) && (tokens[index + 1].Kind == TokenKind.DOT))) break;
                            str = str + (string)tokens[index].Data + ".";
                            index += 2;
                        }
                        texpr.TypeName = str;
                        // The last segment must be an identifier: ExpectKW verifies it and
                        // advances, then the cursor steps back to read its text and forward again.
                        // With the example above TypeName becomes 'System.Collections.List'.
                        ExpectKW(TokenKind.STRING_IDENT);
                        index--;
                        texpr.TypeName = texpr.TypeName + (string)tokens[index].Data;
                        index++;
                        te = texpr;

                    }
                    else
                        throw new ParserException("Неизвестный элемент в разборе [" + index.ToString() + "]",  tokens[index]);
            }
            // The end position comes from the last consumed token, tokens[index - 1], under the
            // cursor convention.
            if (te != null)
            {
                te.DefineBeginPos(tstart);
                te.DefineEndPos(tokens[index - 1].EndLine,tokens[index-1].EndColumn);
            }
            return te;
        }

        /// <summary>
        /// Hands the flat operand/operator list built by ParseExpression to ExpressionStructurer;
        /// the node is passed by reference so the structurer may replace it, and ParseExpression
        /// continues with whatever node comes back.
        /// </summary>
        internal void StructureExpressionNode(ref ASyntaxTree.ExpressionsNode ExprNode)
        {
            ExpressionStructurer.StructureExpressionNode(this, ref ExprNode);
        }

        public partial class ExpressionStructurer
        {
            public GParser Parser;
            public ASyntaxTree.ExpressionsNode ExprNode;

            /// <summary>
            /// Folds one operator of a flat expression list into a node that owns its operands.
            /// </summary>
            public class OperatorGrouper
            {
                /// <summary>
                /// Turns the operator at position i of ExprNode.Nodes into a subtree by moving its
                /// operands out of the flat list into the operator's own Nodes list, since operator
                /// nodes are ExpressionsNode instances. A 'not', a subtraction at position 0, or
                /// any call with Unar set is unary and takes only its right neighbour; every other
                /// operator takes both neighbours. Afterwards the list is one entry shorter (unary)
                /// or two shorter (binary), and the operator, now at position i or i - 1, stands
                /// for the whole subexpression.
                /// </summary>
                public static void ProcessExpressionNode(GParser parser, ExpressionStructurer owner, ref ASyntaxTree.ExpressionsNode ExprNode, int i, bool Unar)
                {
                    (ExprNode.Nodes[i] as ASyntaxTree.ExpressionsNode).Nodes = new List<ASyntaxTree.ExpressionNode>();
                    // Because && binds tighter than ||, this reads as three alternatives: a
                    // logical not anywhere, a minus with nothing to its left, or a forced unary
                    // call from the recursion below. For [-, 5] at i = 0 the minus is unary.
                    if ((ExprNode.Nodes[i] is ASyntaxTree.LogicalOperation) && ((ExprNode.Nodes[i] as ASyntaxTree.LogicalOperation).Action == ASyntaxTree.LogicalOperations.logic_not) ||
                                    (ExprNode.Nodes[i] is ASyntaxTree.AddBinaryOperation) && ((ExprNode.Nodes[i] as ASyntaxTree.AddBinaryOperation).Action == ASyntaxTree.AddBinaryOperations.Subtraction) && (i - 1 < 0) || Unar)
                    {
                        // The operand is fetched before any recursion. If it is itself a not or
                        // minus, the recursive call folds it with its own operand first and t then
                        // refers to a finished subtree. For [not, not, p] at i = 0 the inner call
                        // gives [not, not(p)], and the outer one gives [not(not(p))].
                        var t = ExprNode.Nodes[i + 1];
                        if (((ExprNode.Nodes[i + 1] is ASyntaxTree.LogicalOperation) && ((ExprNode.Nodes[i + 1] as ASyntaxTree.LogicalOperation).Action == ASyntaxTree.LogicalOperations.logic_not)) ||
                                    ((ExprNode.Nodes[i + 1] is ASyntaxTree.AddBinaryOperation) && ((ExprNode.Nodes[i + 1] as ASyntaxTree.AddBinaryOperation).Action == ASyntaxTree.AddBinaryOperations.Subtraction)))
                            ProcessExpressionNode(parser, owner, ref ExprNode, i + 1, true);
                        (ExprNode.Nodes[i] as ASyntaxTree.ExpressionsNode).Nodes.Add(t);
                        // The operand sits after the operator, so removing it leaves the operator
                        // at position i.
                        ExprNode.Nodes.Remove(t);
                    }
                    else if ((i + 1 < ExprNode.Nodes.Count) && (i - 1 >= 0))
                    {
                        // The binary case needs a neighbour on each side; otherwise the
                        // operand-count error below is raised. A unary not or minus right of the
                        // operator is folded first, so [a, *, -, b] at i = 1 becomes [a, *, -(b)]
                        // and then [*(a, -(b))].
                        var t = ExprNode.Nodes[i - 1];
                        if (((ExprNode.Nodes[i + 1] is ASyntaxTree.LogicalOperation) && ((ExprNode.Nodes[i + 1] as ASyntaxTree.LogicalOperation).Action == ASyntaxTree.LogicalOperations.logic_not)) ||
                                    ((ExprNode.Nodes[i + 1] is ASyntaxTree.AddBinaryOperation) && ((ExprNode.Nodes[i + 1] as ASyntaxTree.AddBinaryOperation).Action == ASyntaxTree.AddBinaryOperations.Subtraction)))
                            ProcessExpressionNode(parser, owner, ref ExprNode, i + 1, true);
                        // The right operand is read only after that folding, so it is the
                        // completed unary subtree rather than the bare minus.
                        var t2 = ExprNode.Nodes[i + 1];
                        (ExprNode.Nodes[i] as ASyntaxTree.ExpressionsNode).Nodes.Add(t);
                        (ExprNode.Nodes[i] as ASyntaxTree.ExpressionsNode).Nodes.Add(t2);
                        // Left operand first, right operand second; once the left one is removed
                        // the operator sits at i - 1.
                        ExprNode.Nodes.Remove(t);
                        ExprNode.Nodes.Remove(t2);
                        i--;
                    }
                    else throw new ParserException("Для операции требуется 2 операнда", ExprNode.Nodes[i]);
                }
            }
        }

        /// <summary>
        /// Reads consecutive tokens that can belong to an expression into one flat ExpressionsNode
        /// in source order, with literals, names and bracketed groups as operands and each operator
        /// as a separate node. The first token of any other kind ends the expression without being
        /// consumed: ')', ',', ';', 'then', 'do', 'to' and ':=' all stop it this way, which is how
        /// callers regain control. The flat list is then grouped by StructureExpressionNode.
        /// </summary>
        internal ASyntaxTree.ExpressionNode ParseExpression()
        {
            // Running out of tokens is reported against the last token so the error still carries
            // a position.
            if (!(index < tokens.Count)) throw new ParserException("Парсинг выражения. Неожиданный конец файла", tokens[tokens.Count - 1]);
            ASyntaxTree.ExpressionNode ret = null;
            ASyntaxTree.ExpressionsNode ExprNode = new ASyntaxTree.ExpressionsNode();
            ExprNode.Nodes = new List<ASyntaxTree.ExpressionNode>();
            bool flag;
            do
            {
                // Each loop pass handles one element. Cases that consume several tokens end with
                // index on their own last token, because the shared index++ after the switch then
                // steps past it.
                var tstart = new TextPos(tokens[index].BeginLine, tokens[index].BeginColumn);
                bool stop = false;
                switch (tokens[index].Kind)
                {
                    // A parenthesised group: inner ParseExpression calls repeat until the cursor
                    // is on ')', and each result becomes one entry of the BracketNode. The ')'
                    // itself is left for the index++ after the switch.
                    case TokenKind.PAREN_OPEN:
                        {
                            index++;
                            var Bracket = new ASyntaxTree.BracketNode();
                            Bracket.Nodes = new List<ASyntaxTree.ExpressionNode>();
                            while (true)
                            {
                                if (tokens[index].Kind == TokenKind.PAREN_CLOSE) break;
                                Bracket.Nodes.Add(ParseExpression());
                            }
                            ExprNode.Nodes.Add(Bracket);
                            break;
                        }
                    // nil and each literal kind become one leaf node; the scanner's Data object is
                    // cast to the literal's value type, and a character literal is kept as an int
                    // code. The boolean literals come from their keyword kinds and do not read
                    // Data.
                    case TokenKind.CONST_NIL:
                        {
                            ExprNode.Nodes.Add(new ASyntaxTree.ConstantNullNodeExpr());
                            break;
                        }
                    case TokenKind.STRING_KIND:
                        {
                            var Literal = new ASyntaxTree.StringLiteral();
                            Literal.Value = (string)tokens[index].Data;
                            ExprNode.Nodes.Add(Literal);
                            break;
                        }
                    case TokenKind.INTEGER_KIND:
                        {
                            var Literal = new ASyntaxTree.IntegerLiteral();
                            Literal.Value = (int)tokens[index].Data;
                            ExprNode.Nodes.Add(Literal);
                            break;
                        }
                    case TokenKind.FLOAT_KIND:
                        {
                            var Literal = new ASyntaxTree.RealLiteral();
                            Literal.Value = (double)tokens[index].Data;
                            ExprNode.Nodes.Add(Literal);
                            break;
                        }
                    case TokenKind.CHAR_KIND:
                        {
                            var Literal = new ASyntaxTree.CharLiteral();
                            Literal.Value = (int)tokens[index].Data;
                            ExprNode.Nodes.Add(Literal);
                            break;
                        }
                    case TokenKind.CONST_TRUE:
                        {
                            var Literal = new ASyntaxTree.BooleanLiteral();
                            Literal.Value = true;
                            ExprNode.Nodes.Add(Literal);
                            break;
                        }
                    case TokenKind.CONST_FALSE:
                        {
                            var Literal = new ASyntaxTree.BooleanLiteral();
                            Literal.Value = false;
                            ExprNode.Nodes.Add(Literal);
                            break;
                        }
                    // Operators are added as bare nodes with only Action set; grouping them with
                    // operands is left to StructureExpressionNode and OperatorGrouper. '-' is
                    // always added as a subtraction here and is treated as unary during grouping
                    // when it stands at position 0 of a list.
                    case TokenKind.ADD_OP:
                        {
                            ASyntaxTree.AddBinaryOperation op = new ASyntaxTree.AddBinaryOperation();
                            op.Action = ASyntaxTree.AddBinaryOperations.Addition;
                            ExprNode.Nodes.Add(op);
                            break;
                        }
                    case TokenKind.SUB_OP:
                        {
                            ASyntaxTree.AddBinaryOperation op = new ASyntaxTree.AddBinaryOperation();
                            op.Action = ASyntaxTree.AddBinaryOperations.Subtraction;
                            ExprNode.Nodes.Add(op);
                            break;
                        }
                    case TokenKind.MUL_OP:
                        {
                            ASyntaxTree.MulBinaryOperation Operation = new ASyntaxTree.MulBinaryOperation();
                            Operation.Action = ASyntaxTree.MulBinaryOperations.Multiplication;
                            ExprNode.Nodes.Add(Operation);
                            break;
                        }
                    case TokenKind.DIV_OP:
                        {
                            ASyntaxTree.MulBinaryOperation Operation = new ASyntaxTree.MulBinaryOperation();
                            Operation.Action = ASyntaxTree.MulBinaryOperations.Division;
                            ExprNode.Nodes.Add(Operation);
                            break;
                        }
                    // div and mod have their own IntegerOperation node type, separate from * and
                    // /.
                    case TokenKind.INT_DIV_OP:
                        {
                            ASyntaxTree.IntegerOperation Operation = new ASyntaxTree.IntegerOperation();
                            Operation.Action = ASyntaxTree.IntegerOperations.DivisionInteger;
                            ExprNode.Nodes.Add(Operation);
                            break;
                        }
                    case TokenKind.INT_MOD_OP:
                        {
                            ASyntaxTree.IntegerOperation Operation = new ASyntaxTree.IntegerOperation();
                            Operation.Action = ASyntaxTree.IntegerOperations.ModInteger;
                            ExprNode.Nodes.Add(Operation);
                            break;
                        }
                    // and, or, xor and not share LogicalOperation; not is the one that
                    // OperatorGrouper treats as unary.
                    case TokenKind.TK_LOGIC_AND:
                        {
                            ASyntaxTree.LogicalOperation Operation = new ASyntaxTree.LogicalOperation();
                            Operation.Action = ASyntaxTree.LogicalOperations.logic_and;
                            ExprNode.Nodes.Add(Operation);
                            break;
                        }
                    case TokenKind.TK_LOGIC_OR:
                        {
                            ASyntaxTree.LogicalOperation Operation = new ASyntaxTree.LogicalOperation();
                            Operation.Action = ASyntaxTree.LogicalOperations.logic_or;
                            ExprNode.Nodes.Add(Operation);
                            break;
                        }
                    case TokenKind.TK_LOGIC_XOR:
                        {
                            ASyntaxTree.LogicalOperation Operation = new ASyntaxTree.LogicalOperation();
                            Operation.Action = ASyntaxTree.LogicalOperations.logic_xor;
                            ExprNode.Nodes.Add(Operation);
                            break;
                        }
                    case TokenKind.TK_LOGIC_NOT:
                        {
                            ASyntaxTree.LogicalOperation Operation = new ASyntaxTree.LogicalOperation();
                            Operation.Action = ASyntaxTree.LogicalOperations.logic_not;
                            ExprNode.Nodes.Add(Operation);
                            break;
                        }
                    // The six comparisons share CompareOperation and differ only in Action.
                    case TokenKind.TK_EQUAL:
                        {
                            ASyntaxTree.CompareOperation Operation = new ASyntaxTree.CompareOperation();
                            Operation.Action = ASyntaxTree.CompareOperations.Equal;
                            ExprNode.Nodes.Add(Operation);
                            break;
                        }
                    case TokenKind.TK_NO_EQUAL:
                        {
                            ASyntaxTree.CompareOperation Operation = new ASyntaxTree.CompareOperation();
                            Operation.Action = ASyntaxTree.CompareOperations.NoEqual;
                            ExprNode.Nodes.Add(Operation);
                            break;
                        }
                    case TokenKind.TK_GREATER_THAN:
                        {
                            ASyntaxTree.CompareOperation Operation = new ASyntaxTree.CompareOperation();
                            Operation.Action = ASyntaxTree.CompareOperations.GreaterThan;
                            ExprNode.Nodes.Add(Operation);
                            break;
                        }
                    case TokenKind.TK_GREATER_THAN_OR_EQUAL:
                        {
                            ASyntaxTree.CompareOperation Operation = new ASyntaxTree.CompareOperation();
                            Operation.Action = ASyntaxTree.CompareOperations.GreaterThanOrEqual;
                            ExprNode.Nodes.Add(Operation);
                            break;
                        }
                    case TokenKind.TK_LESS_THAN:
                        {
                            ASyntaxTree.CompareOperation Operation = new ASyntaxTree.CompareOperation();
                            Operation.Action = ASyntaxTree.CompareOperations.LessThan;
                            ExprNode.Nodes.Add(Operation);
                            break;
                        }
                    case TokenKind.TK_LESS_THAN_OR_EQUAL:
                        {
                            ASyntaxTree.CompareOperation Operation = new ASyntaxTree.CompareOperation();
                            Operation.Action = ASyntaxTree.CompareOperations.LessThanOrEqual;
                            ExprNode.Nodes.Add(Operation);
                            break;
                        }
                    // Member access on the element just added: the last node is popped and becomes
                    // ExprDot.Expr, and ParseIdent reads the member together with its own
                    // arguments, indexes and further dots, as in 'abc'.Length or (a).b. A dot that
                    // directly follows a name never reaches this case, because ParseIdent has
                    // already taken it.
                    case TokenKind.DOT:
                        {
                            index++;
                            ASyntaxTree.ExprDot fn = new ASyntaxTree.ExprDot();
                            fn.Expr = ExprNode.Nodes[ExprNode.Nodes.Count - 1];
                            ExprNode.Nodes.RemoveAt(ExprNode.Nodes.Count - 1);
                            fn.SubIdent = ParseIdent();
                            ExprNode.Nodes.Add(fn);
                            index--;
                            break;
                        }
                    // The words new, typeof and sizeof arrive as plain identifiers and are
                    // recognised case-insensitively; any other name is parsed by ParseIdent.
                    case TokenKind.STRING_IDENT:
                        {
                            string IdentValue = (string)tokens[index].Data;
                            if (IdentValue.ToLower() == "new")
                            {
                                // new T or new T(args): the argument list is optional, '()' is
                                // accepted, and arguments are separated by commas; a token other
                                // than ',' or ')' after an argument throws.
                                index++;
                                var New = new ASyntaxTree.NewNode();
                                New.TypeExpr = ParseTypeExpression();
                                New.Parameters = new List<ASyntaxTree.ExpressionNode>();
                                if (tokens[index].Kind == TokenKind.PAREN_OPEN)
                                {
                                    index++;
                                    if (tokens[index].Kind != TokenKind.PAREN_CLOSE)
                                        while (true)
                                        {
                                            if (!(index < tokens.Count)) break;
                                            New.Parameters.Add(ParseExpression());
                                            if ((index < tokens.Count) && (tokens[index].Kind == TokenKind.COMMA)) index++;
                                            else
                                            {
                                                if ((index < tokens.Count) && (tokens[index].Kind == TokenKind.PAREN_CLOSE))
                                                {
                                                    index++;
                                                    break;
                                                }
                                                else throw new ParserException("Ожидалось \",\" или \")\"", tokens[index]);
                                            }
                                        }
                                    else index++;
                                }
                                ExprNode.Nodes.Add(New);
                                index--;
                            }
                            else if (IdentValue.ToLower() == "typeof")
                            {
                                // typeof(T) and sizeof(T) take exactly one type expression, not a
                                // value expression, between required parentheses.
                                index++;
                                var New = new ASyntaxTree.TypeOfNode();
                                ExpectKW(TokenKind.PAREN_OPEN);
                                New.TypeExpr = ParseTypeExpression();
                                ExpectKW(TokenKind.PAREN_CLOSE);
                                ExprNode.Nodes.Add(New);
                                index--;
                            }
                            else if (IdentValue.ToLower() == "sizeof")
                            {
                                index++;
                                var New = new ASyntaxTree.SizeOfNode();
                                ExpectKW(TokenKind.PAREN_OPEN);
                                New.TypeExpr = ParseTypeExpression();
                                ExpectKW(TokenKind.PAREN_CLOSE);
                                ExprNode.Nodes.Add(New);
                                index--;
                            }
                            else
                            {
                                // A plain name, which may be dotted, called or indexed, becomes an
                                // IdentNodeExpr.
                                var indi = new ASyntaxTree.IdentNodeExpr();
                                indi.Ident = ParseIdent();
                                ExprNode.Nodes.Add(indi);
                                index--;
                            }
                            break;
                        }
                    // Any other token kind ends the expression without being consumed.
                    default:
                        stop = true;
                        break;
                }
                if (stop) break;
                // Begin and end positions are set on the flat node on every pass, with the end
                // taken from the element's last token.
                ExprNode.DefineBeginPos(tstart);
                ExprNode.DefineEndPos(tokens[index].EndLine,tokens[index].EndColumn);
                index++;
                // The loop also ends once index reaches the final token of the list, so that token
                // is never read as part of an expression: with 10 tokens, an element ending at
                // index 8 moves the cursor to 9 and stops the loop.
                if (index >= tokens.Count - 1) flag = false; else flag = true;
            } while (flag);
            // Grouping happens once, after the whole flat list is built. The structurer may
            // replace ExprNode, and an empty result, for instance when the first token was ')' or
            // ';', throws 'expected expression' with the current token kind.
            StructureExpressionNode(ref ExprNode);
            if (ExprNode.Nodes.Count == 0) throw new ParserException("ожидалось выражение (" + tokens[index].Kind.ToString() + ")", tokens[index]);
            ret = ExprNode;
            // A dot still under the cursor can only be left by the final-token stop above, since
            // the switch handles every other dot; it turns the whole expression into the target of
            // a member access.
            if ((index < tokens.Count) && (tokens[index].Kind == TokenKind.DOT))
            {
                var t = new ASyntaxTree.ExprDot();
                t.Expr = ret;
                index++;
                t.SubIdent = ParseIdent();
                ret = t;
            }
            return ret;
        }

        /// <summary>
        /// Parses a name reference: dotted segments go into IdentList, then an optional '('
        /// argument list ')' into BracketList, an optional '[' index list ']' into
        /// SquareBracketList, and a further '.' member is parsed recursively into SubIdentNode. For
        /// 'a.b.f(1, x)[2].c', IdentList is [a, b, f], BracketList holds 1 and x, SquareBracketList
        /// holds 2, and SubIdentNode is c.
        /// </summary>
        internal ASyntaxTree.IdentNode ParseIdent()
        {
            ASyntaxTree.IdentNode ident;
            var tstart = new TextPos(tokens[index].BeginLine, tokens[index].BeginColumn);
            ident = new ASyntaxTree.IdentNode();
            ident.IdentList = new List<string>();
            while (true)
            {
                // tokens[index + 1] is read to see whether a dot follows, so another token is
                // assumed after the name.
                if (!((index < tokens.Count) && (tokens[index].Kind == TokenKind.STRING_IDENT) && (tokens[index + 1].Kind == TokenKind.DOT))) break;
                ident.IdentList.Add((string)tokens[index].Data);//простой случай
                index += 2;
            }
            // The final segment must be an identifier and is read back after ExpectKW has advanced
            // past it.
            this.ExpectKW(TokenKind.STRING_IDENT);
            index--;
            ident.IdentList.Add((string)tokens[index].Data);
            index++;
            ident.BracketList = new List<ASyntaxTree.ExpressionNode>();
            // Both lists are always created, so 'f()' and 'f' produce identical nodes, each with
            // an empty BracketList.
            if (tokens[index].Kind == TokenKind.PAREN_OPEN)
            {
                index++;
                if (tokens[index].Kind != TokenKind.PAREN_CLOSE)
                    while (true)
                    {
                        if (!(index < tokens.Count)) break;
                        ident.BracketList.Add(this.ParseExpression());
                        // After each argument a comma continues the list; any other token must be
                        // the closing bracket.
                        if ((index < tokens.Count) && (tokens[index].Kind == TokenKind.COMMA)) index++;
                        else { this.ExpectKW(TokenKind.PAREN_CLOSE); break; }
                    }
                else index++;
            }
            ident.SquareBracketList = new List<ASyntaxTree.ExpressionNode>();
            if (tokens[index].Kind == TokenKind.SQUARE_BRACKET_OPEN)
            {
                index++;
                if (tokens[index].Kind != TokenKind.SQUARE_BRACKET_CLOSE)
                    while (true)
                    {
                        if (!(index < tokens.Count)) break;
                        ident.SquareBracketList.Add(this.ParseExpression());
                        if ((index < tokens.Count) && (tokens[index].Kind == TokenKind.COMMA)) index++;
                        else { this.ExpectKW(TokenKind.SQUARE_BRACKET_CLOSE); break; }
                    }
                else index++;
            }
            // A dot after the brackets, as in f(x).y, starts a nested IdentNode instead of
            // extending IdentList, which keeps the arguments attached to f.
            if (tokens[index].Kind == TokenKind.DOT)
            {
                index++;
                ident.SubIdentNode = ParseIdent();
            }
            ident.DefineBeginPos(tstart);
            ident.DefineEndPos(tokens[index-1].EndLine,tokens[index-1].EndColumn);
            return ident;
        }

        /// <summary>
        /// Parses one parameter group 'a, b, c : T'. A single name gives a FunctionParameterVar;
        /// two or more give one FunctionParameterList whose names share the type expression, so 'x,
        /// y: integer' yields ParList [x, y]. ParseProgram calls this once per ';'-separated group.
        /// </summary>
        internal ASyntaxTree.FunctionParameter ParseParameterType()
        {
            var idList = new List<string>();
            while (true)
            {
                if (!(index < tokens.Count)) break;
                // Every position in the name list must hold an identifier; any other token throws.
                if (index < tokens.Count) if (tokens[index].Kind == TokenKind.STRING_IDENT) idList.Add((string)tokens[index].Data);
                    else throw new ParserException("ожидалcя идентификатор",  tokens[index]);
                index++;
                // A comma continues the name list; any other token ends it and must be ':'.
                if (tokens[index].Kind == TokenKind.COMMA) index++; else break;
            }
            this.ExpectKW(TokenKind.COLON);
            ASyntaxTree.TypeExpression te = this.ParseTypeExpression();
            if (idList.Count == 1)
            {
                var par = new ASyntaxTree.FunctionParameterVar();
                par.TypeExpr = te;
                par.Name = idList[0];
                return par;
            }
            else
            {
                var par = new ASyntaxTree.FunctionParameterList();
                par.TypeExpr = te;
                par.ParList = idList;
                return par;
            }
        }

        /// <summary>
        /// Parses one statement starting at the cursor and returns its node with FileName and
        /// positions set. No statement consumes its trailing ';': the enclosing block, loop or
        /// ParseProgram expects it. When the token starts no statement, MustFound decides: true
        /// throws, false returns null, which is how 'then', 'else', 'do' and label bodies may be
        /// empty, as in 'if c then else x := 1'.
        /// </summary>
        internal ASyntaxTree.StatementNode ParseStatement(bool MustFound)
        {
            ASyntaxTree.StatementNode ret = null;
            // Past the end there is no token to start on, so the error points at the previous one.
            if (!(index < tokens.Count)) throw new ParserException("Неожиданный конец файла", tokens[index - 1]);
            var tstart = new TextPos(tokens[index].BeginLine, tokens[index].BeginColumn);
            switch (tokens[index].Kind)
            {
                // begin ... end: every inner statement must be followed by ';', including the
                // last, so 'begin x := 1; end' is accepted but 'begin x := 1 end' fails at 'end'.
                // Inner statements use MustFound = true, so an empty statement such as ';;' is
                // rejected.
                case TokenKind.KW_BEGIN:
                    {
                        index++;
                        var Bracket = new ASyntaxTree.StatementsNode();
                        Bracket.Statements = new List<ASyntaxTree.StatementNode>();
                        while (true)
                        {
                            if (!((index < tokens.Count) && (tokens[index].Kind != TokenKind.KW_END))) break;
                            Bracket.Statements.Add(ParseStatement(true));
                            ExpectKW(TokenKind.SEMI);
                        }
                        ExpectKW(TokenKind.KW_END);
                        ret = Bracket;
                        break;
                    }
                // A local 'var a, b := expr' becomes an ExprDeclareNode and 'var a, b : T' a
                // TypeDeclareNode, both holding the whole name list. If the tokens run out right
                // after the names, nothing is thrown and ret stays null.
                case TokenKind.KW_VAR:
                    {
                        index++;
                        var Idents = new List<string>(); //переменные
                        while (true)
                        {
                            if (!(index < tokens.Count)) break;
                            ExpectKW(TokenKind.STRING_IDENT);
                            index--;
                            Idents.Add((string)tokens[index].Data);
                            index++;
                            if (tokens[index].Kind == TokenKind.COMMA) index++; else break;
                        }
                        if (index < tokens.Count)
                            if (tokens[index].Kind == TokenKind.ASSIGN)
                            {
                                index++;
                                var VarDeclare = new ASyntaxTree.ExprDeclareNode();
                                VarDeclare.VarList = Idents;
                                VarDeclare.Expr = ParseExpression();
                                ret = VarDeclare;
                            }
                            else if (tokens[index].Kind == TokenKind.COLON)
                            { //тип
                                index++;
                                var VarTypeDeclare = new ASyntaxTree.TypeDeclareNode();
                                VarTypeDeclare.VarList = Idents;
                                VarTypeDeclare.Expr = ParseTypeExpression();
                                ret = VarTypeDeclare;
                            }
                            else
                                throw new ParserException("ожидалось \":\" или \":=\"", tokens[index]);
                        break;
                    }
                // if: condition up to 'then', then-body, optional 'else' body. The then-body does
                // not consume a ';', so 'else' must follow it directly.
                case TokenKind.KW_IF:
                    { //===============================IF==================
                        index++;
                        var If = new ASyntaxTree.IfNode();
                        If.Condition = ParseExpression();//условие
                        this.ExpectKW(TokenKind.KW_THEN);
                        If.ThenBody = ParseStatement(false);
                        if ((index < tokens.Count) && (tokens[index].Kind == TokenKind.KW_ELSE))
                        {
                            index++;
                            If.ElseBody = ParseStatement(false);
                        }
                        ret = If;
                        break;
                    }
                // goto takes a single identifier as the label name; labels themselves are parsed
                // in the STRING_IDENT case below.
                case TokenKind.KW_GOTO:
                    {
                        index++;
                        var goto_ = new ASyntaxTree.GotoNode();
                        ExpectKW(TokenKind.STRING_IDENT);
                        index--;
                        goto_.Name = (string)tokens[index].Data;
                        index++;
                        ret = goto_;
                        break;
                    }
                // for [var] i := a to|downto b do body. A leading 'var' only sets DeclareCounter;
                // the counter is always one plain identifier, never a dotted name.
                case TokenKind.KW_FOR:
                    { //========================FOR=============================
                        index++;
                        var For = new ASyntaxTree.ForNode();
                        if ((index < tokens.Count) && (tokens[index].Kind == TokenKind.KW_VAR))
                        {
                            index++;
                            For.DeclareCounter = true;
                        }
                        else For.DeclareCounter = false;
                        ExpectKW(TokenKind.STRING_IDENT);
                        index--;
                        For.CounterName = (string)tokens[index].Data;
                        index++;
                        this.ExpectKW(TokenKind.ASSIGN);
                        For.FromExpression = ParseExpression();
                        // The from-expression stops at 'to' or 'downto' because neither is an
                        // expression token; any other stopping token throws here.
                        if ((index >= tokens.Count) || ((tokens[index].Kind != TokenKind.KW_TO) && (tokens[index].Kind != TokenKind.KW_DOWNTO)))
                            throw new ParserException("ожидалось \"to\" или \"downto\" ",  tokens[index]);
                        For.DownTo = tokens[index].Kind == TokenKind.KW_DOWNTO;
                        index++;
                        For.ToExpression = ParseExpression();
                        ExpectKW(TokenKind.KW_DO);
                        For.Body = ParseStatement(false);
                        ret = For;
                        break;
                    }
                // repeat ... until cond: the body is a statement list in which each statement
                // needs ';' as in begin blocks, so the last statement before 'until' needs one
                // too.
                case TokenKind.KW_REPEAT:
                    {
                        index++;
                        var While = new ASyntaxTree.RepeatNode();
                        var Statements = new ASyntaxTree.StatementsNode();
                        Statements.Statements = new List<ASyntaxTree.StatementNode>();
                        while (true)
                        {
                            if (!((index < tokens.Count) && (tokens[index].Kind != TokenKind.KW_UNTIL))) break;
                            Statements.Statements.Add(ParseStatement(true));
                            ExpectKW(TokenKind.SEMI);
                        }
                        While.Body = Statements;
                        ExpectKW(TokenKind.KW_UNTIL);
                        While.Condition = ParseExpression();
                        ret = While;
                        break;
                    }
                // while cond do body; the body may be empty because MustFound is false.
                case TokenKind.KW_WHILE:
                    { //=========================WHILE==============
                        index++;
                        var While = new ASyntaxTree.WhileNode();
                        While.Condition = ParseExpression();
                        ExpectKW(TokenKind.KW_DO);
                        While.Body = ParseStatement(false);
                        ret = While;
                        break;
                    }
                // try: statements until except, finally or end, then an optional except section of
                // 'on name: Type do statements' filters, then an optional finally section, then a
                // required end. ExceptionFilters and FinallyStatements stay null when their
                // section is absent, while 'try ... except end' gives an empty filter list.
                case TokenKind.KW_TRY:
                    {
                        index++;
                        var try_ = new ASyntaxTree.TryNode();
                        var stats = new ASyntaxTree.StatementsNode();
                        stats.Statements = new List<ASyntaxTree.StatementNode>();
                        while (true)
                        {
                            if (!((index < tokens.Count) && (tokens[index].Kind != TokenKind.KW_EXCEPT && tokens[index].Kind != TokenKind.KW_FINALLY ) && (tokens[index].Kind != TokenKind.KW_END) )) break;
                            stats.Statements.Add(ParseStatement(true));
                            ExpectKW(TokenKind.SEMI);
                        }
                        try_.TryStatements = stats;
                        if ((index < tokens.Count) && (tokens[index].Kind == TokenKind.KW_EXCEPT))
                        {
                            index++;
                            try_.ExceptionFilters = new List<ASyntaxTree.ExceptionFilterNode>();
                            
                            while (true)
                            {
                                // 'on' is an identifier compared case-insensitively, not a
                                // keyword; filters continue while one follows.
                                if (!((index < tokens.Count) && (tokens[index].Kind == TokenKind.STRING_IDENT) && (((string)tokens[index].Data).ToLower() == "on")))break;
                                index++;
                                var ef = new ASyntaxTree.ExceptionFilterNode();
                                // Only the 'on name: Type' form is accepted; 'on Type do' without
                                // a variable throws a ParserException with an empty message.
                                if ((index+1 < tokens.Count) && (tokens[index + 1].Kind == TokenKind.COLON))//пара переменная:тип
                                {
                                    ExpectKW(TokenKind.STRING_IDENT);
                                    index--;
                                    ef.ExceptionVarName = (string)tokens[index].Data;
                                    // Skips the variable name and the ':' to reach the type.
                                    index+=2;
                                    ef.ExceptionType = ParseTypeExpression();
                                    ExpectKW(TokenKind.KW_DO);
                                    var efs = new ASyntaxTree.StatementsNode();
                                    efs.Statements = new List<ASyntaxTree.StatementNode>();
                                    while (true)
                                    {
                                        if (!((index < tokens.Count) && (tokens[index].Kind != TokenKind.KW_EXCEPT && tokens[index].Kind != TokenKind.KW_FINALLY) && (tokens[index].Kind != TokenKind.KW_END))) break;
                                        // A filter body ends at except, finally, end or the start
                                        // of the next filter, recognised as 'on' two tokens before
                                        // a ':'. For 'x := 1; on E: Exception do' the loop stops
                                        // at 'on' because index + 2 holds the colon.
                                        if ((tokens[index].Kind == TokenKind.STRING_IDENT) && (((string)tokens[index].Data).ToLower() == "on") && (index + 2 < tokens.Count) && (tokens[index + 2].Kind == TokenKind.COLON)) break; //следующий фильтр: on <имя>:
                                        efs.Statements.Add(ParseStatement(true));
                                        ExpectKW(TokenKind.SEMI);
                                    }
                                    ef.Body = efs;
                                    
                                }
                                else throw new ParserException("",  tokens[index]);
                                try_.ExceptionFilters.Add(ef);
                            }
                        }
                        // finally statements run until end, each followed by ';'.
                        if ((index < tokens.Count) && (tokens[index].Kind == TokenKind.KW_FINALLY))
                        {
                            index++;
                            var fs = new ASyntaxTree.StatementsNode();
                            fs.Statements = new List<ASyntaxTree.StatementNode>();
                            while (true)
                            {
                                if (!((index < tokens.Count) && (tokens[index].Kind != TokenKind.KW_END))) break;
                                fs.Statements.Add(ParseStatement(true));
                                ExpectKW(TokenKind.SEMI);
                            }
                            try_.FinallyStatements = fs;
                        }
                        ExpectKW(TokenKind.KW_END);
                        ret = try_;
                        break;
                    }
                // print, raise and return each take one expression, parsed up to the first token
                // that cannot continue it.
                case TokenKind.KW_PRINT:
                    {
                        index++;
                        var print = new ASyntaxTree.PrintNode();
                        print.Expr = ParseExpression();
                        ret = print;
                        break;
                    }
                case TokenKind.KW_RAISE:
                    {
                        index++;
                        var raise = new ASyntaxTree.RaiseNode();
                        raise.Expr = ParseExpression();
                        ret = raise;
                        break;
                    }
                case TokenKind.KW_RETURN:
                    {
                        index++;
                        var return_ = new ASyntaxTree.ReturnNode();
                        return_.Expr = ParseExpression();
                        ret = return_;
                        break;
                    }
                // exit, break and continue are single keywords with no operand.
                case TokenKind.KW_EXIT:
                    {
                        index++;
                        ret = new ASyntaxTree.ExitNode();
                        break;
                    }
                case TokenKind.KW_BREAK:
                    {
                        index++;
                        ret = new ASyntaxTree.BreakNode();
                        break;
                    }
                case TokenKind.KW_CONTINUE:
                    {
                        index++;
                        ret = new ASyntaxTree.ContinueNode();
                        break;
                    }
                // A statement starting with a name is a label, an assignment, a compound
                // assignment or a bare name such as a procedure call. A name that is the last
                // token in the list throws.
                case TokenKind.STRING_IDENT:
                    {
                        if (index + 1 < tokens.Count)
                        {
                            // 'name :' with the colon right after the name makes a label; its body
                            // may be empty because MustFound is false.
                            if (tokens[index + 1].Kind == TokenKind.COLON)//e.g. label1: do();
                            {
                                var lbl = new ASyntaxTree.LabelNode();
                                lbl.Name = (string)tokens[index].Data;
                                index += 2;
                                lbl.Body = ParseStatement(false);
                                ret = lbl;
                            }
                            else
                            {
                                // indbeg remembers where the target started so the
                                // compound-assignment rewrite can copy its tokens.
                                int indbeg = index;
                                ASyntaxTree.IdentNode ident = ParseIdent();
                                // ':=' makes a plain assignment; the target can be any IdentNode,
                                // whether dotted, indexed or called.
                                if (tokens[index].Kind == TokenKind.ASSIGN)
                                {
                                    var Assign = new ASyntaxTree.AssignNode();
                                    Assign.Ident = ident;
                                    index++;
                                    Assign.Expr = ParseExpression();
                                    ret = Assign;
                                }
                                else if ((tokens[index].Kind == TokenKind.ADD_ASSIGN_OP) || (tokens[index].Kind == TokenKind.SUB_ASSIGN_OP) || (tokens[index].Kind == TokenKind.MUL_ASSIGN_OP) || (tokens[index].Kind == TokenKind.DIV_ASSIGN_OP))
                                {
                                    // Compound assignment is handled by rewriting the token list
                                    // into a plain assignment and parsing again. For x += a + b ;
                                    // at positions 0 to 5: '+=' becomes ':=' in place, the right
                                    // side is parsed only to find its end at 5, ')' is inserted
                                    // there, then '+' and '(' go after ':=', then the target
                                    // tokens. The list becomes x := x + ( a + b ) ; and the
                                    // recursive call yields an AssignNode for x := x + (a + b).
                                    TokenKind nt;

                                    switch (tokens[index].Kind)
                                    {
                                        case TokenKind.ADD_ASSIGN_OP: nt = TokenKind.ADD_OP; break;
                                        case TokenKind.SUB_ASSIGN_OP: nt = TokenKind.SUB_OP; break;
                                        case TokenKind.MUL_ASSIGN_OP: nt = TokenKind.MUL_OP; break;
                                        case TokenKind.DIV_ASSIGN_OP: nt = TokenKind.DIV_OP; break;
                                        default: nt = default(TokenKind); break;
                                    }
                                    // The original token object is changed, not a copy, so the
                                    // rewrite is seen by anything else holding the list.
                                    tokens[index].Kind = TokenKind.ASSIGN;
                                    // Object.MemberwiseClone is protected, so it is reached
                                    // through reflection to make shallow copies of existing
                                    // tokens; the new '+', '(' and ')' tokens thereby carry real
                                    // line and column data for errors and node positions.
                                    var clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
                                    var t = (Token)clone.Invoke(tokens[index], null);
                                    t.Kind = nt;
                                    // правая часть - в скобках: x *= a + b  ->  x := x * (a + b)
                                    int assign = index;
                                    index++;
                                    // The result is discarded: this call only moves index to the
                                    // first token after the right-hand side.
                                    ParseExpression();
                                    var close = (Token)clone.Invoke(tokens[index - 1], null);
                                    close.Kind = TokenKind.PAREN_CLOSE;
                                    // ')' goes in at that position, copying the position of the
                                    // right side's last token.
                                    tokens.Insert(index, close);
                                    index = assign;
                                    var open = (Token)clone.Invoke(t, null);
                                    open.Kind = TokenKind.PAREN_OPEN;
                                    // Both tokens go in at index + 1 and the later insert lands in
                                    // front, so after ':=' the order is the operator, then '('.
                                    tokens.Insert(index + 1, open);
                                    tokens.Insert(index + 1, t);
                                    // Target tokens are inserted after ':=' in their original
                                    // order; their source positions lie before the insertion point
                                    // and do not shift. The same Token objects are inserted, so
                                    // each target token is referenced twice in the list.
                                    for (int i = indbeg; i <= index - 1; i++)
                                    {
                                        tokens.Insert(index + 1 + (i - indbeg), tokens[i]);
                                    }
                                    // Parsing restarts at the target and now takes the ':='
                                    // branch.
                                    index = indbeg;
                                    ret = ParseStatement(true);
                                }
                                else
                                {
                                    // Any other follower leaves a bare name statement, such as a
                                    // call 'p(x)' or just 'p'.
                                    var Ident = new ASyntaxTree.IdentNodeStmt();
                                    Ident.Ident = ident;
                                    ret = Ident;
                                }
                            }
                        }
                        else
                            throw new ParserException("Неизвестное имя \"" + tokens[index].Kind.ToString() + "\"", tokens[index]);
                        break;
                    }
                default:
                    {//error ? or exit
                        if (MustFound) throw new ParserException("Неизвестный элемент в разборе [" + index.ToString() + "] \"" + tokens[index].Kind.ToString() + "\"", tokens[index]);
                        break;
                    }
            }
            // Only a real statement gets a file name and a span from its first token to the last
            // one consumed.
            if (ret != null)
            {
                ret.FileName = fname;
                ret.DefineBeginPos(tstart);
                ret.DefineEndPos(tokens[index - 1].EndLine,tokens[index-1].EndColumn);
            }
            return ret;
        }

        /// <summary>
        /// Reads the optional header, prepares empty collections on the tree, then loops over
        /// top-level sections in any order and any number of times: uses, var, type, const, and
        /// procedure or function declarations. A 'begin' starts the main block, which must end with
        /// 'end.' and finishes parsing, so tokens after that dot are not read. Without 'begin', a
        /// non-unit file takes every remaining token as main statements, each ended by ';'.
        /// </summary>
        internal void ParseProgram()
        {
            // 'program' may omit its name, as in 'program;'; unit and library names are required.
            // With no header at all a nameless ProgramTree is made and parsing starts at the first
            // token.
            if (tokens[index].Kind == TokenKind.KW_PROGRAM)
            {
                index++;
                SyntaxTree = new ASyntaxTree.ProgramTree();
                if (tokens[index].Kind == TokenKind.STRING_IDENT)
                    ((ASyntaxTree.ProgramTree)SyntaxTree).ProgramName = this.ParseIdent().ToString();
                this.ExpectKW(TokenKind.SEMI);
            }
            else if (tokens[index].Kind == TokenKind.KW_UNIT) //if UNIT
            {
                index++;
                SyntaxTree = new ASyntaxTree.UnitTree();
                ((ASyntaxTree.UnitTree)SyntaxTree).UnitName = this.ParseIdent().ToString();
                this.ExpectKW(TokenKind.SEMI);
            }
            else if (tokens[index].Kind == TokenKind.KW_LIBRARY) //if LIBRARY
            {
                index++;
                SyntaxTree = new ASyntaxTree.LibraryTree();
                ((ASyntaxTree.LibraryTree)SyntaxTree).LibraryName = this.ParseIdent().ToString();
                this.ExpectKW(TokenKind.SEMI);
            }
            else
                SyntaxTree = new ASyntaxTree.ProgramTree(); ;
            // The file name goes into both FileName and SourceFilename.
            SyntaxTree.FileName = fname;
            SyntaxTree.SourceFilename = fname;
            SyntaxTree.Generic_Functions = new List<ASyntaxTree.FunctionNode>();
            SyntaxTree.Generic_UsesAliases = new Dictionary<ASyntaxTree.IdentNode, ASyntaxTree.IdentNode>();
            SyntaxTree.Generic_Uses = new List<ASyntaxTree.IdentNode>();
            // Every tree starts with SystemUnit as its first use, ahead of anything the source
            // lists; a source that names it again adds a second entry, since nothing checks for
            // duplicates.
            var systemunit = new ASyntaxTree.IdentNode();
            systemunit.IdentList = new List<string>();
            systemunit.IdentList.Add("SystemUnit");
            SyntaxTree.Generic_Uses.Add(systemunit);
            SyntaxTree.Generic_Types = new List<ASyntaxTree.TypeNode>();
            SyntaxTree.Generic_Const = new List<ASyntaxTree.ConstNode>();
            SyntaxTree.Generic_Vars = new List<ASyntaxTree.TypeVarNode>();
            SyntaxTree.MainFunction = new ASyntaxTree.StatementsNode();
            SyntaxTree.MainFunction.Statements = new List<ASyntaxTree.StatementNode>();
            // Each pass recognises one section by its first tokens; a section's inner loop ends
            // when its pattern stops matching, and control returns here to look for the next
            // section.
            while (true)
            {
                if (!(index < tokens.Count)) break;
                // uses a, b.c, x = y.z; gives plain uses for dotted or single names, while 'alias
                // = name' with a single-segment left side goes into Generic_UsesAliases keyed by
                // the alias node. A multi-segment name followed by '=' is stored as a plain use,
                // and the '=' then fails the ';' check.
                if (tokens[index].Kind == TokenKind.KW_USES)
                { //============== USES ====================
                    index++;
                    while (true)
                    {
                        if (!(index < tokens.Count)) break;
                        var ident = ParseIdent();
                        if ((tokens[index].Kind == TokenKind.TK_EQUAL) && (ident.IdentList.Count == 1))
                        {
                            index++;
                            SyntaxTree.Generic_UsesAliases.Add(ident, ParseIdent());
                        }
                        else SyntaxTree.Generic_Uses.Add(ident);
                        if (tokens[index].Kind == TokenKind.COMMA) index++; else break;
                    }
                    this.ExpectKW(TokenKind.SEMI);
                }
                else if ((tokens[index].Kind == TokenKind.KW_VAR) && (tokens[index + 1].Kind == TokenKind.STRING_IDENT) && (tokens[index + 2].Kind == TokenKind.COLON))
                {// VAR main_var1,main_var2,... : int;
                    // Global variables are recognised only by the pattern 'var name :', each
                    // declaration holding one name: 'var a: integer; b: real;' adds two entries to
                    // Generic_Vars. 'var a, b: integer' does not match and falls through to the
                    // branch that reads the rest of the file as main statements.
                    index++;
                    while (true)
                    {
                        if (!((index < tokens.Count) && (tokens[index].Kind == TokenKind.STRING_IDENT) && (tokens[index + 1].Kind == TokenKind.COLON))) break;
                        var GlobVar = new ASyntaxTree.TypeVarNode();
                        GlobVar.Name = (string)tokens[index].Data;
                        index += 2;
                        GlobVar.Expr = ParseTypeExpression();
                        SyntaxTree.Generic_Vars.Add(GlobVar);
                        this.ExpectKW(TokenKind.SEMI);
                    }
                }
                else if (tokens[index].Kind == TokenKind.KW_TYPE)
                {
                    // type Name = typeexpr; repeated while 'name =' follows, each becoming a
                    // TypeNode.
                    index++;
                    while (true)
                    {
                        if (!((index < tokens.Count) && (tokens[index].Kind == TokenKind.STRING_IDENT) && (tokens[index + 1].Kind == TokenKind.TK_EQUAL))) break;
                        var Types = new ASyntaxTree.TypeNode();
                        Types.Name = (string)tokens[index].Data;
                        index += 2;
                        Types.Expr = ParseTypeExpression();
                        SyntaxTree.Generic_Types.Add(Types);
                        this.ExpectKW(TokenKind.SEMI);
                    }
                }
                else if (tokens[index].Kind == TokenKind.KW_CONST)
                { //=============== Const ===========
                    // const Name = expr; the value is a full expression, unlike the type and var
                    // entries.
                    index++;
                    while (true)
                    {
                        if (!((index < tokens.Count) && (tokens[index].Kind == TokenKind.STRING_IDENT) && (tokens[index + 1].Kind == TokenKind.TK_EQUAL))) break;
                        var Consts = new ASyntaxTree.ConstNode();
                        Consts.Name = (string)tokens[index].Data;
                        index += 2;
                        Consts.Expr = ParseExpression();
                        SyntaxTree.Generic_Const.Add(Consts);
                        this.ExpectKW(TokenKind.SEMI);
                    }
                }
                else if ((tokens[index].Kind == TokenKind.KW_PROCEDURE) || (tokens[index].Kind == TokenKind.KW_FUNCTION))
                {
                    // Procedures and functions share this path; only functions require ':
                    // returntype' after the parameters, and ReturnType stays null for procedures.
                    string name = "";
                    bool isFunction = tokens[index].Kind == TokenKind.KW_FUNCTION;
                    index++;
                    var pars = new List<ASyntaxTree.FunctionParameter>();
                    if ((index < tokens.Count) && (tokens[index].Kind == TokenKind.STRING_IDENT))
                    {
                        name = (string)tokens[index].Data;
                    }
                    else throw new ParserException("ожидалось название процедуры", tokens[index]);
                    index++;
                    // Parameter groups are separated by ';' as in 'f(a, b: integer; s: string)';
                    // '()' and no parentheses both give an empty list.
                    if (tokens[index].Kind == TokenKind.PAREN_OPEN)
                    {
                        index++;
                        if (tokens[index].Kind != TokenKind.PAREN_CLOSE)
                            while (true)
                            {
                                if (!(index < tokens.Count)) break;
                                pars.Add(ParseParameterType());
                                if ((index < tokens.Count) && (tokens[index].Kind == TokenKind.SEMI)) index++;
                                else { if ((index < tokens.Count) && (tokens[index].Kind == TokenKind.PAREN_CLOSE)) { index++; break; } else throw new ParserException("Ожидалось \";\" или \")\"",  tokens[index]); }
                            }
                        else index++;
                    }
                    ASyntaxTree.TypeExpression funcret = null;
                    if (isFunction)
                    {
                        this.ExpectKW(TokenKind.COLON);
                        funcret = ParseTypeExpression();
                    }
                    this.ExpectKW(TokenKind.SEMI);
                    ASyntaxTree.FunctionNode fn;
                    // 'external' in any case after the header's ';' makes a NativeFunctionNode:
                    // external 'lib' name 'entry' [charset ident]. The library and entry names
                    // must be string literals and the charset an identifier; without charset
                    // CharSet is null. Any other token starts the body, parsed as one statement
                    // into a NetFunctionNode.
                    if ((tokens[index].Kind == TokenKind.STRING_IDENT) && (((string)tokens[index].Data).ToLower() == "external"))
                    {
                        index++;
                        fn = new ASyntaxTree.NativeFunctionNode();
                        fn.Name = name;
                        fn.ParametersType = pars;
                        fn.ReturnType = funcret;
                        fn.IsFunction = isFunction;
                        if (tokens[index].Kind != TokenKind.STRING_KIND) throw new ParserException("ожидалось имя dll",  tokens[index]);
                        ((ASyntaxTree.NativeFunctionNode)fn).DllName = (string)tokens[index].Data;
                        index++;
                        if ((tokens[index].Kind != TokenKind.STRING_IDENT) || ((string)tokens[index].Data).ToLower() != "name")
                            throw new ParserException("ожидалось \"name\"",  tokens[index]);
                        index++;
                        if (tokens[index].Kind != TokenKind.STRING_KIND) throw new ParserException("ожидалось имя функции из native dll", tokens[index]);
                        ((ASyntaxTree.NativeFunctionNode)fn).DllNameMethod = (string)tokens[index].Data;
                        index++;
                        if ((tokens[index].Kind == TokenKind.STRING_IDENT) && (((string)tokens[index].Data).ToLower() == "charset"))
                        {
                            index++;
                            if (tokens[index].Kind != TokenKind.STRING_IDENT) throw new ParserException("ожидалось имя charset", tokens[index]);
                            ((ASyntaxTree.NativeFunctionNode)fn).CharSet = (string)tokens[index].Data;
                            index++;
                        }
                        else ((ASyntaxTree.NativeFunctionNode)fn).CharSet = null;
                    }
                    else
                    {
                        fn = new ASyntaxTree.NetFunctionNode();
                        fn.Name = name;
                        fn.ParametersType = pars;
                        fn.ReturnType = funcret;
                        fn.IsFunction = isFunction;
                        ((ASyntaxTree.NetFunctionNode)fn).Body = ParseStatement(true);
                    }
                    // Both forms end with ';', as in 'procedure p; begin end;'.
                    this.ExpectKW(TokenKind.SEMI);
                    SyntaxTree.Generic_Functions.Add(fn);
                }
                else
                {
                    // Main block: statements, each ended by ';', until 'end', then the closing
                    // '.'.
                    if (tokens[index].Kind == TokenKind.KW_BEGIN) //BEGIN MAIN PROGRAM
                    {
                        index++;
                        while (true)
                        {
                            if (!((index < tokens.Count) && (tokens[index].Kind != TokenKind.KW_END))) break;
                            SyntaxTree.MainFunction.Statements.Add(ParseStatement(true));
                            ExpectKW(TokenKind.SEMI);
                        }
                        // Steps over 'end' without checking it, since the loop above only exits on
                        // 'end' or at the end of the list.
                        index++;
                        ExpectKW(TokenKind.DOT);
                        // Leaving the section loop ends parsing, and no further tokens are read.
                        break;
                    }
                    else
                    {
                        // Headerless script mode: everything left is a sequence of ';'-terminated
                        // statements, so declarations after the first statement are not recognised
                        // as sections.
                        if (isUnit == false)
                        {
                            while (true)
                            {
                                if (!(index < tokens.Count)) break;
                                SyntaxTree.MainFunction.Statements.Add(ParseStatement(true));
                                ExpectKW(TokenKind.SEMI);
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Parses immediately, so the tree is ready in SyntaxTree when the constructor returns. An
        /// empty token list returns before the name or tokens are stored, leaving SyntaxTree null
        /// and fname empty.
        /// </summary>
        public GParser(List<Token> tokens, string filename)
        {
            ResetState();
            if (tokens.Count==0) return;
            this.fname = filename; 
            this.tokens = tokens;
            ParseProgram();
        }

        /// <summary>
        /// Only resets state, so tokens must be assigned before any parse method runs.
        /// </summary>
        protected internal GParser()
        {
            ResetState();
        }

        /// <summary>
        /// Read-only view of fname, which is empty when the constructor got no tokens.
        /// </summary>
        public string filename { get { return fname; } }
    }
}
