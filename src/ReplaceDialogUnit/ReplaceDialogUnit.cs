/*
 * Builds a tool-window dialog for find and replace that lasts between uses. When the user closes
 * it, it is only hidden, so the owner can show the same instance again with its fields kept. Both
 * the Replace and Replace All buttons share one click handler. That handler forwards the search
 * text, replacement text, match-case flag and whether Replace All was pressed to a callback given
 * to the constructor. The dialog changes no text itself and stays open after each click.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace ReplaceDialogUnit
{
    [ReplaceDialogUnitAttribute]
    public class ReplaceDialogUnit
    {
    }

    public delegate void OnReplaceEvent(string FindText, string ReplaceText, bool MatchCase, bool ReplaceAll);

    public class ReplaceDialog : Form
    {
        internal OnReplaceEvent ReplaceEvent;
        internal TextBox FindTextBox;
        internal TextBox ReplaceTextBox;
        internal CheckBox MatchCaseBox;
        internal Button ReplaceButton;
        internal Button ReplaceAllButton;

        internal void ReplaceButton_Click(object sender, EventArgs args)
        {
            // The sender is compared with ReplaceAllButton to tell the two buttons apart, so the
            // last argument is true only for that button.
            ReplaceEvent(FindTextBox.Text, ReplaceTextBox.Text, MatchCaseBox.Checked, sender == ReplaceAllButton);
        }

        // окно открывается не модально и должно пережить закрытие
        internal void OnClosing(object sender, FormClosingEventArgs args)
        {
            // Other close reasons, such as the owner form closing or an application exit, are let
            // through, so the form still closes then.
            if (args.CloseReason == CloseReason.UserClosing)
            {
                args.Cancel = true;
                this.Hide();
            }
        }

        internal void InitControls()
        {
            this.Text = "Заменить";
            this.Size = new System.Drawing.Size(380, 160);
            // No AcceptButton or CancelButton is set on this form, so Enter and Escape are not
            // tied to any of its buttons.
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.FormClosing += new FormClosingEventHandler(this.OnClosing);
            Label FindLabel = new Label();
            FindLabel.Text = "Найти:";
            FindLabel.AutoSize = true;
            FindLabel.Location = new System.Drawing.Point(10, 13);
            this.Controls.Add(FindLabel);
            FindTextBox = new TextBox();
            FindTextBox.Location = new System.Drawing.Point(90, 10);
            FindTextBox.Width = 150;
            this.Controls.Add(FindTextBox);
            Label ReplaceLabel = new Label();
            ReplaceLabel.Text = "Заменить на:";
            ReplaceLabel.AutoSize = true;
            ReplaceLabel.Location = new System.Drawing.Point(10, 43);
            this.Controls.Add(ReplaceLabel);
            ReplaceTextBox = new TextBox();
            ReplaceTextBox.Location = new System.Drawing.Point(90, 40);
            ReplaceTextBox.Width = 150;
            this.Controls.Add(ReplaceTextBox);
            MatchCaseBox = new CheckBox();
            MatchCaseBox.Text = "Учитывать регистр";
            MatchCaseBox.AutoSize = true;
            MatchCaseBox.Location = new System.Drawing.Point(10, 75);
            this.Controls.Add(MatchCaseBox);
            ReplaceButton = new Button();
            ReplaceButton.Text = "Заменить";
            ReplaceButton.Location = new System.Drawing.Point(255, 8);
            ReplaceButton.Width = 100;
            ReplaceButton.Click += new EventHandler(this.ReplaceButton_Click);
            this.Controls.Add(ReplaceButton);
            ReplaceAllButton = new Button();
            ReplaceAllButton.Text = "Заменить все";
            ReplaceAllButton.Location = new System.Drawing.Point(255, 38);
            ReplaceAllButton.Width = 100;
            ReplaceAllButton.Click += new EventHandler(this.ReplaceButton_Click);
            this.Controls.Add(ReplaceAllButton);
        }

        public ReplaceDialog(OnReplaceEvent ReplaceEvent)
        {
            this.ReplaceEvent = ReplaceEvent;
            InitControls();
        }
    }

    public class ReplaceDialogUnitAttribute : Attribute
    {
    }
}
