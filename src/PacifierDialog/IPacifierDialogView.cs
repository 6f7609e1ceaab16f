/*
 * Operations a pacifier dialog view offers: launching, hiding, reshowing and closing.
 */
namespace SollaRia.PacifierDialog
{
    public interface IPacifierDialogView
    {
        void CloseView();
        void HideView();
        void LaunchView();
        void ShowView();
    }
}
