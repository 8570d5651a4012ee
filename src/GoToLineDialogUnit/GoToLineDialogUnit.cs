/*
 * Builds a fixed-size dialog for choosing a line number, exposing the chosen number as Line and
 * the upper bound as LineCount. LineCount must be set before Line, because NumericUpDown throws
 * ArgumentOutOfRangeException for a value outside its Minimum to Maximum range. The caller reads
 * Line after the dialog closes with OK.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace GoToLineDialogUnit
{
    [GoToLineDialogUnitAttribute]
    public class GoToLineDialogUnit
    {
    }

    public class GoToLineDialog : Form
    {
        internal NumericUpDown LineBox;
        internal Label LineLabel;
        internal Button OKButton;

        public int Line
        {
            // The box's decimal Value is cast to int.
            get { return (int)LineBox.Value; }
            set { LineBox.Value = value; }
        }

        public int LineCount
        {
            get { return (int)LineBox.Maximum; }
            set
            {
                // Values below 1 are raised to 1, so Maximum never falls under Minimum; e.g.
                // LineCount = 0 gives the range 1 to 1 and a label ending in '(1 - 1):'.
                LineBox.Maximum = Math.Max(1, value);
                LineLabel.Text = "Номер строки (1 - " + LineBox.Maximum.ToString() + "):";
            }
        }

        internal void InitControls()
        {
            this.Text = "Перейти к строке";
            this.Size = new System.Drawing.Size(260, 130);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            LineLabel = new Label();
            LineLabel.AutoSize = true;
            LineLabel.Location = new System.Drawing.Point(10, 10);
            this.Controls.Add(LineLabel);
            LineBox = new NumericUpDown();
            LineBox.Minimum = 1;
            LineBox.Location = new System.Drawing.Point(10, 30);
            LineBox.Width = 225;
            this.Controls.Add(LineBox);
            OKButton = new Button();
            OKButton.Text = "OK";
            OKButton.DialogResult = DialogResult.OK;
            OKButton.Location = new System.Drawing.Point(79, 60);
            this.Controls.Add(OKButton);
            Button Cancel = new Button();
            Cancel.Text = "Отмена";
            Cancel.DialogResult = DialogResult.Cancel;
            Cancel.Location = new System.Drawing.Point(160, 60);
            this.Controls.Add(Cancel);
            this.CancelButton = Cancel;
            this.AcceptButton = OKButton;
            // This is set last, once LineLabel exists, because the setter writes the label text.
            LineCount = 1;
        }

        public GoToLineDialog()
        {
            InitControls();
        }
    }

    public class GoToLineDialogUnitAttribute : Attribute
    {
    }
}
