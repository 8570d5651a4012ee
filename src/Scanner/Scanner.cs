using System;
using System.Text;
using System.IO;
using PABCSystem;
using System.Collections.Generic;
using CommonUnit;

namespace ScannerUnit
{
	/// <summary>
	/// Line and Column are 1-based. Column points at the next character to be read.
	/// </summary>
	public class ScanReader
	{
		public string FileName;
		public Encoding codepage;
		public TextReader Reader;
		public int Line;
		public int Column;
		public ScanReader(string fname, Encoding codepage)
		{
			// FileName is overwritten on the next line whatever this check finds.
			if (string.IsNullOrEmpty(FileName))
				FileName = "";
			FileName = Path.GetFullPath(fname);
			this.codepage = codepage;
			try
			{
				// A null codepage falls back to UTF-8. Only a missing file is rewrapped; other I/O
				// errors propagate unchanged.
				Reader = new StringReader(File.ReadAllText(fname, codepage ?? Encoding.UTF8)); // файл читается целиком и сразу закрывается
			}
			catch (FileNotFoundException)
			{
				throw new Exception("Не найден файл " + fname);
			}
			Line = 1;
			Column = 1;
		}

		public int Peek()
		{
			return Reader.Peek();
		}

		public int Read()
		{
			int ret = Reader.Read();
			++Column;
			if (ret == 10)
			{
				++Line;
				Column = 1;
			}

			return ret;
		}
	}

	public class Token : Location
	{
		public TokenKind Kind;
		public object Data;

		/// <summary>
		/// The start position is taken from the reader's current place, so the token must be built
		/// before its first character is consumed.
		/// </summary>
		public Token(ScanReader sr)
		{
			FileName = sr.FileName;
			DefineBeginPos(sr.Line, sr.Column);
		}

		public void EndCreate(ScanReader sr)
		{
			DefineEndPos(sr.Line, sr.Column);
		}
	}

	public class GScanner
	{
		internal List<string> DefineList;
		internal List<Token> _tokens;
		internal Stack<bool> IfStack;
		internal TextPos SaveToPos = null;
		internal bool AllowAddToken = true;

		/// <summary>
		/// Returns false for unknown names, and the caller then hands those directives to the
		/// compiler. Names compare case-insensitively. Define names are lowercased, so "Debug" and
		/// "DEBUG" are the same symbol.
		/// </summary>
		internal bool TryExecScanDirective(string Name, string Value, TextPos Pos, string fname)
		{
			bool res = false;
			if (Name.ToLower() == "include")
			{
				// While SaveToPos is set, every token emitted from the included file is stamped
				// with the position of this directive.
				SaveToPos = Pos;
				// The include path is resolved against the directory of the current file. It is
				// scanned even in an inactive block, but its tokens and defines are dropped there.
				Scan(Path.Combine(Path.GetDirectoryName(fname), Value));
				SaveToPos = null;
				res = true;
			}
			else if (Name.ToLower() == "define")
			{
				Value = Value.ToLower();
				if (AllowAddToken)
				{
					if (!DefineList.Contains(Value))
						DefineList.Add(Value);
					else
						throw new ScannerException(("имя " + Value) + " уже было определено", Pos);
				}
				res = true;
			}
			else if (Name.ToLower() == "undef")
			{
				Value = Value.ToLower();
				if (AllowAddToken)
				{
					if (DefineList.Contains(Value))
						DefineList.Remove(Value);
					else
						throw new ScannerException("стирание не существоющего имени " + Value, Pos);
				}
				res = true;
			}
			else if (Name.ToLower() == "ifdef")
			{
				Value = Value.ToLower();
				// Inside an inactive block, a nested ifdef stays inactive whatever the symbol.
				IfStack.Push(AllowAddToken); // состояние объемлющего блока
				if (AllowAddToken)
				{
					if (DefineList.Contains(Value))
						AllowAddToken = true;
					else
						AllowAddToken = false;
				}
				res = true;
			}
			else if (Name.ToLower() == "ifndef")
			{
				Value = Value.ToLower();
				IfStack.Push(AllowAddToken); // состояние объемлющего блока
				if (AllowAddToken)
				{
					if (!DefineList.Contains(Value))
						AllowAddToken = true;
					else
						AllowAddToken = false;
				}
				res = true;
			}
			else if (Name.ToLower() == "else")
			{
				// The else branch is active only when the enclosing block is active and the if
				// branch was not. Example: enclosing true and ifdef false gives else true.
				AllowAddToken = IfStack.Peek() && !AllowAddToken;
				res = true;
			}
			else if (Name.ToLower() == "endif")
			{
				// The bottom of IfStack is the true pushed by the constructor. A count of 1 means
				// no ifdef is open.
				if (IfStack.Count == 1)
					throw new ScannerException("endif без ifdef", Pos);
				AllowAddToken = IfStack.Pop();
				res = true;
			}
			else if (Name.ToLower() == "warning")
			{
				// Warnings and errors fire only in active blocks.
				if (AllowAddToken)
					CommonUnit.CommonUnit.OutputProc(new MessageInfo(string.Format("{2}<{0},{1}> warning: {3}", Pos.Line, Pos.Column, fname, Value), MessageType.Warning, Pos));
				res = true;
			}
			else if (Name.ToLower() == "error")
			{
				if (AllowAddToken)
					throw new ScannerException(string.Format("{2}<{0},{1}> error: {3}", Pos.Line, Pos.Column, fname, Value), Pos);
				res = true;
			}


			return res;
		}
		internal void Scan(string fname)
		{
			ScanReader sr = new ScanReader(fname, CommonUnit.CommonUnit.Options.Codepage);

			while (sr.Peek() != -1)
			{
				Token tk = new Token(sr);
				// NO_TOKEN marks whitespace, comments and directives. These are never added to the
				// token list.
				tk.Kind = TokenKind.NO_TOKEN;
				char curr = (char)sr.Peek();
				if (Char.IsWhiteSpace(curr))
				{
					sr.Read();
					continue;
				}
				else if (Char.IsLetter(curr) || curr == '_')
				{
					StringBuilder sb = new StringBuilder();
					// Digits are accepted only after the first character. The identifier keeps its
					// original case in Data, while keyword lookup ignores case.
					while ((Char.IsLetter(curr) || curr == '_' || (sb.Length > 0 && Char.IsDigit(curr))))
					{
						sb.Append(curr);
						sr.Read();
						curr = (char)sr.Peek();
					}

					if (CommonUnit.CommonUnit.keyword_dict.ContainsKey(sb.ToString().ToLower()))
					{
						tk.Kind = (TokenKind)CommonUnit.CommonUnit.keyword_dict[sb.ToString().ToLower()];
					}
					else
					{
						tk.Kind = TokenKind.STRING_IDENT;
						tk.Data = sb.ToString();
					}
				}
				else if (Char.IsDigit(curr))
				{
					StringBuilder sb = new StringBuilder();
					bool dot_read = false;
					// && binds tighter than ||, so at most one dot is taken, and never as the
					// first character. "1.2.3" yields the float 1.2, then DOT, then 3.
					while ((Char.IsDigit(curr) || ((sb.Length > 0) && curr == '.') && !dot_read))
					{
						if (curr == '.') dot_read = true;
						sb.Append(curr);
						sr.Read();
						curr = (char)sr.Peek();
					}
					if (dot_read)
					{
						tk.Kind = TokenKind.FLOAT_KIND;
						tk.Data = PABCSystem.PABCSystem.StrToFloat(sb.ToString());
					}
					else
					{
						tk.Kind = TokenKind.INTEGER_KIND;
						// Values outside the int range make Convert throw OverflowException, not
						// ScannerException.
						tk.Data = Convert.ToInt32(sb.ToString());
					}
				}
				else if (curr == '\'')
				{
					sr.Read();
					StringBuilder sb = new StringBuilder();
					curr = (char)sr.Peek();
					// The literal ends at the first closing quote. Reaching end of input before it
					// throws.
					while (curr != '\'')
					{
						if (sr.Peek() == -1)
							throw new ScannerException("Обнаружена незаканчивающаяся строка!", new TextPos(sr.Line, sr.Column));
						sb.Append(curr);
						sr.Read();
						curr = (char)sr.Peek();
					}
					sr.Read();
					tk.Kind = TokenKind.STRING_KIND;
					tk.Data = sb.ToString();
				}
				else if (curr == '{')
				{
					sr.Read();
					if (sr.Peek() == '$')
					{
						sr.Read();
						// директива сканирования
						StringBuilder sb = new StringBuilder();
						curr = (char)sr.Peek();
						// Directive names may contain '.'. The form is {$name}, or {$name value}
						// with exactly one space before the value.
						while ((Char.IsLetter(curr) || curr == '_' || curr == '.' || (sb.Length > 0 && Char.IsDigit(curr))))
						{
							sb.Append(curr);
							sr.Read();
							curr = (char)sr.Peek();
						}
						string DirectiveName = sb.ToString();
						string Value = "";
						if (sr.Peek() != '}')
						{
							if (sr.Read() != ' ')
								throw new ScannerException("Ожидался пробел", new TextPos(sr.Line, sr.Column));
							sb = new StringBuilder();
							curr = (char)sr.Peek();
							if (curr == '\'')
							{
								sr.Read();
								curr = (char)sr.Peek();
								do
								{
									if (sr.Peek() == -1)
										throw new ScannerException("Обнаружена незаканчивающаяся строка!", new TextPos(sr.Line, sr.Column));
									sb.Append(curr);
									sr.Read();
									curr = (char)sr.Peek();
								}
								while (curr != '\'');
								sr.Read();
							}
							else
								while ((Char.IsLetter(curr) || curr == '_' || (sb.Length > 0 && Char.IsDigit(curr))))
								{
									sb.Append(curr);
									sr.Read();
									curr = (char)sr.Peek();
								}

							if (sr.Read() != '}')
								throw new ScannerException("Ожидалось \"}\"", new TextPos(sr.Line, sr.Column));
							Value = sb.ToString();
						}
						else // if reader.Peek = '}'
							sr.Read();
						// An empty name such as "{$}" leaves the token as NO_TOKEN, so it is
						// silently skipped.
						if (DirectiveName != "")
						{
							if (!TryExecScanDirective(DirectiveName, Value, new TextPos(tk.BeginLine, tk.BeginColumn), fname))
							// сканнер не смог выполнить директиву, значит она компилятору
							{
								tk.EndCreate(sr);
								CommonUnit.CommonUnit.Options.CompilerDirectives.Add(new CompilerDirective(DirectiveName, Value, tk));
							}
							continue;
						}
					}
					else // комментарий типа {}
					{
						while (sr.Peek() != '}')
						{
							if (sr.Peek() == -1)
								throw new ScannerException("Обнаружен незаканчивающийся комментарий типа фигурные скобки", new TextPos(sr.Line, sr.Column));
							// A "//" inside a brace comment skips the rest of that line, so a '}'
							// after it does not close the comment.
							if (sr.Read() == '/')
								if (sr.Peek() == '/')
								while (sr.Peek() != -1 && sr.Read() != '\n')
								{
									if (sr.Peek() == -1)
										throw new ScannerException("Обнаружен незаканчивающийся комментарий типа фигурные скобки", new TextPos(sr.Line, sr.Column));
								}
						}
						sr.Read();
						continue;
					}
				}
				else switch (curr)
					{
						case '#':// # 65 
							sr.Read();
							tk.Kind = TokenKind.CHAR_KIND;
							StringBuilder sb = new StringBuilder();
							curr = (char)sr.Peek();
							while (Char.IsDigit(curr))
							{
								sb.Append(curr);
								sr.Read();
								curr = (char)sr.Peek();
							}
							int val = 0;
							// "#" with no digits fails TryParse and throws. The valid range is
							// 0..255.
							if (!int.TryParse(sb.ToString(), out val) || val > 255)
								throw new ScannerException("Ожидался байт 0..255", new TextPos(sr.Line, sr.Column));
							tk.Data = val;
							break;
						case '+':
							sr.Read();
							if (sr.Peek() == '=')
							{
								sr.Read();
								tk.Kind = TokenKind.ADD_ASSIGN_OP;
							}
							else
								tk.Kind = TokenKind.ADD_OP;
							break;
						case '-':
							sr.Read();
							if (sr.Peek() == '=')
							{
								sr.Read();
								tk.Kind = TokenKind.SUB_ASSIGN_OP;
							}
							else
								tk.Kind = TokenKind.SUB_OP;
							break;
						case '*':
							sr.Read();
							if (sr.Peek() == '=')
							{
								sr.Read();
								tk.Kind = TokenKind.MUL_ASSIGN_OP;
							}
							else
								tk.Kind = TokenKind.MUL_OP;
							break;
						case '/':
							sr.Read();
							if (sr.Peek() == '/')
							{
								// A line comment leaves the token as NO_TOKEN, so nothing is
								// emitted.
								while (sr.Peek() != -1 && sr.Read() != '\n')
								{ }
							}
							else if (sr.Peek() == '=')
							{
								sr.Read();
								tk.Kind = TokenKind.DIV_ASSIGN_OP;
							}
							else
								tk.Kind = TokenKind.DIV_OP;
							break;
						case ':':
							sr.Read();
							if (sr.Peek() == '=')
							{
								sr.Read();
								tk.Kind = TokenKind.ASSIGN;
							}
							else
								tk.Kind = TokenKind.COLON;
							break;
						case '=':
							sr.Read();
							tk.Kind = TokenKind.TK_EQUAL;
							break;
						case '<':
							sr.Read();
							if (sr.Peek() == '=')
							{
								sr.Read();
								tk.Kind = TokenKind.TK_LESS_THAN_OR_EQUAL;
							}
							else if (sr.Peek() == '>')
							{
								sr.Read();
								tk.Kind = TokenKind.TK_NO_EQUAL;
							}
							else
								tk.Kind = TokenKind.TK_LESS_THAN;
							break;
						case '>':
							sr.Read();
							if (sr.Peek() == '=')
							{
								sr.Read();
								tk.Kind = TokenKind.TK_GREATER_THAN_OR_EQUAL;
							}
							else
								tk.Kind = TokenKind.TK_GREATER_THAN;
							break;
						case '(':
							sr.Read();
							tk.Kind = TokenKind.PAREN_OPEN;
							break;
						case ')':
							sr.Read();
							tk.Kind = TokenKind.PAREN_CLOSE;
							break;
						case '[':
							sr.Read();
							tk.Kind = TokenKind.SQUARE_BRACKET_OPEN;
							break;
						case ']':
							sr.Read();
							tk.Kind = TokenKind.SQUARE_BRACKET_CLOSE;
							break;
						case ';':
							sr.Read();
							tk.Kind = TokenKind.SEMI;
							break;
						case '.':
							sr.Read();
							tk.Kind = TokenKind.DOT;
							break;
						case ',':
							sr.Read();
							tk.Kind = TokenKind.COMMA;
							break;
						case '&':
							sr.Read();
							StringBuilder sb2 = new StringBuilder();
							curr = (char)sr.Peek();
							while ((Char.IsLetter(curr) || curr == '_' || (sb2.Length > 0 && Char.IsDigit(curr))))
							{
								sb2.Append(curr);
								sr.Read();
								curr = (char)sr.Peek();
							}
							// '&' turns a keyword into a plain identifier. It is rejected before
							// anything that is not a keyword.
							if (sb2.Length == 0)
								throw new ScannerException("ожидалось ключевое слово с которого надо снять аттрибут ключевого слова", new TextPos(tk.BeginLine, tk.BeginColumn));
							if (!CommonUnit.CommonUnit.keyword_dict.ContainsKey(sb2.ToString().ToLower()))
								throw new ScannerException("снимается атрибут ключевого слова с не ключевого слова", new TextPos(tk.BeginLine, tk.BeginColumn));
							tk.Kind = TokenKind.STRING_IDENT;
							tk.Data = sb2.ToString();
							break;
						default:
							throw new ScannerException("Сканнер обнаружил непредвиденный символ \"" + curr + "\"", new TextPos(sr.Line, sr.Column));
					}
				if (tk.Kind != TokenKind.NO_TOKEN)
				{
					tk.EndCreate(sr);
					if (AllowAddToken)
						if (SaveToPos == null)
							_tokens.Add(tk);
						else
						{
							// Inside an include, begin and end both collapse to the directive's
							// position in the including file.
							tk.DefineBeginPos(SaveToPos.Line, SaveToPos.Column);
							tk.DefineEndPos(SaveToPos.Line, SaveToPos.Column);
							_tokens.Add(tk);
						}
				}
			}
		}

		public GScanner(string fname, List<string> DefineList)
		{
			// The symbol list is copied, so define and undef never change the caller's list.
			this.DefineList = new List<string>();
			foreach (string str in DefineList)
				this.DefineList.Add(str);
			_tokens = new List<Token>();
			IfStack = new Stack<bool>();
			// Sentinel for the outermost, always active level. It must be pushed before Scan.
			IfStack.Push(true);
			Scan(fname);
		}

		public List<Token> Tokens
		{
			get { return _tokens; }
		}
	}

	public class ScannerException : Exception
	{
		internal Location Loc;
		internal ScannerException(string message, TextPos TxtPos)
			: base(message)
		{
			Loc = new Location();
			Loc.LocCopyFrom(TxtPos);
		}
	}
}
