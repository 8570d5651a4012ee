/*
 * Turns a flat list of operands and ungrouped operators into nested nodes by precedence.
 * OperatorLevel ranks each position, and StructureExpressionNode sweeps the list once per level
 * from 1 to 4, left to right. Each match goes to OperatorGrouper, with the unary flag set only at
 * level 1, and the element left at the operator's place is then wrapped in a BracketNode.
 */
using System;
using System.Collections.Generic;
using ASyntaxTree;

namespace SyntaxAnalyze
{
    public partial class GParser
    {
        public partial class ExpressionStructurer
        {
            // уровень приоритета ещё не сгруппированной операции: 1 - not и унарный минус, 2 - * / div mod and,
            // 3 - + - or xor, 4 - сравнения; 0 - операнд
            internal static int OperatorLevel(List<ExpressionNode> Nodes, int i)
            {
                ExpressionNode n = Nodes[i];
                // A node that already has child Nodes counts as grouped and ranks 0, like any
                // operand.
                if (!(n is BinaryOperation || n is IntegerOperation || n is CompareOperation || n is LogicalOperation) || (n as ExpressionsNode).Nodes != null)
                    return 0;
                if (n is LogicalOperation && (n as LogicalOperation).Action == LogicalOperations.logic_not)
                    return 1;
                // A minus is unary when it starts the list or follows an ungrouped operator. In a
                // * - b the node before the minus ranks 2, not 0, so the minus ranks 1.
                if (n is AddBinaryOperation && (n as AddBinaryOperation).Action == AddBinaryOperations.Subtraction && (i == 0 || OperatorLevel(Nodes, i - 1) != 0))
                    return 1;
                if (n is MulBinaryOperation || n is IntegerOperation || n is LogicalOperation && (n as LogicalOperation).Action == LogicalOperations.logic_and)
                    return 2;
                if (n is CompareOperation)
                    return 4;
                return 3;
            }

            public static void StructureExpressionNode(GParser Parser, ref ExpressionsNode ExprNode)
            {
                var owner = new ExpressionStructurer();
                owner.Parser = Parser;
                owner.ExprNode = ExprNode;
                // Lower levels bind tighter, so they are grouped first; Count is reread on every
                // step rather than cached.
                for (int level = 1; level <= 4; level++)
                    for (int i = 0; i < ExprNode.Nodes.Count; i++)
                        if (OperatorLevel(ExprNode.Nodes, i) == level)
                        {
                            OperatorGrouper.ProcessExpressionNode(Parser, owner, ref ExprNode, i, level == 1);
                            // For binary levels the index steps back to the element just before
                            // the operator, and that element is the one wrapped; for a unary group
                            // at level 1 the element at i itself is wrapped.
                            if (level > 1)
                                i--;
                            // сгруппированная операция становится операндом, как выражение в скобках
                            var Bracket = new BracketNode();
                            Bracket.Nodes = new List<ExpressionNode>();
                            Bracket.Nodes.Add(ExprNode.Nodes[i]);
                            ExprNode.Nodes[i] = Bracket;
                        }
            }
        }
    }
}
