/*
 * Fills three shared lookup tables stored in static fields of CommonUnit.CommonUnit. TypeSizes
 * maps the built-in boolean and numeric types to their sizes in bytes. token_dict maps
 * punctuation, operator text and a few category names to TokenKind values, and keyword_dict maps
 * reserved words to TokenKind values. Each field gets a new dictionary before it is filled, so
 * calling the method again replaces the old tables instead of failing on keys already present. The
 * tables hold these entries only after this method has run.
 */
using System;
using System.Collections.Generic;

namespace CommonUnit_implementation______
{
    [CommonUnitImplementationAttribute]
    public class CommonUnit_implementation______
    {
        /// <summary>
        /// Every key goes in through Dictionary.Add, which throws ArgumentException on a duplicate
        /// key, so each key must be unique within its own table. A repeated key would stop the
        /// method part-way, leaving the current table only partly filled and the tables after it
        /// not yet replaced.
        /// </summary>
        public static void InitializeLookupTables()
        {
            // TypeSizes
            CommonUnit.CommonUnit.TypeSizes = new System.Collections.Generic.Dictionary<System.Type, int>();
            // Sizes equal what C# sizeof gives for each type, e.g. 4 for int and 16 for decimal.
            // char, string and other types have no entry, so reading them with the indexer throws
            // KeyNotFoundException, while TryGetValue returns false.
            CommonUnit.CommonUnit.TypeSizes.Add(typeof(bool), 1);
            CommonUnit.CommonUnit.TypeSizes.Add(typeof(byte), 1);
            CommonUnit.CommonUnit.TypeSizes.Add(typeof(sbyte), 1);
            CommonUnit.CommonUnit.TypeSizes.Add(typeof(short), 2);
            CommonUnit.CommonUnit.TypeSizes.Add(typeof(int), 4);
            CommonUnit.CommonUnit.TypeSizes.Add(typeof(long), 8);
            CommonUnit.CommonUnit.TypeSizes.Add(typeof(ushort), 2);
            CommonUnit.CommonUnit.TypeSizes.Add(typeof(uint), 4);
            CommonUnit.CommonUnit.TypeSizes.Add(typeof(ulong), 8);
            CommonUnit.CommonUnit.TypeSizes.Add(typeof(float), 4);
            CommonUnit.CommonUnit.TypeSizes.Add(typeof(double), 8);
            CommonUnit.CommonUnit.TypeSizes.Add(typeof(decimal), 16);
            // token_dict
            CommonUnit.CommonUnit.token_dict = new System.Collections.Generic.Dictionary<string, object>();
            // The dictionary is typed to object, so each TokenKind value is boxed and must be cast
            // back by whoever reads it. The first seven keys are Russian names for token
            // categories, such as empty, end of file and identifier, not source text.
            CommonUnit.CommonUnit.token_dict.Add("пусто", CommonUnit.TokenKind.NO_TOKEN);
            CommonUnit.CommonUnit.token_dict.Add("конец файла", CommonUnit.TokenKind.EOF);
            CommonUnit.CommonUnit.token_dict.Add("идентификатор", CommonUnit.TokenKind.STRING_IDENT);
            CommonUnit.CommonUnit.token_dict.Add("число", CommonUnit.TokenKind.INTEGER_KIND);
            CommonUnit.CommonUnit.token_dict.Add("число с плавающей точкой", CommonUnit.TokenKind.FLOAT_KIND);
            CommonUnit.CommonUnit.token_dict.Add("строка", CommonUnit.TokenKind.STRING_KIND);
            CommonUnit.CommonUnit.token_dict.Add("символ", CommonUnit.TokenKind.CHAR_KIND);
            CommonUnit.CommonUnit.token_dict.Add(";", CommonUnit.TokenKind.SEMI);
            // Lookups are exact string matches, so ':' and ':=' are separate entries, as are '<'
            // and '<=', '>' and '>=', and each one-character arithmetic operator and its '=' form.
            // The table does not choose which member of a pair some input text should match.
            CommonUnit.CommonUnit.token_dict.Add(":=", CommonUnit.TokenKind.ASSIGN);
            CommonUnit.CommonUnit.token_dict.Add(":", CommonUnit.TokenKind.COLON);
            CommonUnit.CommonUnit.token_dict.Add(".", CommonUnit.TokenKind.DOT);
            CommonUnit.CommonUnit.token_dict.Add(",", CommonUnit.TokenKind.COMMA);
            CommonUnit.CommonUnit.token_dict.Add("(", CommonUnit.TokenKind.PAREN_OPEN);
            CommonUnit.CommonUnit.token_dict.Add(")", CommonUnit.TokenKind.PAREN_CLOSE);
            CommonUnit.CommonUnit.token_dict.Add("[", CommonUnit.TokenKind.SQUARE_BRACKET_OPEN);
            CommonUnit.CommonUnit.token_dict.Add("]", CommonUnit.TokenKind.SQUARE_BRACKET_CLOSE);
            CommonUnit.CommonUnit.token_dict.Add("+", CommonUnit.TokenKind.ADD_OP);
            CommonUnit.CommonUnit.token_dict.Add("-", CommonUnit.TokenKind.SUB_OP);
            CommonUnit.CommonUnit.token_dict.Add("/", CommonUnit.TokenKind.DIV_OP);
            CommonUnit.CommonUnit.token_dict.Add("*", CommonUnit.TokenKind.MUL_OP);
            CommonUnit.CommonUnit.token_dict.Add("+=", CommonUnit.TokenKind.ADD_ASSIGN_OP);
            CommonUnit.CommonUnit.token_dict.Add("-=", CommonUnit.TokenKind.SUB_ASSIGN_OP);
            CommonUnit.CommonUnit.token_dict.Add("/=", CommonUnit.TokenKind.DIV_ASSIGN_OP);
            CommonUnit.CommonUnit.token_dict.Add("*=", CommonUnit.TokenKind.MUL_ASSIGN_OP);
            CommonUnit.CommonUnit.token_dict.Add("=", CommonUnit.TokenKind.TK_EQUAL);
            // '<>' is the not-equal operator, while '=' alone is the equality comparison and ':='
            // is assignment.
            CommonUnit.CommonUnit.token_dict.Add("<>", CommonUnit.TokenKind.TK_NO_EQUAL);
            CommonUnit.CommonUnit.token_dict.Add(">", CommonUnit.TokenKind.TK_GREATER_THAN);
            CommonUnit.CommonUnit.token_dict.Add(">=", CommonUnit.TokenKind.TK_GREATER_THAN_OR_EQUAL);
            CommonUnit.CommonUnit.token_dict.Add("<", CommonUnit.TokenKind.TK_LESS_THAN);            
            CommonUnit.CommonUnit.token_dict.Add("<=", CommonUnit.TokenKind.TK_LESS_THAN_OR_EQUAL);
            // keyword_dict
            CommonUnit.CommonUnit.keyword_dict = new System.Collections.Generic.Dictionary<string, object>();
            // Keys are lower case and the dictionary uses the default case-sensitive string
            // comparison, so 'Begin' or 'BEGIN' is found only if the text is lowered before
            // lookup.
            CommonUnit.CommonUnit.keyword_dict.Add("program", CommonUnit.TokenKind.KW_PROGRAM);
            CommonUnit.CommonUnit.keyword_dict.Add("library", CommonUnit.TokenKind.KW_LIBRARY);
            CommonUnit.CommonUnit.keyword_dict.Add("unit", CommonUnit.TokenKind.KW_UNIT);
            CommonUnit.CommonUnit.keyword_dict.Add("var", CommonUnit.TokenKind.KW_VAR);
            CommonUnit.CommonUnit.keyword_dict.Add("if", CommonUnit.TokenKind.KW_IF);
            CommonUnit.CommonUnit.keyword_dict.Add("then", CommonUnit.TokenKind.KW_THEN);
            CommonUnit.CommonUnit.keyword_dict.Add("else", CommonUnit.TokenKind.KW_ELSE);
            CommonUnit.CommonUnit.keyword_dict.Add("for", CommonUnit.TokenKind.KW_FOR);
            CommonUnit.CommonUnit.keyword_dict.Add("to", CommonUnit.TokenKind.KW_TO);
            CommonUnit.CommonUnit.keyword_dict.Add("downto", CommonUnit.TokenKind.KW_DOWNTO);
            CommonUnit.CommonUnit.keyword_dict.Add("do", CommonUnit.TokenKind.KW_DO);
            CommonUnit.CommonUnit.keyword_dict.Add("while", CommonUnit.TokenKind.KW_WHILE);
            CommonUnit.CommonUnit.keyword_dict.Add("repeat", CommonUnit.TokenKind.KW_REPEAT);
            CommonUnit.CommonUnit.keyword_dict.Add("until", CommonUnit.TokenKind.KW_UNTIL);
            CommonUnit.CommonUnit.keyword_dict.Add("goto", CommonUnit.TokenKind.KW_GOTO);
            CommonUnit.CommonUnit.keyword_dict.Add("type", CommonUnit.TokenKind.KW_TYPE);
            CommonUnit.CommonUnit.keyword_dict.Add("const", CommonUnit.TokenKind.KW_CONST);
            CommonUnit.CommonUnit.keyword_dict.Add("uses", CommonUnit.TokenKind.KW_USES);
            CommonUnit.CommonUnit.keyword_dict.Add("print", CommonUnit.TokenKind.KW_PRINT);
            CommonUnit.CommonUnit.keyword_dict.Add("return", CommonUnit.TokenKind.KW_RETURN);
            CommonUnit.CommonUnit.keyword_dict.Add("exit", CommonUnit.TokenKind.KW_EXIT);
            CommonUnit.CommonUnit.keyword_dict.Add("break", CommonUnit.TokenKind.KW_BREAK);
            CommonUnit.CommonUnit.keyword_dict.Add("continue", CommonUnit.TokenKind.KW_CONTINUE);
            CommonUnit.CommonUnit.keyword_dict.Add("raise", CommonUnit.TokenKind.KW_RAISE);
            CommonUnit.CommonUnit.keyword_dict.Add("procedure", CommonUnit.TokenKind.KW_PROCEDURE);
            CommonUnit.CommonUnit.keyword_dict.Add("function", CommonUnit.TokenKind.KW_FUNCTION);
            CommonUnit.CommonUnit.keyword_dict.Add("begin", CommonUnit.TokenKind.KW_BEGIN);
            CommonUnit.CommonUnit.keyword_dict.Add("end", CommonUnit.TokenKind.KW_END);
            CommonUnit.CommonUnit.keyword_dict.Add("try", CommonUnit.TokenKind.KW_TRY);
            CommonUnit.CommonUnit.keyword_dict.Add("except", CommonUnit.TokenKind.KW_EXCEPT);
            CommonUnit.CommonUnit.keyword_dict.Add("finally", CommonUnit.TokenKind.KW_FINALLY);
            // Logical operators and the integer operators div and mod are spelled as words, so
            // they sit in this table rather than in token_dict.
            CommonUnit.CommonUnit.keyword_dict.Add("and", CommonUnit.TokenKind.TK_LOGIC_AND);
            CommonUnit.CommonUnit.keyword_dict.Add("or", CommonUnit.TokenKind.TK_LOGIC_OR);
            CommonUnit.CommonUnit.keyword_dict.Add("not", CommonUnit.TokenKind.TK_LOGIC_NOT);
            CommonUnit.CommonUnit.keyword_dict.Add("xor", CommonUnit.TokenKind.TK_LOGIC_XOR);
            CommonUnit.CommonUnit.keyword_dict.Add("div", CommonUnit.TokenKind.INT_DIV_OP);
            CommonUnit.CommonUnit.keyword_dict.Add("mod", CommonUnit.TokenKind.INT_MOD_OP);
            // true, false and nil map to constant kinds, so a match here gives a constant rather
            // than an identifier.
            CommonUnit.CommonUnit.keyword_dict.Add("true", CommonUnit.TokenKind.CONST_TRUE);
            CommonUnit.CommonUnit.keyword_dict.Add("false", CommonUnit.TokenKind.CONST_FALSE);
            CommonUnit.CommonUnit.keyword_dict.Add("nil", CommonUnit.TokenKind.CONST_NIL);
            // 'array' maps to ARRAY_IDENT, the only entry whose kind has none of the KW_, TK_,
            // INT_ or CONST_ prefixes.
            CommonUnit.CommonUnit.keyword_dict.Add("array", CommonUnit.TokenKind.ARRAY_IDENT);
        }
    }

    public class CommonUnitImplementationAttribute : Attribute
    {
    }
}
