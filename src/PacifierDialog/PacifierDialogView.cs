using System;
using System.Drawing;
using System.Windows.Forms;

namespace SollaRia.PacifierDialog
{
    /// <summary>
    /// A small window with the view model's text. LaunchView runs its message loop on the calling
    /// thread until CloseView; HideView, ShowView and CloseView may come from any thread.
    /// </summary>
    public class PacifierDialogView : Form, IPacifierDialogView
    {
        public PacifierDialogViewModel ViewModel { get; set; }

        public PacifierDialogView()
        {
            Text = "SollaRia";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(320, 80);
        }

        public void LaunchView()
        {
            Controls.Add(new Label { Text = ViewModel.Text, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
            Application.Run(this);
        }

        public void CloseView() => OnViewThread(Close);

        public void HideView() => OnViewThread(Hide);

        public void ShowView() => OnViewThread(Show);

        private void OnViewThread(Action action)
        {
            if (IsHandleCreated) Invoke(action);
        }
    }
}
