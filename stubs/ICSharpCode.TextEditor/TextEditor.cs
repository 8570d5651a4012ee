// Stand-in for ICSharpCode.TextEditor (the SharpDevelop editor control), which no package registry serves.
// A small working editor on a WinForms RichTextBox, with only the members that EditorForm uses.
using System;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ICSharpCode.TextEditor.Document;

namespace ICSharpCode.TextEditor
{
    public struct TextLocation
    {
        public int X;
        public int Y;

        public TextLocation(int column, int line)
        {
            X = column;
            Y = line;
        }
    }

    public class TextEditorControl : UserControl
    {
        internal RichTextBox Box;
        internal SyntaxMode Highlighting;
        internal bool Colouring;
        public string FileName;
        public DefaultDocument Document;
        public TextAreaControl ActiveTextAreaControl;

        public TextEditorControl()
        {
            Box = new RichTextBox();
            Box.Dock = DockStyle.Fill;
            Box.AcceptsTab = true;
            Box.WordWrap = false;
            Box.Font = new Font(FontFamily.GenericMonospace, 10);
            Box.TextChanged += new EventHandler(this.Highlight);
            Controls.Add(Box);
            Document = new DefaultDocument(Box);
            ActiveTextAreaControl = new TextAreaControl(this);
        }

        /// <summary>
        /// Unlike ICSharpCode.TextEditor, loading here does not pick a highlighting mode from the
        /// file extension; the mode last given to SetHighlighting stays in use.
        /// </summary>
        public void LoadFile(string fileName)
        {
            Box.Text = File.ReadAllText(fileName);
            Box.ClearUndo();
            FileName = fileName;
        }

        public void SaveFile(string fileName)
        {
            File.WriteAllText(fileName, Document.TextContent);
            FileName = fileName;
        }

        public void SetHighlighting(string name)
        {
            Highlighting = HighlightingManager.Manager.FindMode(name);
            Highlight(null, null);
        }

        // ключевые слова режима подсветки окрашиваются его цветом
        internal void Highlight(object sender, EventArgs args)
        {
            if (Highlighting == null || Colouring)
                return;
            Colouring = true;
            int start = Box.SelectionStart, length = Box.SelectionLength;
            Box.SelectAll();
            Box.SelectionColor = Box.ForeColor;
            // Only keyword matches are coloured; the spans, digits and other rules that
            // ICSharpCode.TextEditor also colours from a mode file are not read by this stub.
            foreach (Match m in Highlighting.Keywords.Matches(Box.Text))
            {
                Box.Select(m.Index, m.Length);
                Box.SelectionColor = Highlighting.Color;
            }
            Box.Select(start, length);
            Colouring = false;
        }
    }

    public class TextAreaControl
    {
        public TextArea TextArea;
        public Caret Caret;
        public SelectionManager SelectionManager;

        public TextAreaControl(TextEditorControl editor)
        {
            TextArea = new TextArea(editor);
            Caret = TextArea.Caret;
            SelectionManager = new SelectionManager(editor);
        }
    }

    public class TextArea
    {
        internal TextEditorControl Editor;
        public Caret Caret;

        public TextArea(TextEditorControl editor)
        {
            Editor = editor;
            Caret = new Caret(editor);
        }
    }

    public class Caret
    {
        internal TextEditorControl Editor;
        public event EventHandler PositionChanged;

        public Caret(TextEditorControl editor)
        {
            Editor = editor;
            editor.Box.SelectionChanged += new EventHandler(this.OnSelectionChanged);
        }

        internal void OnSelectionChanged(object sender, EventArgs args)
        {
            if (PositionChanged != null && !Editor.Colouring)
                PositionChanged(this, args);
        }

        public int Offset
        {
            get { return Editor.Box.SelectionStart; }
        }

        public TextLocation Position
        {
            get { return Editor.Document.OffsetToPosition(Offset); }
            set
            {
                // каретка в начале выделения его не снимает
                int offset = Editor.Document.PositionToOffset(value);
                if (offset != Editor.Box.SelectionStart)
                    Editor.Box.Select(offset, 0);
            }
        }

        public int Line
        {
            get { return Position.Y; }
        }

        public int Column
        {
            get { return Position.X; }
        }
    }
}

namespace ICSharpCode.TextEditor.Document
{
    public class DefaultDocument
    {
        internal RichTextBox Box;

        public DefaultDocument(RichTextBox box)
        {
            Box = box;
        }

        public string TextContent
        {
            get { return Box.Text; }
            set { Box.Text = value; }
        }

        public int TotalNumberOfLines
        {
            get { return OffsetToPosition(TextContent.Length).Y + 1; }
        }

        public TextLocation OffsetToPosition(int offset)
        {
            string text = TextContent;
            offset = Math.Max(0, Math.Min(offset, text.Length));
            int line = 0, lineStart = 0;
            for (int i = 0; i < offset; i++)
                if (text[i] == '\n')
                {
                    line++;
                    lineStart = i + 1;
                }
            return new TextLocation(offset - lineStart, line);
        }

        public int PositionToOffset(TextLocation position)
        {
            string text = TextContent;
            int offset = 0;
            for (int line = 0; line < position.Y && offset < text.Length; line++)
            {
                int next = text.IndexOf('\n', offset);
                offset = next < 0 ? text.Length : next + 1;
            }
            int lineEnd = text.IndexOf('\n', offset);
            return Math.Min(offset + Math.Max(0, position.X), lineEnd < 0 ? text.Length : lineEnd);
        }

        public void Remove(int offset, int length)
        {
            Box.Select(offset, length);
            Box.SelectedText = "";
        }

        public void Insert(int offset, string text)
        {
            Box.Select(offset, 0);
            Box.SelectedText = text;
        }
    }

    public class SelectionManager
    {
        internal TextEditorControl Editor;

        public SelectionManager(TextEditorControl editor)
        {
            Editor = editor;
        }

        public void ClearSelection()
        {
            Editor.Box.SelectionLength = 0;
        }

        public void SetSelection(TextLocation startPosition, TextLocation endPosition)
        {
            int start = Editor.Document.PositionToOffset(startPosition);
            Editor.Box.Select(start, Math.Max(0, Editor.Document.PositionToOffset(endPosition) - start));
        }
    }
}
