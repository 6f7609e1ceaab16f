/*
 * A fixed-size modal dialog that asks for a Pelnero server name. The caller sets ViewModel, then
 * calls LaunchModal. After OK, it reads the typed text from ViewModel.ServerName. Cancel closes
 * through the button's own DialogResult and leaves the view model untouched.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SollaRia.ManuallyEnterServerName
{
    /// <summary>
    /// Asks for the server name; OK stores the typed text in the view model.
    /// </summary>
    public class ManuallyEnterServerNameView : Form, IManuallyEnterServerNameView
    {
        private readonly TextBox _serverName = new TextBox { Dock = DockStyle.Top };

        public ManuallyEnterServerNameViewModel ViewModel { get; set; }

        public ManuallyEnterServerNameView()
        {
            Text = "SollaRia";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(320, 90);
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 35, FlowDirection = FlowDirection.RightToLeft };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var ok = new Button { Text = "OK" };
            // OK has no DialogResult of its own, so the handler copies the text before setting the
            // form's DialogResult, which ends ShowDialog. A null ViewModel makes the click throw.
            ok.Click += (sender, e) =>
            {
                ViewModel.ServerName = _serverName.Text;
                DialogResult = DialogResult.OK;
            };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            AcceptButton = ok;
            CancelButton = cancel;
            // Both top-docked controls stack in reverse order of adding, so the label ends up
            // above the text box.
            Controls.Add(_serverName);
            Controls.Add(new Label { Text = "Pelnero server name:", Dock = DockStyle.Top });
            Controls.Add(buttons);
        }

        public DialogResult LaunchModal() => ShowDialog();

        public void CloseView() => Close();
    }
}
