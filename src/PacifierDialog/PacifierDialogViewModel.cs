/*
 * Carries the pacifier message and relays launch, hide, show and close calls to its view, skipping
 * each call when the view is null.
 */
namespace SollaRia.PacifierDialog
{
    public class PacifierDialogViewModel
    {
        private readonly IPacifierDialogView _view;
        public string Text { get; }

        public PacifierDialogViewModel(IPacifierDialogView view, string text)
        {
            _view = view;
            Text = text;
        }
        
        public void LaunchView() => _view?.LaunchView();
        
        public void CloseView() => _view?.CloseView();

        /// <summary>
        /// Internal, so only code in this assembly, such as the static controller, can hide or
        /// reshow.
        /// </summary>
        internal void Hide() => _view?.HideView();

        internal void Show() => _view?.ShowView();
    }
}
