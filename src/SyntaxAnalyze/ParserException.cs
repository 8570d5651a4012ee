/*
 * Parser error exception carrying a source location, either copied from the offending token or
 * supplied directly, with token details appended to the message.
 */
using System;
using ScannerUnit;
using CommonUnit;

namespace SyntaxAnalyze
{
	public class ParserException : Exception
	{
		internal Location Loc;
		/// <summary>
		/// Formats as kind, quoted kind text, then quoted data only when Data is non-null.
		/// </summary>
		internal static string GetTKInfo(Token tk)
		{
			string str = "";
			str = tk.Kind.ToString();
			str += " - \"" + CommonUnit.CommonUnit.TokenKind2Str(tk.Kind) + "\"";
			if (tk.Data != null)
				str += " - \"" + tk.Data.ToString() + "\"";
			return str;
		}
		internal ParserException(string message,Token tk)
			: base(string.Format("{0} [элемент разбора: \"{1}\"]",message,GetTKInfo(tk)))
		{
			Loc = new Location();
			Loc.LocCopyFrom(tk);
		}

		/// <summary>
		/// Keeps the given Location reference rather than copying it.
		/// </summary>
		internal ParserException(string message, Location Loc)
			: base(message)
		{
			this.Loc = Loc;
		}
	}
}
