/*
 * Holds a unit initializer method, on a class tagged with an empty attribute; the method's body is
 * empty, so calling it has no effect.
 */
using System.Windows.Forms;
using System;
using CommonUnit;
using GoToLineDialogUnit;
using ReplaceDialogUnit;
using ICSharpCode.TextEditor;
using ICSharpCode.TextEditor.Document;
using CompilerUnit;

namespace CompilerIDE_implementation______
{
    [CompilerIDEImplementationAttribute]
    public class CompilerIDE_implementation______
    {
        public static void __InitUnit__()
        {   
        }
    }

    public class CompilerIDEImplementationAttribute : Attribute
    {
    }
}
