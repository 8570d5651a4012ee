/*
 * Builds a fixed-size settings dialog whose pages are switched by a tool strip rather than tab
 * headers. It moves the Debug and Optimize compiler options between CommonUnit.Options and two
 * check boxes. The check boxes are refreshed from the options whenever the form becomes visible.
 * OK writes them back and closes, and Cancel only closes. Each tool strip button holds its page in
 * Tag, which ToolStripButton_Click uses to pick the page.
 */
using System.Windows.Forms;
using System.Drawing;
using CommonUnit;
using PABCSystem;

namespace SettingsFormUnit
{

public class SettingsForm : Form {	
	internal CheckBox GenDebugInfo;
	internal TabControl Tab;
	internal TabPage MainTab;
	internal TabPage CompileTab;
	internal CheckBox Optimize;
	internal TabPage IntellisenseTab;
	internal TabPage EditorTab;
	internal ToolStrip ToolStripTab;
	internal ToolStripButton MainStripButton;
	internal ToolStripButton CompilerStripButton;
	internal ToolStripButton EditorStripButton;
	internal ToolStripButton IntellisenseStripButton;
	internal Button OKButton;
	internal Button CancelButton;
	
			public void PrepareForm() {
			}
	
			/// <summary>
			/// Re-reading the options each time the form is shown drops check-box edits abandoned
			/// by Cancel, so a reopened dialog matches the stored values.
			/// </summary>
			internal void OnVisibleChange(object sender, System.EventArgs args) {
				
				if (Visible) {
					GenDebugInfo.Checked = CommonUnit.CommonUnit.Options.Debug;
					Optimize.Checked = CommonUnit.CommonUnit.Options.Optimize;
				}
			}
			
			/// <summary>
			/// Selects the page held in the clicked button's Tag and checks only that button, so
			/// the strip acts like radio buttons. The loop cast requires every strip item to be a
			/// ToolStripButton.
			/// </summary>
			internal void ToolStripButton_Click(object sender, System.EventArgs args) {
				
				Tab.SelectedTab = (sender as ToolStripButton).Tag as TabPage;
				foreach (ToolStripButton button in ToolStripTab.Items) {
					button.Checked = (button == sender);
				}
				
			}
			
			/// <summary>
			/// Options change only here; closing by Cancel or by the window frame leaves them as
			/// they were.
			/// </summary>
			internal void OKButton_Click(object sender, System.EventArgs args) {
				
				CommonUnit.CommonUnit.Options.Debug = GenDebugInfo.Checked;
				CommonUnit.CommonUnit.Options.Optimize = Optimize.Checked;
				
				this.Close();
			}
			
			internal void CancelButton_Click(object sender, System.EventArgs args) {
				
				this.Close();
			}
			
			internal void InitControls() {
				// The window icon is built from the embedded settings.png bitmap through an icon
				// handle.
				Bitmap settingBitmap = (Image.FromStream(PABCSystem.PABCSystem.GetResourceStream("settings.png")) as Bitmap);
				this.Icon = System.Drawing.Icon.FromHandle(settingBitmap.GetHicon());
				this.VisibleChanged += new System.EventHandler(this.OnVisibleChange);
				this.Size = new System.Drawing.Size(331, 350);
				this.FormBorderStyle = FormBorderStyle.FixedSingle;
				this.MaximizeBox = false;
				this.MinimizeBox = false;
				this.Text = "Настройки";
				Tab = new TabControl();
				Tab.Dock = DockStyle.Fill;
				Tab.Appearance = TabAppearance.FlatButtons;
				// A one-pixel item height, together with fixed sizing and flat buttons, hides the
				// tab headers, which leaves the tool strip as the only way to switch pages.
				Tab.ItemSize = new Size(0,1);
				Tab.SizeMode = TabSizeMode.Fixed;
				MainTab = new TabPage();
				Tab.TabPages.Add(MainTab);
				CompileTab = new TabPage();
				GenDebugInfo = new CheckBox();
				// The initial states also come from the options; OnVisibleChange sets them again
				// when the form is shown.
				GenDebugInfo.Checked = CommonUnit.CommonUnit.Options.Debug;
				GenDebugInfo.AutoSize = true;
				GenDebugInfo.Text = "Генерировать отладочную информацию";
				GenDebugInfo.Location = new System.Drawing.Point(10, 10);
				CompileTab.Controls.Add(GenDebugInfo);
				Optimize = new CheckBox();
				Optimize.Checked = CommonUnit.CommonUnit.Options.Optimize;
				Optimize.AutoSize = true;
				Optimize.Text = "Оптимизация";
				Optimize.Location = new System.Drawing.Point(10, 35);
				CompileTab.Controls.Add(Optimize);
				Tab.TabPages.Add(CompileTab);
				IntellisenseTab = new TabPage();
				Tab.TabPages.Add(IntellisenseTab);
				EditorTab = new TabPage();
				Tab.TabPages.Add(EditorTab);
				// Tab is added before the tool strip and the button panel. WinForms docks
				// later-added controls first, so the Fill tab gets only the space that they leave.
				this.Controls.Add(Tab);
				ToolStripTab = new ToolStrip();
				ToolStripTab.Height = 44;
				ToolStripTab.GripStyle = ToolStripGripStyle.Hidden;
				ToolStripTab.BackColor = Color.FromKnownColor(KnownColor.Window);
				MainStripButton = new ToolStripButton();
				MainStripButton.Click += new System.EventHandler(this.ToolStripButton_Click);
				// Tag links the button to its page; ToolStripButton_Click reads it back to select
				// the page.
				MainStripButton.Tag = MainTab;
				MainStripButton.Padding = new Padding(MainStripButton.Padding.Left + 10, 0, 0, 0);
				// This initial check is cleared by the ToolStripButton_Click call at the end of
				// InitControls.
				MainStripButton.Checked = true;
				MainStripButton.AutoSize = true;
				MainStripButton.ImageScaling = ToolStripItemImageScaling.None;
				MainStripButton.TextImageRelation = TextImageRelation.ImageAboveText;
				MainStripButton.Text = " Основное ";
				MainStripButton.Image = Image.FromStream(PABCSystem.PABCSystem.GetResourceStream("options_main.png"));
				ToolStripTab.Items.Add(MainStripButton);
				CompilerStripButton = new ToolStripButton();
				CompilerStripButton.Click += new System.EventHandler(this.ToolStripButton_Click);
				CompilerStripButton.Tag = CompileTab;
				CompilerStripButton.Padding = new Padding(CompilerStripButton.Padding.Left + 10, 0, 0, 0);
				CompilerStripButton.AutoSize = true;
				CompilerStripButton.ImageScaling = ToolStripItemImageScaling.None; 
				CompilerStripButton.TextImageRelation = TextImageRelation.ImageAboveText;
				CompilerStripButton.Text = " Компилятор ";
				CompilerStripButton.Image = Image.FromStream(PABCSystem.PABCSystem.GetResourceStream("options_compiler.png"));
				ToolStripTab.Items.Add(CompilerStripButton);
				EditorStripButton = new ToolStripButton();
				EditorStripButton.Click += new System.EventHandler(this.ToolStripButton_Click);
				EditorStripButton.Tag = EditorTab;
				EditorStripButton.Padding = new Padding(EditorStripButton.Padding.Left + 10, 0, 0, 0);
				EditorStripButton.AutoSize = true;
				EditorStripButton.ImageScaling = ToolStripItemImageScaling.None; 
				EditorStripButton.TextImageRelation = TextImageRelation.ImageAboveText;
				EditorStripButton.Text = " Редактор ";
				EditorStripButton.Image = Image.FromStream(PABCSystem.PABCSystem.GetResourceStream("options_editor.png"));
				ToolStripTab.Items.Add(EditorStripButton);
				IntellisenseStripButton = new ToolStripButton();
				IntellisenseStripButton.Click += new System.EventHandler(this.ToolStripButton_Click);
				IntellisenseStripButton.Tag = IntellisenseTab;
				IntellisenseStripButton.AutoSize = true;
				IntellisenseStripButton.ImageScaling = ToolStripItemImageScaling.None; 
				IntellisenseStripButton.TextImageRelation = TextImageRelation.ImageAboveText;
				IntellisenseStripButton.Text = " Подсказки по коду ";
				IntellisenseStripButton.Image = Image.FromStream(PABCSystem.PABCSystem.GetResourceStream("options_intellisense.png"));
				ToolStripTab.Items.Add(IntellisenseStripButton);
				this.Controls.Add(ToolStripTab);
				// The bottom panel holds OK and Cancel at fixed positions, which suit the form's
				// fixed 331-pixel width.
				Panel ButtonPanel = new Panel();
				ButtonPanel.Height = 36;
				ButtonPanel.Dock = DockStyle.Bottom;
				OKButton = new Button();
				OKButton.Click += new System.EventHandler(this.OKButton_Click);
				OKButton.Location = new System.Drawing.Point(161, 6);
				OKButton.Text = "OK";
				ButtonPanel.Controls.Add(OKButton);
				CancelButton = new Button();
				CancelButton.Click += new System.EventHandler(this.CancelButton_Click);
				CancelButton.Location = new System.Drawing.Point(244, 6);
				CancelButton.Text = "Отмена";
				ButtonPanel.Controls.Add(CancelButton);
				this.Controls.Add(ButtonPanel);
				// Opens the dialog on the compiler page and unchecks the other buttons. Null args
				// is fine because the handler reads only sender.
				ToolStripButton_Click(CompilerStripButton, null);
				// Gives OK the initial focus.
				OKButton.Select();
			}
	
	/// <summary>
	/// PrepareForm runs before InitControls, which creates every control and wires every handler.
	/// </summary>
	public SettingsForm() {
		PrepareForm();
		InitControls();
	}
}

}
