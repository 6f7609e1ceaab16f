/*
 * Pairs a server name fixed at construction with the view that displays it; launching just returns
 * the view's DialogResult, leaving its meaning to the caller.
 */
using System.Windows.Forms;

namespace SollaRia.UserValidateDetectedServerName
{
    
    public class UserValidateDetectedServerNameViewModel
    {
        private readonly IUserValidateDetectedServerNameView _view;
        public string ServerName { get; }

        public UserValidateDetectedServerNameViewModel(IUserValidateDetectedServerNameView view, string serverName)
        {
            _view = view;
            ServerName = serverName;
        }

        public DialogResult LaunchViewModal() => _view.LaunchViewModal();
    }
}
