/*
 * Provides the main window of a small IDE for GinPascal programs: a syntax-highlighted text
 * editor, output tabs for errors, compiler messages and program output with an input line, and a
 * toolbar and menus wired to the handlers below. Compiling saves the source, fills the shared
 * CommonUnit options with the source path and an .exe output path, and runs the compiler with
 * WriteCompilerMessage as its message callback. Running compiles first, then starts the produced
 * program through a Debug object. That program's output lines and exit events come in off the UI
 * thread and are marshalled back with Invoke. Find and replace search the document with an escaped
 * pattern from the caret, and OnFind leaves findRegex and findMatch behind for FindNext_Click.
 * Window bounds are written to the current user's registry on close and read back at startup,
 * after the constructor has created the dialogs and InitControls has built the controls.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using Microsoft.Win32;
using System.Diagnostics;
using System.Text.RegularExpressions;
using ICSharpCode.TextEditor;
using ICSharpCode.TextEditor.Document;
using ICSharpCode.TextEditor.Actions;
using PABCSystem;
using CompilerUnit;
using FindDialogUnit;
using ReplaceDialogUnit;
using GoToLineDialogUnit;
using AboutFormUnit;
using SettingsFormUnit;
using CommonUnit;

namespace CompilerIDE
{
	/// <summary>
	/// Every control is created in code by InitControls, and these fields keep them so the handlers
	/// and dialog callbacks can reach them later.
	/// </summary>
	public  class EditorForm : Form
	{
		internal SettingsForm settingsFrm;
		internal AboutForm aboutFrm;
		internal FindDialog findDlg;
		internal TextEditorControl editor;
		/// <summary>
		/// Last successful match from OnFind or FindNext_Click; FindNext_Click resumes from its end
		/// and does nothing while it is null or unsuccessful.
		/// </summary>
		internal Match findMatch;
		/// <summary>
		/// Pattern and case option of the latest OnFind call, reused by FindNext_Click.
		/// </summary>
		internal Regex findRegex;
		internal ReplaceDialog replaceDlg;
		internal GoToLineDialog goToLineDlg;
		internal RecentMenu miRecentMenu;
		internal System.Windows.Forms.StatusBarPanel RowPanel;
		internal System.Windows.Forms.StatusBarPanel ColumnPanel;
		internal System.Windows.Forms.TabControl outputControlTab;
		internal System.Windows.Forms.TabPage errorOutputTab;
		internal System.Windows.Forms.ListBox errorList;
		internal System.Windows.Forms.TabPage compilerOutputTab;
		internal System.Windows.Forms.ListBox compilerOutputList;
		internal System.Windows.Forms.TabPage programOutputTab;
		internal System.Windows.Forms.TextBox outputList;
		internal System.Windows.Forms.Panel inputPanel;
		internal System.Windows.Forms.TextBox input;
		internal System.Windows.Forms.Button inputEnterBtn;
		/// <summary>
		/// Wrapper around the running compiled program; null until the first Start, then replaced
		/// by each later Start.
		/// </summary>
		internal Debug debuger;
		internal System.Windows.Forms.Splitter bottomPanelSplitter;
		internal System.Windows.Forms.StatusBar editorFormStatusBar;
		internal System.Windows.Forms.StatusBarPanel statePanel;
		internal System.Windows.Forms.ToolStrip toolBar;
		internal System.Windows.Forms.ToolStripButton openButton;
		internal System.Windows.Forms.ToolStripButton saveButton;
		internal System.Windows.Forms.ToolStripButton cutButton;
		internal System.Windows.Forms.ToolStripButton copyButton;
		internal System.Windows.Forms.ToolStripButton pasteButton;
		internal System.Windows.Forms.ToolStripButton undoButton;
		internal System.Windows.Forms.ToolStripButton redoButton;
		internal System.Windows.Forms.ToolStripButton startButton;
		internal System.Windows.Forms.ToolStripButton stopButton;
		/// <summary>
		/// Carries one line of program output from the process's output thread to AddStringInvoke,
		/// which runs on the UI thread.
		/// </summary>
		internal string addStringStr;
		internal System.Windows.Forms.ToolStripMenuItem miStop;
		internal System.Windows.Forms.ToolStripButton compileButton;
		internal System.Windows.Forms.ToolStrip editorFormMainMenu;
		internal System.Windows.Forms.ToolStripMenuItem miFile;
		internal System.Windows.Forms.ToolStripMenuItem miOpen;
		internal System.Windows.Forms.ToolStripMenuItem miSave;
		internal System.Windows.Forms.ToolStripMenuItem miSaveAs;
		internal System.Windows.Forms.ToolStripMenuItem miClose;
		internal System.Windows.Forms.ToolStripMenuItem miEdit;
		internal System.Windows.Forms.ToolStripMenuItem miUndo;
		internal System.Windows.Forms.ToolStripMenuItem miRedo;
		internal System.Windows.Forms.ToolStripMenuItem miCut;
		internal System.Windows.Forms.ToolStripMenuItem miCopy;
		internal System.Windows.Forms.ToolStripMenuItem miPaste;
		internal System.Windows.Forms.ToolStripMenuItem miFind;
		internal System.Windows.Forms.ToolStripMenuItem miFindNext;
		internal System.Windows.Forms.ToolStripMenuItem miReplace;
		internal System.Windows.Forms.ToolStripMenuItem miGoToLine;
		internal System.Windows.Forms.ToolStripMenuItem miView;
		internal System.Windows.Forms.ToolStripMenuItem miBottomPanel;
		internal System.Windows.Forms.ToolStripMenuItem miProgram;
		internal System.Windows.Forms.ToolStripMenuItem miStart;
		internal System.Windows.Forms.ToolStripMenuItem miCompile;
		internal System.Windows.Forms.ToolStripMenuItem miOptions;
		internal System.Windows.Forms.ToolStripMenuItem miSettings;
		internal System.Windows.Forms.ToolStripMenuItem miHelp;
		internal System.Windows.Forms.ToolStripMenuItem miHelpFile;
		internal System.Windows.Forms.ToolStripMenuItem miExamples;
		internal System.Windows.Forms.ToolStripMenuItem miAbout;
		/// <summary>
		/// Called from the constructor; turns a null addStringStr into an empty string before any
		/// output arrives.
		/// </summary>
		public void InitAddStringStr()
		{
			if (Object.ReferenceEquals(addStringStr, null))
				addStringStr = "";
		}
		
		/// <summary>
		/// Callback handed to FindDialog; selects the first occurrence at or after the caret and
		/// leaves the caret unchanged when there is none.
		/// </summary>
		internal void OnFind(string FindText, bool MatchCase)
		{
			// The search starts at the caret offset, so text before the caret is never searched.
			Int32 start = editor.ActiveTextAreaControl.TextArea.Caret.Offset;
			RegexOptions options = RegexOptions.None;
			if (!MatchCase)
				options = RegexOptions.IgnoreCase;
			Regex r = new Regex(Regex.Escape(FindText), options); // ищется сам текст
			// Stored even when nothing is found, while findMatch is only replaced on success.
			findRegex = r;
			Match m = r.Match(editor.Document.TextContent, start );
			if (m.Success)
			{
				findMatch = m;
				// The offset becomes a column/line pair, and the selection end adds the match
				// length to the start column on the same line.
				TextLocation pos = editor.Document.OffsetToPosition(m.Index );
				editor.ActiveTextAreaControl.SelectionManager.ClearSelection();
				editor.ActiveTextAreaControl.Caret.Position = new TextLocation(pos.X, pos.Y);
				editor.ActiveTextAreaControl.SelectionManager.SetSelection(new TextLocation(pos.X, pos.Y), new TextLocation(pos.X + m.Length , pos.Y));
			}
		}
		
		/// <summary>
		/// Replaces the first occurrence at or after the caret. With ReplaceAll it keeps going
		/// until no match remains or the next start passes the end of the text.
		/// </summary>
		internal void OnReplace(string FindText, string ReplaceText, bool MatchCase, bool ReplaceAll)
		{
			Boolean b = true;
			RegexOptions options= RegexOptions.None;
			if (!MatchCase)
				options = RegexOptions.IgnoreCase;
			Match m;
			Int32 start = editor.ActiveTextAreaControl.TextArea.Caret.Offset;
			do
			{
				Regex r = new Regex(Regex.Escape(FindText), options );
				// The text is read again on every pass because the previous Remove and Insert
				// changed the document and shifted later offsets.
				m = r.Match(editor.Document.TextContent, start );
				if (m.Success)
				{
					TextLocation pos = editor.Document.OffsetToPosition(m.Index);
					editor.ActiveTextAreaControl.SelectionManager.ClearSelection();
					editor.ActiveTextAreaControl.Caret.Position = new TextLocation(pos.X, pos.Y);
					// Remove then Insert at the same offset swaps the matched text; m.Index stays
					// valid for the Insert because Remove only touches text from that offset on.
					editor.Document.Remove(m.Index , m.Length );
					editor.Document.Insert(m.Index , ReplaceText);
					editor.ActiveTextAreaControl.SelectionManager.SetSelection(new TextLocation(pos.X, pos.Y), new TextLocation(pos.X + ReplaceText.Length , pos.Y));
					// следующий поиск - за заменой (и за пустым совпадением), иначе замена найдётся снова
					start = m.Index + ReplaceText.Length + (m.Length == 0 ? 1 : 0);
					// Stops the loop once start is past the end, since Regex.Match throws
					// ArgumentOutOfRangeException for a start beyond the string length.
					b = start <= editor.Document.TextContent.Length;
				}
			} while (m.Success && b && ReplaceAll);
		}
		
		/// <summary>
		/// Saves the recent-file list first, then the window bounds; Left, Top, Width and Height
		/// are written as strings that LoadParameters converts back with StrToInt.
		/// </summary>
		internal void SaveParameters()
		{
			EditorForm form = this;
			miRecentMenu.Save();
			// CreateSubKey opens the key or creates it when it is absent, so saving also works on
			// the first run.
			RegistryKey regKey = Registry.CurrentUser.CreateSubKey(@"Software\GinCompiler");
			regKey.SetValue("FormRect", form.Bounds);
			regKey.SetValue("Left", PABCSystem.PABCSystem.IntToStr(form.Left));
			regKey.SetValue("Top", PABCSystem.PABCSystem.IntToStr(form.Top));
			regKey.SetValue("Width", PABCSystem.PABCSystem.IntToStr(form.Width));
			regKey.SetValue("Height", PABCSystem.PABCSystem.IntToStr(form.Height));
			regKey.Close();
		}
		
		/// <summary>
		/// Hooked to the form's Closing event in InitControls; it saves the settings on each close
		/// and never sets args.Cancel.
		/// </summary>
		internal void Closing(object sender, System.ComponentModel.CancelEventArgs args)
		{
			EditorForm form = this;
			form.SaveParameters();
		}
		
		internal void EditorPositionChanged(object sender, EventArgs args)
		{
			RowPanel.Text = "Строка " + (editor.ActiveTextAreaControl.Caret.Line + 1).ToString();
			ColumnPanel.Text = "Столбец " + (editor.ActiveTextAreaControl.Caret.Column + 1).ToString();
		}
		
		/// <summary>
		/// Sends the typed text to the running program's standard input as one line, then empties
		/// the box; nothing is sent when no program has started or it has exited.
		/// </summary>
		internal void InputEnterBtn_Click(object sender, EventArgs args)
		{
			if ((debuger != null) && debuger.started && !debuger.programProcess.HasExited) // у завершённой программы ввод закрыт
			{
				debuger.programProcess.StandardInput.WriteLine(input.Text);
				input.Text = "";
			}
		}
		
		/// <summary>
		/// Shared by the Open dialog, the recent-files menu, the examples menu and startup. The
		/// path is made absolute before it is loaded and added to the recent list, and the title
		/// shows only the file name.
		/// </summary>
		public void OpenFile(string FileName)
		{
			FileName = Path.GetFullPath(FileName);
			editor.LoadFile(FileName);
			Text = Path.GetFileName(editor.FileName) + " - " + "Simple GinCompiler IDE";
			miRecentMenu.AddFile(FileName);
		}
		
		internal void OpenFile_Click(object sender, EventArgs args)
		{
			EditorForm form = this;
			OpenFileDialog OpenDialog = new OpenFileDialog();
			OpenDialog.DefaultExt = "*.pas" ;
			OpenDialog.Filter = "GinPascal программы (*.pas)|*.pas";
			if (OpenDialog.ShowDialog() == DialogResult.OK)
				form.OpenFile(OpenDialog.FileName);
		}
		
		/// <summary>
		/// The title is built from editor.FileName after saving, and Compile depends on
		/// editor.FileName being set once a save has gone through.
		/// </summary>
		public void SaveFile(string FileName)
		{
			editor.SaveFile(FileName);
			Text = Path.GetFileName(editor.FileName) + " - " + "Simple GinCompiler IDE";
		}
		
		internal void SaveAsFile_Click(object sender, EventArgs args)
		{
			EditorForm form = this;
			SaveFileDialog SaveDialog = new SaveFileDialog();
			SaveDialog.DefaultExt = "*.pas" ;
			SaveDialog.Filter = "GinPascal программы (*.pas)|*.pas";
			if (SaveDialog.ShowDialog( ) == DialogResult.OK)
				form.SaveFile(SaveDialog.FileName);
		}
		
		/// <summary>
		/// With no file name yet it falls back to Save As; if that dialog is cancelled,
		/// editor.FileName stays null, which Compile treats as cancellation.
		/// </summary>
		internal void SaveFile_Click(object sender, EventArgs args)
		{
			EditorForm form = this;
			if (Object.ReferenceEquals(editor.FileName , null))
				form.SaveAsFile_Click(null, null);
			else
				form.SaveFile(editor.FileName);
		}
		
		/// <summary>
		/// The edit commands run the text editor library's own action classes against the active
		/// text area, and both the toolbar and the menu call these handlers.
		/// </summary>
		internal void Cut_Click(object sender, EventArgs args)
		{
			Cut Cut = new Cut();
			Cut.Execute(editor.ActiveTextAreaControl.TextArea );
		}
		
		internal void Copy_Click(object sender, EventArgs args)
		{
			Copy Copy = new Copy();
			Copy.Execute(editor.ActiveTextAreaControl.TextArea );
		}
		
		internal void Paste_Click(object sender, EventArgs args)
		{
			Paste Paste = new Paste();
			Paste.Execute(editor.ActiveTextAreaControl.TextArea );
		}
		
		internal void Undo_Click(object sender, EventArgs args)
		{
			Undo Undo = new Undo();
			Undo.Execute(editor.ActiveTextAreaControl.TextArea );
		}
		
		internal void Redo_Click(object sender, EventArgs args)
		{
			Redo Redo = new Redo();
			Redo.Execute(editor.ActiveTextAreaControl.TextArea );
		}
		
		internal void WriteCompilerMessage(MessageInfo Message)
		{
			if (Message.MType == MessageType.Info)
				compilerOutputList.Items.Add(Message.Text);
			else
				if (Message.MType == MessageType.Error)
				{
					errorList.Items.Add(Message.Text);
					outputControlTab.SelectTab(errorOutputTab);
					PABCSystem.PABCSystem.Writeln(Message.Loc.FileName);
					editor.ActiveTextAreaControl.SelectionManager.SetSelection(new TextLocation(Message.Loc.BeginColumn - 1, Message.Loc.BeginLine - 1), new TextLocation(Message.Loc.EndColumn - 1, Message.Loc.EndLine - 1));
					editor.ActiveTextAreaControl.Caret.Position = new TextLocation(Message.Loc.BeginColumn - 1, Message.Loc.BeginLine - 1);
				}
		}

		
		/// <summary>
		/// Order matters here: the source is saved first so the compiler reads what is on screen,
		/// and the static Options are filled just before Comp.Compile. The output path is the
		/// source path with .exe, so a.pas gives a.exe. Returns false without compiling when no
		/// file name was chosen.
		/// </summary>
		internal Boolean Compile()
		{
			EditorForm form = this;
			compilerOutputList.Items.Clear();
			form.SaveFile_Click(null, null);
			Boolean b = false;
			if (Object.ReferenceEquals(editor.FileName , null)) // сохранение отменено
				return b;
			Compiler Comp = new Compiler();
			CommonUnit.CommonUnit.Options.SourceFile = editor.FileName;
			CommonUnit.CommonUnit.Options.OutFile = Path.ChangeExtension(editor.FileName, ".exe");
			CommonUnit.CommonUnit.Options.CompilerDirectives.Clear(); // директивы только из компилируемых исходников
			b = Comp.Compile(new CommonUnit.MessageProc(form.WriteCompilerMessage));
			return b;
		}
		
		/// <summary>
		/// Runs on the UI thread through Invoke; switches to the program-output tab and appends the
		/// pending line plus a newline.
		/// </summary>
		internal void AddStringInvoke()
		{
			outputControlTab.SelectTab(programOutputTab);
			outputList.Text = (outputList.Text + addStringStr) + Environment.NewLine;
		}
		
		/// <summary>
		/// Called on the process's output thread. Invoke blocks until AddStringInvoke has used
		/// addStringStr, so the next line cannot overwrite it before it is shown.
		/// </summary>
		public void AddString(string s)
		{
			EditorForm form = this;
			addStringStr = s;
			form.Invoke(new AddStringCallback(form.AddStringInvoke) );
		}
		
		/// <summary>
		/// A null Data marks the end of the output stream, so it is not printed.
		/// </summary>
		internal void OnReceiveOutputMessage(object sender, DataReceivedEventArgs args)
		{
			EditorForm form = this;
			if (!Object.ReferenceEquals(args.Data , null))
			{
				form.AddString(args.Data);
			}
		}
		
		/// <summary>
		/// UI-thread half of exit handling: turns off both stop controls.
		/// </summary>
		internal void OnProcessExit()
		{
			stopButton.Enabled = false;
			miStop.Enabled = false;
		}

		
		/// <summary>
		/// Exited is raised on a thread-pool thread, so this overload marshals to the parameterless
		/// OnProcessExit on the UI thread.
		/// </summary>
		internal void OnProcessExit(object sender, EventArgs args)
		{
			EditorForm form = this;
			form.Invoke(new ProcessExitCallback(form.OnProcessExit) );
		}
		
		/// <summary>
		/// Compiles, then runs the produced program; returns true only when compilation succeeded,
		/// the output is not a .dll, and Run reported success.
		/// </summary>
		internal Boolean Start()
		{
			EditorForm form = this;
			Boolean b = false;
			if (form.Compile())
				if (Path.GetExtension(CommonUnit.CommonUnit.Options.OutFile) == ".dll")
				{
					MessageBox.Show("Нельзя запускать библиотеки", "Сообщение", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				}
				else
				{
					// Program output and errors are cleared only here, when a new run starts, and
					// not on a plain Compile.
					outputList.Clear();
					errorList.Items.Clear();
					stopButton.Enabled = true;
					if (debuger != null)
					{
						debuger.programProcess.Exited -= form.OnProcessExit; // прежняя программа не выключает кнопки новой
						// Any earlier program is killed before the new Debug object is created.
						debuger.Kill();
					}
					debuger = new Debug(Path.GetFullPath(CommonUnit.CommonUnit.Options.OutFile));
					// EnableRaisingEvents must be true or Exited is never raised, and both
					// handlers are attached before Run so early output and a quick exit are not
					// missed.
					debuger.programProcess.EnableRaisingEvents = true;
					debuger.programProcess.OutputDataReceived += form.OnReceiveOutputMessage;
					debuger.programProcess.Exited += form.OnProcessExit;
					b = debuger.Run();
					if (b)
						miStop.Enabled = true;
				}
			return b;
		}
		
		internal void Start_Click(object sender, EventArgs args)
		{
			EditorForm form = this;
			form.Start();
		}
		
		/// <summary>
		/// Returns Kill's result, or false when no program has been started; the stop controls are
		/// disabled either way.
		/// </summary>
		internal Boolean Stop()
		{
			Boolean b = new Boolean();
			if (debuger != null)
				b = debuger.Kill();
			stopButton.Enabled = false;
			miStop.Enabled = false;
			return b;
		}
		
		internal void Stop_Click(object sender, EventArgs args)
		{
			EditorForm form = this;
			form.Stop();
		}
		
		internal void Compile_Click(object sender, EventArgs args)
		{
			EditorForm form = this;
			form.Compile();
		}
		
		internal void Close_Click(object sender, EventArgs args)
		{
			EditorForm form = this;
			form.Close();
		}
		
		internal void Find_Click(object sender, EventArgs args)
		{
			findDlg.ShowDialog(this);
		}
		
		/// <summary>
		/// Continues from the end of the last match with the pattern from OnFind and ignores the
		/// caret. Moving ahead by at least one keeps an empty match from repeating, and Math.Min
		/// keeps the start inside the text: a 3-character match at offset 10 resumes at 13.
		/// </summary>
		internal void FindNext_Click(object sender, EventArgs args)
		{
			if ((findMatch == null) || !findMatch.Success)
				return;
			String text = editor.Document.TextContent; // текст мог измениться после поиска
			findMatch = findRegex.Match(text, Math.Min(findMatch.Index + Math.Max(findMatch.Length, 1), text.Length));
			if (findMatch.Success)
			{
				TextLocation pos = editor.Document.OffsetToPosition(findMatch.Index );
				editor.ActiveTextAreaControl.SelectionManager.ClearSelection();
				editor.ActiveTextAreaControl.Caret.Position = new TextLocation(pos.X, pos.Y);
				editor.ActiveTextAreaControl.SelectionManager.SetSelection(new TextLocation(pos.X, pos.Y), new TextLocation(pos.X + findMatch.Length , pos.Y));
			}
		}
		
		internal void Replace_Click(object sender, EventArgs args)
		{
			replaceDlg.Show();
		}
		
		/// <summary>
		/// The dialog works in one-based lines bounded by LineCount. The chosen line is converted
		/// back to zero-based with the caret at column 0, so choosing 5 moves to line index 4.
		/// </summary>
		internal void GoToLine_Click(object sender, EventArgs args)
		{
			goToLineDlg.LineCount = editor.Document.TotalNumberOfLines;
			goToLineDlg.Line = editor.ActiveTextAreaControl.Caret.Line + 1;
			if (goToLineDlg.ShowDialog(this) == DialogResult.OK)
				editor.ActiveTextAreaControl.Caret.Position = new TextLocation(0, goToLineDlg.Line - 1);
		}
		
		/// <summary>
		/// Both values come from the tab control's old visibility, so the splitter has to be set
		/// first; swapping the lines would leave the splitter in the opposite state from the tabs.
		/// </summary>
		internal void BottomPanelVisible_Click(object sender, EventArgs args)
		{
			bottomPanelSplitter.Visible = !outputControlTab.Visible;
			outputControlTab.Visible = !outputControlTab.Visible;
		}
		
		internal void Settings_Click(object sender, EventArgs args)
		{
			settingsFrm.ShowDialog(this);
		}
		
		internal void About_Click(object sender, EventArgs args)
		{
			aboutFrm.ShowDialog(this);
		}
		
		/// <summary>
		/// Tag holds the absolute path stored in InitControls; a file missing when clicked produces
		/// a message naming the path instead of being opened.
		/// </summary>
		internal void Examples_Click(object sender, EventArgs args)
		{
			EditorForm form = this;
			String exampleFileName = Path.GetFullPath((sender as ToolStripMenuItem).Tag.ToString());
			if (File.Exists(exampleFileName))
				form.OpenFile(exampleFileName);
			else
				MessageBox.Show("Пример " + "\"" + exampleFileName + "\"" + " отсутствует");
		}
		
		/// <summary>
		/// Without the key, as on a first run, the form keeps its default size and position.
		/// Otherwise StartPosition is set to Manual so the restored Left and Top are used rather
		/// than a system-chosen position.
		/// </summary>
		internal void LoadParameters()
		{
			EditorForm form = this;
			RegistryKey regKey = Registry.CurrentUser.OpenSubKey(@"Software\GinCompiler");
			if (regKey==null)
				return;
			form.StartPosition = FormStartPosition.Manual;
			form.Left = PABCSystem.PABCSystem.StrToInt(regKey.GetValue("Left").ToString());
			form.Top = PABCSystem.PABCSystem.StrToInt(regKey.GetValue("Top").ToString());
			form.Width = PABCSystem.PABCSystem.StrToInt(regKey.GetValue("Width").ToString());
			form.Height = PABCSystem.PABCSystem.StrToInt(regKey.GetValue("Height").ToString());
			regKey.Close();
		}
		
		/// <summary>
		/// Builds the whole window in code. Docked controls are laid out from the last added to the
		/// first, so the Fill editor added first takes whatever space the menu, toolbar, status
		/// bar, output tabs and splitter leave.
		/// </summary>
		internal void InitControls()
		{
			EditorForm form = this;
			// Replaces the constructor's 640x480; LoadParameters may replace it again later in
			// this method.
			form.Size = new System.Drawing.Size(483, 806);
			(form as System.Windows.Forms.Form).Closing += form.Closing;
			editor = new TextEditorControl();
			editor.Dock = DockStyle.Fill;
			String appDir = Path.GetDirectoryName(typeof(EditorForm).Assembly.Location); // Examples и PAS.xshd лежат рядом с IDE
			// Registers the application folder as a source of syntax definitions before
			// SetHighlighting looks up the "PAS" mode by name.
			FileSyntaxModeProvider ss = new FileSyntaxModeProvider(appDir);
			HighlightingManager.Manager.AddSyntaxModeFileProvider(ss);
			editor.SetHighlighting("PAS");
			editor.ActiveTextAreaControl.Caret.PositionChanged += form.EditorPositionChanged;
			form.Controls.Add(editor);
			outputControlTab = new System.Windows.Forms.TabControl();
			outputControlTab.MinimumSize = new System.Drawing.Size(400, 100);
			outputControlTab.Height = 150;
			outputControlTab.Dock = DockStyle.Bottom;
			errorOutputTab = new System.Windows.Forms.TabPage("Список ошибок");
			errorList = new System.Windows.Forms.ListBox();
			errorList.Dock = DockStyle.Fill;
			errorOutputTab.Controls.Add(errorList);
			outputControlTab.TabPages.Add(errorOutputTab);
			compilerOutputTab = new System.Windows.Forms.TabPage("Вывод компилятора");
			compilerOutputList = new System.Windows.Forms.ListBox();
			compilerOutputList.Dock = DockStyle.Fill;
			compilerOutputTab.Controls.Add(compilerOutputList);
			outputControlTab.TabPages.Add(compilerOutputTab);
			programOutputTab = new System.Windows.Forms.TabPage("Вывод программы");
			outputList = new System.Windows.Forms.TextBox();
			outputList.Multiline = true;
			outputList.Dock = DockStyle.Fill;
			programOutputTab.Controls.Add(outputList);
			inputPanel = new System.Windows.Forms.Panel();
			inputPanel.Height = 20;
			inputPanel.Dock = DockStyle.Top;
			input = new System.Windows.Forms.TextBox();
			input.Dock = DockStyle.Fill;
			inputPanel.Controls.Add(input);
			inputEnterBtn = new System.Windows.Forms.Button();
			inputEnterBtn.Text = "Ввести";
			inputEnterBtn.Dock = DockStyle.Right;
			inputEnterBtn.Click += form.InputEnterBtn_Click;
			inputPanel.Controls.Add(inputEnterBtn);
			// The input panel is docked to the top of the output tab and added after the Fill text
			// box, so it sits above the program output.
			programOutputTab.Controls.Add(inputPanel);
			outputControlTab.TabPages.Add(programOutputTab);
			bottomPanelSplitter = new System.Windows.Forms.Splitter();
			bottomPanelSplitter.BackColor = System.Drawing.Color.CadetBlue;
			bottomPanelSplitter.Dock = DockStyle.Bottom;
			// The splitter is added before the output tabs, so the tabs dock to the bottom first
			// and the splitter sits just above them for resizing.
			form.Controls.Add(bottomPanelSplitter);
			form.Controls.Add(outputControlTab);
			editorFormStatusBar = new System.Windows.Forms.StatusBar();
			editorFormStatusBar.ShowPanels = true;
			statePanel = new System.Windows.Forms.StatusBarPanel();
			statePanel.BorderStyle = StatusBarPanelBorderStyle.None;
			statePanel.AutoSize = StatusBarPanelAutoSize.Spring;
			editorFormStatusBar.Panels.Add(statePanel);
			RowPanel = new System.Windows.Forms.StatusBarPanel();
			RowPanel.BorderStyle = StatusBarPanelBorderStyle.None;
			RowPanel.AutoSize = StatusBarPanelAutoSize.Contents;
			editorFormStatusBar.Panels.Add(RowPanel);
			ColumnPanel = new System.Windows.Forms.StatusBarPanel();
			ColumnPanel.BorderStyle = StatusBarPanelBorderStyle.None;
			ColumnPanel.AutoSize = StatusBarPanelAutoSize.Contents;
			editorFormStatusBar.Panels.Add(ColumnPanel);
			form.Controls.Add(editorFormStatusBar);
			toolBar = new System.Windows.Forms.ToolStrip();
			toolBar.GripStyle = ToolStripGripStyle.Hidden;
			// Icons are read by name through PABCSystem.GetResourceStream; the toolbar buttons
			// share their handlers with the matching menu items.
			openButton = new System.Windows.Forms.ToolStripButton("", new Bitmap(PABCSystem.PABCSystem.GetResourceStream("open.png")), new EventHandler(form.OpenFile_Click));
			saveButton = new System.Windows.Forms.ToolStripButton("", new Bitmap(PABCSystem.PABCSystem.GetResourceStream("save.png")), new EventHandler(form.SaveFile_Click));
			cutButton = new System.Windows.Forms.ToolStripButton("", (System.Drawing.Image)null, new EventHandler(form.Cut_Click));
			copyButton = new System.Windows.Forms.ToolStripButton("", new Bitmap(PABCSystem.PABCSystem.GetResourceStream("copy.png")), new EventHandler(form.Copy_Click));
			pasteButton = new System.Windows.Forms.ToolStripButton("", new Bitmap(PABCSystem.PABCSystem.GetResourceStream("paste.png")), new EventHandler(form.Paste_Click));
			undoButton = new System.Windows.Forms.ToolStripButton("", new Bitmap(PABCSystem.PABCSystem.GetResourceStream("undo.png")), new EventHandler(form.Undo_Click));
			redoButton = new System.Windows.Forms.ToolStripButton("", new Bitmap(PABCSystem.PABCSystem.GetResourceStream("redo.png")), new EventHandler(form.Redo_Click));
			startButton = new System.Windows.Forms.ToolStripButton("", new Bitmap(PABCSystem.PABCSystem.GetResourceStream("start.png")), new EventHandler(form.Start_Click));
			stopButton = new System.Windows.Forms.ToolStripButton("", new Bitmap(PABCSystem.PABCSystem.GetResourceStream("stop.png")), new EventHandler(form.Stop_Click));
			// Stop stays disabled until Start launches a program and is disabled again by Stop or
			// by the program's exit.
			stopButton.Enabled = false;
			compileButton = new System.Windows.Forms.ToolStripButton("", new Bitmap(PABCSystem.PABCSystem.GetResourceStream("compile.png")), new EventHandler(form.Compile_Click));
			toolBar.Items.AddRange(new ToolStripItem[] {
				openButton, saveButton, new System.Windows.Forms.ToolStripSeparator(), cutButton, copyButton, pasteButton, new System.Windows.Forms.ToolStripSeparator(), undoButton, redoButton, new System.Windows.Forms.ToolStripSeparator(), startButton, stopButton, compileButton
								   });
			form.Controls.Add(toolBar);
			editorFormMainMenu = new System.Windows.Forms.MenuStrip();
			editorFormMainMenu.GripStyle = ToolStripGripStyle.Hidden;
			miFile = new System.Windows.Forms.ToolStripMenuItem("Файл");
			miOpen = new System.Windows.Forms.ToolStripMenuItem("Открыть", new Bitmap(PABCSystem.PABCSystem.GetResourceStream("open.png")), new EventHandler(form.OpenFile_Click), (Keys.Control | Keys.O));
			miSave = new System.Windows.Forms.ToolStripMenuItem("Сохранить", new Bitmap(PABCSystem.PABCSystem.GetResourceStream("save.png")), new EventHandler(form.SaveFile_Click), (Keys.Control | Keys.S));
			miSaveAs = new System.Windows.Forms.ToolStripMenuItem("Сохранить как...", (System.Drawing.Image)null, new EventHandler(form.SaveAsFile_Click));
			// Chosen recent entries reopen through OpenFile; the list is saved in SaveParameters,
			// and its first entry is reopened at the end of this method.
			miRecentMenu = new RecentMenu("История", "GinCompiler", new RecentOpenFile(form.OpenFile));
			miRecentMenu.Image = new Bitmap(PABCSystem.PABCSystem.GetResourceStream("recent.png"));
			miClose = new System.Windows.Forms.ToolStripMenuItem("Выход", new Bitmap(PABCSystem.PABCSystem.GetResourceStream("exit.png")), new EventHandler(form.Close_Click));
			miFile.DropDownItems.AddRange(new ToolStripItem[] {
				miOpen, miSave, miSaveAs, new System.Windows.Forms.ToolStripSeparator(), miRecentMenu, new System.Windows.Forms.ToolStripSeparator(), miClose
								  });
			miEdit = new System.Windows.Forms.ToolStripMenuItem("Правка");
			miUndo = new System.Windows.Forms.ToolStripMenuItem("Отменить", new Bitmap(PABCSystem.PABCSystem.GetResourceStream("undo.png")), new EventHandler(form.Undo_Click));
			miRedo = new System.Windows.Forms.ToolStripMenuItem("Повторить", new Bitmap(PABCSystem.PABCSystem.GetResourceStream("redo.png")), new EventHandler(form.Redo_Click));
			miCut = new System.Windows.Forms.ToolStripMenuItem("Вырезать", (System.Drawing.Image)null, new EventHandler(form.Cut_Click));
			miCopy = new System.Windows.Forms.ToolStripMenuItem("Копировать", new Bitmap(PABCSystem.PABCSystem.GetResourceStream("copy.png")), new EventHandler(form.Copy_Click));
			miPaste = new System.Windows.Forms.ToolStripMenuItem("Вставить", new Bitmap(PABCSystem.PABCSystem.GetResourceStream("paste.png")), new EventHandler(form.Paste_Click));
			miFind = new System.Windows.Forms.ToolStripMenuItem("Найти...", new Bitmap(PABCSystem.PABCSystem.GetResourceStream("find.png")), new EventHandler(form.Find_Click), (Keys.Control | Keys.F));
			miFindNext = new System.Windows.Forms.ToolStripMenuItem("Найти далее", new Bitmap(PABCSystem.PABCSystem.GetResourceStream("find_next.png")), new EventHandler(form.FindNext_Click), (Keys.Control | Keys.L));
			miReplace = new System.Windows.Forms.ToolStripMenuItem("Заменить...", new Bitmap(PABCSystem.PABCSystem.GetResourceStream("replace.png")), new EventHandler(form.Replace_Click), (Keys.Control | Keys.R));
			miGoToLine = new System.Windows.Forms.ToolStripMenuItem("Перейти к строке..", new Bitmap(PABCSystem.PABCSystem.GetResourceStream("go_to_line.png")), new EventHandler(form.GoToLine_Click), (Keys.Control | Keys.G));
			miEdit.DropDownItems.AddRange(new ToolStripItem[] {
				miUndo, miRedo, new System.Windows.Forms.ToolStripSeparator(), miCut, miCopy, miPaste, new System.Windows.Forms.ToolStripSeparator(), miFind, miFindNext, miReplace, miGoToLine
								  });
			miView = new System.Windows.Forms.ToolStripMenuItem("Вид");
			miBottomPanel = new System.Windows.Forms.ToolStripMenuItem("Нижняя панель", new Bitmap(PABCSystem.PABCSystem.GetResourceStream("bootom_panel.png")), new EventHandler(form.BottomPanelVisible_Click), Keys.F5);
			miView.DropDownItems.AddRange(new ToolStripItem[] {
				miBottomPanel
							  });
			miProgram = new System.Windows.Forms.ToolStripMenuItem("Программа");
			miStart = new System.Windows.Forms.ToolStripMenuItem("Выполнить", new Bitmap(PABCSystem.PABCSystem.GetResourceStream("start.png")), new EventHandler(form.Start_Click), Keys.F9);
			miStop = new System.Windows.Forms.ToolStripMenuItem("Остановить", new Bitmap(PABCSystem.PABCSystem.GetResourceStream("stop.png")), new EventHandler(form.Stop_Click), (Keys.Control | Keys.F2));
			miStop.Enabled = false;
			miCompile = new System.Windows.Forms.ToolStripMenuItem("Компилировать", new Bitmap(PABCSystem.PABCSystem.GetResourceStream("compile.png")), new EventHandler(form.Compile_Click), (Keys.Control | Keys.F9));
			miProgram.DropDownItems.AddRange(new ToolStripItem[] {
				miStart, miStop, new System.Windows.Forms.ToolStripSeparator(), miCompile
								 });
			miOptions = new System.Windows.Forms.ToolStripMenuItem("Сервис");
			miSettings = new System.Windows.Forms.ToolStripMenuItem("Настройки", new Bitmap(PABCSystem.PABCSystem.GetResourceStream("settings.png")), new EventHandler(form.Settings_Click));
			miOptions.DropDownItems.AddRange(new ToolStripItem[] {
				miSettings
								 });
			miHelp = new System.Windows.Forms.ToolStripMenuItem("Помощь");
			miHelpFile = new System.Windows.Forms.ToolStripMenuItem("Справка", new Bitmap(PABCSystem.PABCSystem.GetResourceStream("help.png")));
			miExamples = new System.Windows.Forms.ToolStripMenuItem("Примеры", new Bitmap(PABCSystem.PABCSystem.GetResourceStream("examples.png")));
			miAbout = new System.Windows.Forms.ToolStripMenuItem("О программе", new Bitmap(PABCSystem.PABCSystem.GetResourceStream("about.png")), new EventHandler(form.About_Click));
			miHelp.DropDownItems.AddRange(new ToolStripItem[] {
				miHelpFile, miExamples, new System.Windows.Forms.ToolStripSeparator(), miAbout
							  });
			// The Examples folder must exist beside the assembly, or Directory.GetFiles throws;
			// each .pas file there becomes a menu item whose Tag carries its full path.
			string[] exampleFiles = Directory.GetFiles(Path.Combine(appDir, "Examples"), "*.pas");
			foreach (String exampleFile in exampleFiles)
			{
				System.Windows.Forms.ToolStripMenuItem miExample = new System.Windows.Forms.ToolStripMenuItem(Path.GetFileName(exampleFile), new Bitmap(PABCSystem.PABCSystem.GetResourceStream("example.png")), new EventHandler(form.Examples_Click));
				miExample.Tag = Path.GetFullPath(exampleFile);
				miExamples.DropDownItems.Add(miExample);
			}
			editorFormMainMenu.Items.AddRange(new ToolStripItem[] {
				miFile, miEdit, miView, miProgram, miOptions, miHelp
								  });
			form.Controls.Add(editorFormMainMenu);
			// Mono теряет клавиши, переданные конструктору ToolStripMenuItem
			miOpen.ShortcutKeys = Keys.Control | Keys.O;
			miSave.ShortcutKeys = Keys.Control | Keys.S;
			miFind.ShortcutKeys = Keys.Control | Keys.F;
			miFindNext.ShortcutKeys = Keys.Control | Keys.L;
			miReplace.ShortcutKeys = Keys.Control | Keys.R;
			miGoToLine.ShortcutKeys = Keys.Control | Keys.G;
			miBottomPanel.ShortcutKeys = Keys.F5;
			miStart.ShortcutKeys = Keys.F9;
			miStop.ShortcutKeys = Keys.Control | Keys.F2;
			miCompile.ShortcutKeys = Keys.Control | Keys.F9;
			// Placement is restored only after every control exists, and the most recent file is
			// opened last, once the editor and highlighting are ready.
			form.LoadParameters();
			if (miRecentMenu.RecentFiles.Count > 0)
				form.OpenFile(miRecentMenu.RecentFiles[0]);
		}
		/// <summary>
		/// The dialogs are created before InitControls and receive OnFind and OnReplace as
		/// callbacks, so they act on this form's editor.
		/// </summary>
		public EditorForm()
		{
			EditorForm form = this;
			InitAddStringStr();
			Text = "Simple GinCompiler IDE";
			form.Size = new System.Drawing.Size(640, 480);
			settingsFrm = new SettingsForm();
			aboutFrm= new AboutForm() ;
			findDlg = new FindDialog(new OnFindEvent(form.OnFind));
			replaceDlg = new ReplaceDialog(new OnReplaceEvent(form.OnReplace));
			goToLineDlg = new GoToLineDialog();
			form.InitControls();
		}
	}
}
