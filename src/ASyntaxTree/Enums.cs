/*
 * Operator kinds for the syntax tree, grouped as logical, comparison, additive, multiplicative and
 * integer division or remainder.
 */
namespace ASyntaxTree
{
	public enum LogicalOperations { logic_and, logic_or, logic_xor, logic_not };
	public enum CompareOperations {Equal, NoEqual, GreaterThan, GreaterThanOrEqual, LessThan, LessThanOrEqual};
	public enum AddBinaryOperations { Addition, Subtraction };
	public enum MulBinaryOperations { Multiplication, Division };
	public enum IntegerOperations { DivisionInteger, ModInteger };
}
