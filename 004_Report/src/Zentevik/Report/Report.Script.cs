/*
 * Declares the kinds a script syntax node can take, numbered implicitly from zero in listed order.
 */
namespace Zentevik.Report
{
	/// <summary>
	/// Syntax node kind.
	/// </summary>
	public enum ScriptNodeKind
	{
		nkValue, nkName, nkMember, nkMethod, nkCall, nkUnary, nkBinary,
		nkCompare, nkAnd, nkOr, nkNot, nkChoose, nkAssign, nkIf, nkReturn,
		nkPass, nkGlobal, nkExpression, nkDef, nkFor, nkWhile, nkBreak,
		nkContinue, nkTry,
	}
}
