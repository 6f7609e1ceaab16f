/*
 * A modal dialog that shows the detected server name and returns the DialogResult of the button
 * pressed: Yes, No, Abort for "Type name", or Cancel. Every button carries its own DialogResult,
 * so any click closes the dialog with that value. The caller must set ViewModel before
 * LaunchViewModal.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SollaRia.UserValidateDetectedServerName
{
    /// <summary>
    /// Asks whether to use the detected server: Yes uses it, No ignores it, Abort goes to typing a
    /// name, Cancel quits.
    /// </summary>
    public class UserValidateDetectedServerNameView : Form, IUserValidateDetectedServerNameView
    {
        private readonly Label _message = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };

        public UserValidateDetectedServerNameViewModel ViewModel { get; set; }

        public UserValidateDetectedServerNameView()
        {
            Text = "SollaRia";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(400, 110);
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 35, FlowDirection = FlowDirection.RightToLeft };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            // With right-to-left flow, the first button added sits rightmost, so the row reads
            // Yes, No, Type name, Cancel from left to right.
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(new Button { Text = "Type name", DialogResult = DialogResult.Abort });
            buttons.Controls.Add(new Button { Text = "No", DialogResult = DialogResult.No });
            buttons.Controls.Add(new Button { Text = "Yes", DialogResult = DialogResult.Yes });
            CancelButton = cancel;
            Controls.Add(_message);
            Controls.Add(buttons);
        }

        public DialogResult LaunchViewModal()
        {
            // ViewModel can only be assigned after construction, so the message is built here at
            // launch rather than in the constructor.
            _message.Text = $"Pelnero server \"{ViewModel.ServerName}\" was found.\r\nUse this server?";
            return ShowDialog();
        }
    }
}
