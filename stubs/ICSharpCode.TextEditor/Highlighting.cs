// Stand-in for ICSharpCode.TextEditor's highlighting (FileSyntaxModeProvider, HighlightingManager) and its edit actions.
// Reads the keywords and their colour from the .xshd mode files of a folder.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;

namespace ICSharpCode.TextEditor.Document
{
    public class SyntaxMode
    {
        public string Name;
        public Regex Keywords;
        public Color Color;
    }

    public class FileSyntaxModeProvider
    {
        public List<SyntaxMode> Modes = new List<SyntaxMode>();

        public FileSyntaxModeProvider(string directory)
        {
            foreach (string file in Directory.GetFiles(directory, "*.xshd"))
            {
                XmlDocument xml = new XmlDocument();
                xml.Load(file);
                List<string> words = new List<string>();
                SyntaxMode mode = new SyntaxMode();
                mode.Name = xml.DocumentElement.GetAttribute("name");
                foreach (XmlElement keywords in xml.GetElementsByTagName("KeyWords"))
                {
                    // Each KeyWords group overwrites the colour, so in this stub every keyword of
                    // a mode takes the colour of the last group, whereas ICSharpCode.TextEditor
                    // keeps a colour for each group.
                    mode.Color = Color.FromName(keywords.GetAttribute("color"));
                    foreach (XmlElement key in keywords.GetElementsByTagName("Key"))
                        words.Add(Regex.Escape(key.GetAttribute("word")));
                }
                // Case is always ignored here, whatever the mode file's ignorecase setting says.
                mode.Keywords = new Regex(@"\b(" + string.Join("|", words) + @")\b", RegexOptions.IgnoreCase);
                Modes.Add(mode);
            }
        }
    }

    public class HighlightingManager
    {
        public static HighlightingManager Manager = new HighlightingManager();
        internal List<FileSyntaxModeProvider> Providers = new List<FileSyntaxModeProvider>();

        public void AddSyntaxModeFileProvider(FileSyntaxModeProvider provider)
        {
            Providers.Add(provider);
        }

        internal SyntaxMode FindMode(string name)
        {
            foreach (FileSyntaxModeProvider provider in Providers)
                foreach (SyntaxMode mode in provider.Modes)
                    if (mode.Name == name)
                        return mode;
            return null;
        }
    }
}

namespace ICSharpCode.TextEditor.Actions
{
    public class Cut
    {
        public void Execute(TextArea textArea)
        {
            textArea.Editor.Box.Cut();
        }
    }

    public class Copy
    {
        public void Execute(TextArea textArea)
        {
            textArea.Editor.Box.Copy();
        }
    }

    public class Paste
    {
        public void Execute(TextArea textArea)
        {
            textArea.Editor.Box.Paste();
        }
    }

    public class Undo
    {
        public void Execute(TextArea textArea)
        {
            textArea.Editor.Box.Undo();
        }
    }

    public class Redo
    {
        public void Execute(TextArea textArea)
        {
            textArea.Editor.Box.Redo();
        }
    }
}
