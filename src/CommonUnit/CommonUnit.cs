/*
 * Holds the data shared by the compiler's stages: TextPos is one line and column, Location is a
 * begin-to-end span in a named file, and CompilerDirective and MessageInfo each carry such a span
 * copied from a Location or a TextPos. The static CommonUnit class keeps process-wide state:
 * Options, whose SourceFile a directive without a file name falls back to, the token and keyword
 * dictionaries that TokenKind2Str searches, and the OutputProc delegate. Only Options is created
 * with the class; the other static fields stay null until something assigns them.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace CommonUnit
{
    public class TextPos
    {
        public int Line;
        public int Column;

        public TextPos(int Line, int Column)
        {
            this.Line = Line;
            this.Column = Column;
        }
    }

    public class Location
    {
        public string FileName;
        public int BeginLine;
        public int BeginColumn;
        public int EndLine;
        public int EndColumn;

        public void DefineBeginPos(int Line, int Column)
        {
            BeginLine = Line;
            BeginColumn = Column;
        }

        public void DefineBeginPos(TextPos Pos)
        {
            DefineBeginPos(Pos.Line, Pos.Column);
        }

        public void DefineEndPos(int Line, int Column)
        {
            EndLine = Line;
            EndColumn = Column;
        }

        /// <summary>
        /// Copies the file name and all four coordinates field by field, so later changes to Loc do
        /// not reach this object; a null Loc throws NullReferenceException.
        /// </summary>
        public void LocCopyFrom(Location Loc)
        {
            FileName = Loc.FileName;
            DefineBeginPos(Loc.BeginLine, Loc.BeginColumn);
            DefineEndPos(Loc.EndLine, Loc.EndColumn);
        }

        /// <summary>
        /// A single position becomes a zero-width span: Pos (3, 7) gives begin 3:7 and end 3:7,
        /// while FileName keeps its value.
        /// </summary>
        public void LocCopyFrom(TextPos Pos)
        {
            DefineBeginPos(Pos);
            DefineEndPos(Pos.Line, Pos.Column);
        }
    }

    public class CompilerDirective : Location
    {
        public string Name;
        public string Value;

        public CompilerDirective(string Name, string Value, Location Loc)
        {
            this.Name = Name;
            this.Value = Value;
            // The copy comes first because it overwrites FileName, so the null test below sees the
            // file of the directive's own location.
            LocCopyFrom(Loc);
            if (FileName == null) // директива командной строки относится к компилируемому файлу
                FileName = CommonUnit.Options.SourceFile;
        }
    }

    public class MessageInfo
    {
        public string Text;
        public MessageType MType;
        public Location Loc;

        public MessageInfo(string Text)
        {
            this.Text = Text;
            MType = MessageType.Info;
            Loc = new Location();
        }

        public MessageInfo(string Text, MessageType MType, Location Loc)
        {
            this.Text = Text;
            this.MType = MType;
            this.Loc = Loc;
        }

        /// <summary>
        /// Chains with a new Location of its own and then fills it from Pos, giving a zero-width
        /// span whose FileName is null.
        /// </summary>
        public MessageInfo(string Text, MessageType MType, TextPos Pos)
            : this(Text, MType, new Location())
        {
            Loc.LocCopyFrom(Pos);
        }
    }

    public delegate void MessageProc(MessageInfo Message);

    public class CompilerOptions
    {
        public string SourceFile;
        public string OutFile;
        public Encoding Codepage;
        public bool Debug;
        public bool Optimize;
        public List<string> DefineList = new List<string>();
        public List<CompilerDirective> CompilerDirectives = new List<CompilerDirective>();
    }

    [CommonUnitAttribute]
    public static class CommonUnit
    {
        public static CompilerOptions Options = new CompilerOptions();

        public static Dictionary<Type, int> TypeSizes;

        public static Dictionary<string, object> token_dict;

        public static Dictionary<string, object> keyword_dict;

        public static MessageProc OutputProc;

        /// <summary>
        /// Searches token_dict before keyword_dict and returns the first key whose value equals
        /// Kind, so a kind listed in both gets its token_dict spelling; with no match it returns
        /// Kind.ToString(), and a null dictionary makes the foreach throw.
        /// </summary>
        public static string TokenKind2Str(TokenKind Kind)
        {
            foreach (Dictionary<string, object> dict in new Dictionary<string, object>[] { token_dict, keyword_dict })
                foreach (KeyValuePair<string, object> kvp in dict)
                    if ((TokenKind)kvp.Value == Kind)
                        return kvp.Key;
            return Kind.ToString();
        }
    }

    public class CommonUnitAttribute : Attribute
    {
    }
}
