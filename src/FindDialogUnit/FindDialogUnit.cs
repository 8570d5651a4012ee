/*
 * Builds a fixed-size search dialog with a text box, a match-case check box, and Find and Cancel
 * buttons. The owner passes a callback to the constructor. Clicking Find, or pressing Enter since
 * Find is the accept button, hands the search text and case flag to that callback and then closes
 * the form. Cancel, or Escape, closes it with a Cancel result without calling back.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace FindDialogUnit
{
    [FindDialogUnitAttribute]
    public class FindDialogUnit
    {
    }

    public delegate void OnFindEvent(string FindText, bool MatchCase);

    public class FindDialog : Form
    {
        internal OnFindEvent FindEvent;
        internal TextBox FindTextBox;
        internal CheckBox MatchCaseBox;
        internal Button FindButton;

        /// <summary>
        /// The callback runs before the form closes, so the owner can still read the dialog's state
        /// inside it. The constructor's callback must not be null, since it is invoked without a
        /// check.
        /// </summary>
        internal void FindButton_Click(object sender, EventArgs args)
        {
            FindEvent(FindTextBox.Text, MatchCaseBox.Checked);
            this.Close();
        }

        internal void InitControls()
        {
            this.Text = "Найти";
            this.Size = new System.Drawing.Size(360, 130);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            Label FindLabel = new Label();
            FindLabel.Text = "Найти:";
            FindLabel.AutoSize = true;
            FindLabel.Location = new System.Drawing.Point(10, 13);
            this.Controls.Add(FindLabel);
            FindTextBox = new TextBox();
            FindTextBox.Location = new System.Drawing.Point(70, 10);
            FindTextBox.Width = 170;
            this.Controls.Add(FindTextBox);
            MatchCaseBox = new CheckBox();
            MatchCaseBox.Text = "Учитывать регистр";
            MatchCaseBox.AutoSize = true;
            MatchCaseBox.Location = new System.Drawing.Point(10, 45);
            this.Controls.Add(MatchCaseBox);
            FindButton = new Button();
            FindButton.Text = "Найти";
            FindButton.Location = new System.Drawing.Point(255, 8);
            FindButton.Click += new EventHandler(this.FindButton_Click);
            this.Controls.Add(FindButton);
            Button Cancel = new Button();
            Cancel.Text = "Отмена";
            Cancel.Location = new System.Drawing.Point(255, 40);
            // Escape presses this button through CancelButton, and its DialogResult closes the
            // form when shown modally.
            Cancel.DialogResult = DialogResult.Cancel;
            this.Controls.Add(Cancel);
            this.CancelButton = Cancel;
            this.AcceptButton = FindButton;
        }

        public FindDialog(OnFindEvent FindEvent)
        {
            this.FindEvent = FindEvent;
            InitControls();
        }
    }

    public class FindDialogUnitAttribute : Attribute
    {
    }
}
