/*
 * Builds the manual server-name dialog, links view and view model to each other, shows it modally
 * and returns the name entered.
 */
using System.Windows.Forms;

namespace SollaRia.ManuallyEnterServerName
{
    public class ManuallyEnterServerNameController
    {
        public static string Execute()
        {
            var view = new ManuallyEnterServerNameView();
            var viewModel = new ManuallyEnterServerNameViewModel(view);
            view.ViewModel = viewModel;
            // Any result other than OK yields null, so callers must treat null as no name chosen.
            if (viewModel.LaunchViewModal() != DialogResult.OK) return null;
            return viewModel.ServerName;
        }        
    }
}
