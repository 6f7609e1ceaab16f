/*
 * Shows a modal confirmation dialog for a server name. The view and view model are linked to each
 * other before the view model opens the view, and its result is returned.
 */
using System.Windows.Forms;

namespace SollaRia.UserValidateDetectedServerName
{
	public class UserValidateDetectedServerNameController
	{
		public static DialogResult Execute(string serverName)
		{
			var view = new UserValidateDetectedServerNameView();
			var viewModel = new UserValidateDetectedServerNameViewModel(view, serverName);
			view.ViewModel = viewModel;
			return viewModel.LaunchViewModal();
		}
	}
}
