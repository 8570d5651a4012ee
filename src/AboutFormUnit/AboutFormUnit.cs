/*
 * Builds a fixed-size About dialog in code, with a text label and an OK button. The constructor
 * lays out every control. OK closes the dialog with an OK result, because it sets DialogResult and
 * is also the form's accept button, so Enter presses it.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace AboutFormUnit
{
    [AboutFormUnitAttribute]
    public class AboutFormUnit
    {
    }

    public class AboutForm : Form
    {
        internal Label AboutLabel;
        internal Button OKButton;

        internal void InitControls()
        {
            this.Text = "О программе";
            this.Size = new System.Drawing.Size(320, 160);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            AboutLabel = new Label();
            // The embedded newlines split the text into three lines inside the 290 by 60 label.
            AboutLabel.Text = "GinCompiler 0.6\nКомпилятор языка GinPascal в сборки .NET\n(compiled with PABC.NET)";
            AboutLabel.Location = new System.Drawing.Point(10, 10);
            AboutLabel.Size = new System.Drawing.Size(290, 60);
            this.Controls.Add(AboutLabel);
            OKButton = new Button();
            OKButton.Text = "OK";
            // This makes a click close the form when it is shown modally, returning OK to the
            // caller.
            OKButton.DialogResult = DialogResult.OK;
            OKButton.Location = new System.Drawing.Point(117, 80);
            this.Controls.Add(OKButton);
            this.AcceptButton = OKButton;
        }

        public AboutForm()
        {
            InitControls();
        }
    }

    public class AboutFormUnitAttribute : Attribute
    {
    }
}
