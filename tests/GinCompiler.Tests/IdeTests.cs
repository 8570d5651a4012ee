/*
 * Drives a real EditorForm inside the test process, calling its own event handlers and checking
 * the editor text, caret, status bar, dialogs and compiler output. Each test instance gets a new
 * temp folder as the current directory and a freshly shown form, and Dispose calls Stop on the
 * form and then disposes it. Pump runs the message loop until a condition holds, and WhenShown
 * queues work for a modal dialog that the next call opens. A static constructor points the Mono
 * registry at a temp folder, which holds the state that survives between forms.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CompilerIDE;
using ICSharpCode.TextEditor;
using Xunit;

// Задачи IDE (/gui): настоящий EditorForm под Xvfb, управляемый его собственными обработчиками
public class IdeTests : IDisposable
{
    static IdeTests()
    {
        // реестр тестов - свой, а не ~/.mono/registry пользователя
        typeof(Microsoft.Win32.Registry).Assembly.GetType("Microsoft.Win32.KeyHandler")
            .GetField("user_store", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, Gin.NewDir());
    }

    EditorForm form;
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own folder.
    /// </summary>
    string dir = Gin.NewDir();

    public IdeTests()
    {
        Environment.CurrentDirectory = dir; // Examples и режим подсветки PAS IDE находит рядом с собой, а не в рабочей папке
        form = NewForm();
    }

    public void Dispose()
    {
        form.Stop();
        form.Dispose();
    }

    static EditorForm NewForm()
    {
        EditorForm f = new EditorForm();
        // DoEvents lets the queued show and load messages run before the test touches the form.
        f.Show();
        Application.DoEvents();
        return f;
    }

    static void Pump(Func<bool> until)
    {
        Stopwatch sw = Stopwatch.StartNew();
        // Pumps every 20 ms for at most 30 seconds; a timeout does not fail here, the caller's
        // asserts do.
        while (!until() && sw.ElapsedMilliseconds < 30000)
        {
            Application.DoEvents();
            Thread.Sleep(20);
        }
    }

    // действие с модальным окном, которое откроет следующий вызов
    static void WhenShown(Action act)
    {
        System.Windows.Forms.Timer t = new System.Windows.Forms.Timer();
        t.Interval = 200;
        // The timer stops on its first tick, so the action runs once, about 200 ms later, on the
        // UI thread while the modal dialog pumps messages.
        t.Tick += (s, e) => { t.Stop(); act(); };
        t.Start();
    }

    string NewFile(string name, string text)
    {
        string file = Path.Combine(dir, name);
        File.WriteAllText(file, text);
        return file;
    }

    string Text
    {
        get { return form.editor.Document.TextContent; }
        set { form.editor.Document.TextContent = value; }
    }

    string Selected
    {
        get { return form.editor.Box.SelectedText; }
    }

    [Fact]
    public void OpenSaveAndHistory()
    {
        string a = NewFile("a.pas", "begin\nend.\n"), b = NewFile("b.pas", "print 2;\n");
        form.OpenFile(a);
        form.OpenFile(b);
        Assert.Equal("print 2;\n", Text);
        Assert.Equal("b.pas - Simple GinCompiler IDE", form.Text);
        Text = "print 3;\n";
        // SaveFile_Click writes to the current file, b.pas, and SaveFile saves the text under the
        // new name c.pas.
        form.SaveFile_Click(null, null);
        Assert.Equal("print 3;\n", File.ReadAllText(b));
        form.SaveFile(Path.Combine(dir, "c.pas"));
        Assert.Equal("print 3;\n", File.ReadAllText(Path.Combine(dir, "c.pas")));
        // The recent-files menu entry at index 1 must open a.pas.
        form.miRecentMenu.DropDownItems[1].PerformClick();
        Assert.Equal(a, form.editor.FileName);
        form.Bounds = new Rectangle(30, 40, 700, 500);
        // After closing, a new form must restore the last file, the recent-file order a then b,
        // and the bounds set just before.
        form.Close_Click(null, null);
        form = NewForm();
        Assert.Equal(a, form.editor.FileName);
        Assert.Equal(new string[] { a, Path.Combine(dir, "b.pas") }, new string[] { form.miRecentMenu.RecentFiles[0], form.miRecentMenu.RecentFiles[1] });
        Assert.Equal(new Rectangle(30, 40, 700, 500), form.Bounds);
    }

    [Fact]
    public void UndoRedoCutCopyPaste()
    {
        Text = "begin end.";
        // Copies "begin" and pastes it at offset 10, the end. Cutting the 5 characters from offset
        // 5 removes " end.", and undo and redo restore each state.
        form.editor.Box.Select(0, 5);
        form.Copy_Click(null, null);
        form.editor.Box.Select(10, 0);
        form.Paste_Click(null, null);
        Assert.Equal("begin end.begin", Text);
        form.editor.Box.Select(5, 5);
        form.Cut_Click(null, null);
        Assert.Equal("beginbegin", Text);
        form.Undo_Click(null, null);
        Assert.Equal("begin end.begin", Text);
        form.Redo_Click(null, null);
        Assert.Equal("beginbegin", Text);
    }

    [Fact]
    public void FindWithAndWithoutMatchCaseThenFindNext()
    {
        Text = "Begin\nbegin x\nBEGIN\n";
        form.findDlg.FindTextBox.Text = "BEGIN";
        form.findDlg.MatchCaseBox.Checked = true;
        form.findDlg.FindButton_Click(null, null);
        Assert.Equal(new TextLocation(0, 2), form.editor.ActiveTextAreaControl.Caret.Position);
        form.editor.ActiveTextAreaControl.Caret.Position = new TextLocation(0, 0);
        form.findDlg.MatchCaseBox.Checked = false;
        form.findDlg.FindButton_Click(null, null);
        Assert.Equal("Begin", Selected);
        form.FindNext_Click(null, null);
        Assert.Equal(new TextLocation(0, 1), form.editor.ActiveTextAreaControl.Caret.Position);
        Assert.Equal("begin", Selected);
        Text = "f(x) + (x";
        form.findDlg.FindTextBox.Text = "(x";
        // The ( in the search text is matched literally, finding "(x" at column 1 of "f(x".
        form.findDlg.FindButton_Click(null, null);
        Assert.Equal(new TextLocation(1, 0), form.editor.ActiveTextAreaControl.Caret.Position);
        Assert.Equal("(x", Selected);
    }

    [Fact]
    public void ReplaceOneOrAll()
    {
        Text = "a := 1;\nb := a + a;\n";
        form.replaceDlg.FindTextBox.Text = "a";
        form.replaceDlg.ReplaceTextBox.Text = "x";
        // The sender tells the handler whether to replace one match or all; a single replace
        // changes only the first "a".
        form.replaceDlg.ReplaceButton_Click(form.replaceDlg.ReplaceButton, null);
        Assert.Equal("x := 1;\nb := a + a;\n", Text);
        form.replaceDlg.ReplaceButton_Click(form.replaceDlg.ReplaceAllButton, null);
        Assert.Equal("x := 1;\nb := x + x;\n", Text);
        Text = "f(a) + f(b)";
        form.replaceDlg.FindTextBox.Text = "f(";
        form.replaceDlg.ReplaceTextBox.Text = "f(f(";
        // Replacement text that contains the search text must not be matched again, so each "f("
        // becomes "f(f(" exactly once.
        form.replaceDlg.ReplaceButton_Click(form.replaceDlg.ReplaceAllButton, null);
        Assert.Equal("f(f(a) + f(f(b)", Text);
        form.Replace_Click(null, null);
        form.replaceDlg.Close();
        // After the dialog is closed, Replace_Click must show it again.
        form.Replace_Click(null, null);
        Assert.True(form.replaceDlg.Visible);
    }

    [Fact]
    public void GoToLineBoundedByTheLineCount()
    {
        // The text ends with a line feed, so it has 5 lines; entering 9 is bounded to 5, leaving
        // the caret at line index 4 and column 1 in the status bar.
        Text = "1\n2\n3\n4\n";
        WhenShown(() =>
        {
            Assert.Equal(5, form.goToLineDlg.LineCount);
            form.goToLineDlg.LineBox.Text = "9";
            form.goToLineDlg.LineBox.Validate();
            form.goToLineDlg.OKButton.PerformClick();
        });
        form.GoToLine_Click(null, null);
        Assert.Equal(new TextLocation(0, 4), form.editor.ActiveTextAreaControl.Caret.Position);
        Assert.Equal("Строка 5", form.RowPanel.Text);
        Assert.Equal("Столбец 1", form.ColumnPanel.Text);
    }

    [Fact]
    public void BottomPanelHidesAndShowsOnF5()
    {
        // A WM_KEYDOWN for F5 passed through PreProcessMessage must be handled and hide the output
        // tabs; the menu command shows them again.
        Message key = Message.Create(form.editor.Box.Handle, 0x100 /* WM_KEYDOWN */, (IntPtr)Keys.F5, IntPtr.Zero);
        Assert.True(form.editor.Box.PreProcessMessage(ref key));
        Assert.False(form.outputControlTab.Visible);
        form.BottomPanelVisible_Click(null, null);
        Assert.True(form.outputControlTab.Visible);
    }

    [Fact]
    public void CompileReportsInfoAndSelectsTheOffendingToken()
    {
        form.OpenFile(NewFile("ok.pas", "begin\n  print 1;\nend.\n"));
        // A successful compile lists the completion message with the executable path.
        form.Compile_Click(null, null);
        Assert.Contains("Компиляция завершена: " + Path.Combine(dir, "ok.exe"), form.compilerOutputList.Items.Cast<string>());
        Assert.True(File.Exists(Path.Combine(dir, "ok.exe")));
        Text = "begin\n  print undefinedName;\nend.\n";
        // After the text is changed, compiling saves it to ok.pas first. The error list shows the
        // identifier in lower case, while the editor selects the token as written.
        form.Compile_Click(null, null);
        Assert.Equal("begin\n  print undefinedName;\nend.\n", File.ReadAllText(Path.Combine(dir, "ok.pas")));
        Assert.Contains("Неизвестный идентификатор undefinedname", (string)form.errorList.Items[0]);
        Assert.Equal(form.errorOutputTab, form.outputControlTab.SelectedTab);
        Assert.Equal("undefinedName", Selected);
    }

    [Fact]
    public void EachCompileTakesTheDirectivesOfItsOwnSource()
    {
        // The second compile must not keep the windows apptype of the first, so each source gets
        // its own subsystem.
        form.OpenFile(NewFile("win.pas", "{$apptype windows}\nbegin\nend.\n"));
        form.Compile_Click(null, null);
        Assert.Equal(2, CommandLineCompilerTests.Subsystem(Path.Combine(dir, "win.exe")));
        form.OpenFile(NewFile("con.pas", "begin\nend.\n"));
        form.Compile_Click(null, null);
        Assert.Equal(3, CommandLineCompilerTests.Subsystem(Path.Combine(dir, "con.exe")));
    }

    [Fact]
    public void RunShowsOutputAndTakesInput()
    {
        form.OpenFile(NewFile("io.pas", "uses System;\nbegin\n  print 'name?';\n  print 'hi ' + Console.ReadLine();\nend.\n"));
        Assert.False(form.miStop.Enabled);
        // Starting the program enables both stop controls. The test waits for the prompt, sends a
        // line of input, then waits for the answer and the end of the run, when the controls are
        // disabled again.
        form.Start_Click(null, null);
        Assert.True(form.miStop.Enabled && form.stopButton.Enabled);
        Pump(() => form.outputList.Text.Contains("name?"));
        form.input.Text = "Ann";
        form.InputEnterBtn_Click(null, null);
        Pump(() => !form.miStop.Enabled && form.outputList.Text.Contains("hi Ann"));
        Assert.Equal("name?\nhi Ann", form.outputList.Text.Replace("\r", "").Trim());
        Assert.Equal(form.programOutputTab, form.outputControlTab.SelectedTab);
        Assert.False(form.miStop.Enabled || form.stopButton.Enabled);
        // Sending input after the program has ended must not fail.
        form.input.Text = "late";
        form.InputEnterBtn_Click(null, null); // программа уже завершилась
    }

    [Fact]
    public void StopKillsTheRunningProgram()
    {
        // The program blocks on ReadLine, so it is still running when Stop_Click kills it.
        form.OpenFile(NewFile("wait.pas", "begin\n  System.Console.ReadLine();\nend.\n"));
        form.Start_Click(null, null);
        bool exited = false;
        form.debuger.programProcess.Exited += (s, e) => exited = true; // после обработчика IDE
        form.Stop_Click(null, null);
        Pump(() => exited);
        Assert.True(form.debuger.programProcess.HasExited);
        Assert.False(form.miStop.Enabled || form.stopButton.Enabled);
        // For an executable that does not exist, Run returns false and Kill still returns true.
        CompilerIDE.Debug missing = new CompilerIDE.Debug(Path.Combine(dir, "missing.exe"));
        Assert.False(missing.Run());
        Assert.True(missing.Kill());
    }

    [Fact]
    public void RunRefusesALibrary()
    {
        form.OpenFile(NewFile("Lib.pas", "library Lib;\nfunction F: integer;\nbegin\n  result := 1;\nend;\n"));
        string shown = null;
        WhenShown(() =>
        {
            // The message box is taken as the last open form; its title is checked and it is
            // closed so that Start_Click can return.
            Form box = Application.OpenForms[Application.OpenForms.Count - 1];
            shown = box.Text;
            box.Close();
        });
        form.Start_Click(null, null);
        Assert.Equal("Сообщение", shown);
        // A library is refused before any debug session object is created.
        Assert.Null(form.debuger);
    }

    [Fact]
    public void SettingsSetOptionsOnOkOnly()
    {
        CommonUnit.CommonUnit.Options = new CommonUnit.CompilerOptions();
        WhenShown(() =>
        {
            form.settingsFrm.GenDebugInfo.Checked = true;
            form.settingsFrm.Optimize.Checked = true;
            // Cancel must leave both options off even though the boxes were ticked.
            form.settingsFrm.CancelButton_Click(null, null);
        });
        form.Settings_Click(null, null);
        Assert.False(CommonUnit.CommonUnit.Options.Debug || CommonUnit.CommonUnit.Options.Optimize);
        bool ticked = true;
        WhenShown(() =>
        {
            // Reopening after a cancel must show both boxes unticked.
            ticked = form.settingsFrm.GenDebugInfo.Checked || form.settingsFrm.Optimize.Checked;
            form.settingsFrm.CancelButton_Click(null, null);
        });
        form.Settings_Click(null, null);
        Assert.False(ticked);
        WhenShown(() =>
        {
            form.settingsFrm.GenDebugInfo.Checked = true;
            form.settingsFrm.Optimize.Checked = true;
            // Only OK copies the ticked boxes into Debug and Optimize.
            form.settingsFrm.OKButton_Click(null, null);
        });
        form.Settings_Click(null, null);
        Assert.True(CommonUnit.CommonUnit.Options.Debug && CommonUnit.CommonUnit.Options.Optimize);
    }

    [Fact]
    public void ExamplesOpenAndAboutShows()
    {
        // The Examples menu has one item per .pas file in the Examples folder beside the compiler,
        // and clicking an item loads that file's text.
        Assert.Equal(Directory.GetFiles(Path.Combine(Gin.AppDir, "Examples"), "*.pas").Length, form.miExamples.DropDownItems.Count);
        foreach (ToolStripItem example in form.miExamples.DropDownItems)
        {
            example.PerformClick();
            Assert.Equal(File.ReadAllText(Path.Combine(Gin.AppDir, "Examples", example.Text)), Text);
        }
        bool shown = false;
        WhenShown(() =>
        {
            // The About form must be visible while its modal loop runs; pressing OK closes it so
            // that About_Click returns.
            shown = form.aboutFrm.Visible;
            form.aboutFrm.OKButton.PerformClick();
        });
        form.About_Click(null, null);
        Assert.True(shown);
    }

    [Fact]
    public void StatusBarFollowsTheCaretAndKeywordsAreColoured()
    {
        Text = "program P;\nbegin\n  print 1;\nend.";
        form.editor.ActiveTextAreaControl.Caret.Position = new TextLocation(4, 2);
        Assert.Equal("Строка 3", form.RowPanel.Text);
        Assert.Equal("Столбец 5", form.ColumnPanel.Text);
        // "program P;\n" takes offsets 0 to 10, so offset 13 falls inside the keyword begin and is
        // blue, while offset 8 is the name P, which is not.
        form.editor.Box.Select(13, 1);
        Assert.Equal(Color.Blue.ToArgb(), form.editor.Box.SelectionColor.ToArgb());
        form.editor.Box.Select(8, 1);
        Assert.NotEqual(Color.Blue.ToArgb(), form.editor.Box.SelectionColor.ToArgb());
    }
}
