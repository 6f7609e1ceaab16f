/*
 * Keeps one pacifier dialog in static fields so any caller can open it with a message, then hide,
 * reshow or close it. Each Open replaces the stored instances.
 */
namespace SollaRia.PacifierDialog
{
    public static class PacifierDialogController
    {
        private static PacifierDialogView _view;
        
        private static PacifierDialogViewModel _viewModel;
        
        public static void Open(string text)
        {
            _view = new PacifierDialogView();
            _viewModel = new PacifierDialogViewModel(_view, text);
            _view.ViewModel = _viewModel;
            _viewModel.LaunchView();
        }

        /// <summary>
        /// Hide and Show do nothing before Open or after Close, since the view model is then null.
        /// </summary>
        public static void Hide() => _viewModel?.Hide();
        
        public static void Show() => _viewModel?.Show();

        public static void Close()
        {
            _viewModel?.CloseView();
            // Only the view model is cleared; _view keeps its reference until the next Open.
            _viewModel = null;
        }
    }
}
