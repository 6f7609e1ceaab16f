/*
 * Holds the manually entered server name and forwards modal launch and close requests to the view
 * it was constructed with.
 */
using System.Windows.Forms;

namespace SollaRia.ManuallyEnterServerName
{
    public class ManuallyEnterServerNameViewModel
    {
        private readonly IManuallyEnterServerNameView _view; 
        
        /// <summary>
        /// Publicly settable; the controller reads it only after the dialog returns OK.
        /// </summary>
        public string ServerName { get; set; }
        
        public ManuallyEnterServerNameViewModel(IManuallyEnterServerNameView view)
        {
            _view = view;
        }

        /// <summary>
        /// The view is not null-checked, so a null view throws here.
        /// </summary>
        public DialogResult LaunchViewModal() => _view.LaunchModal();

        public void CloseView() => _view.CloseView();
    }

    public interface IManuallyEnterServerNameView
    {
        void CloseView();
        DialogResult LaunchModal();
    }
}
