/*
 * Contract for showing the detected-server-name dialog modally and returning its DialogResult.
 */
using System.Windows.Forms;

namespace SollaRia.UserValidateDetectedServerName
{
    public interface IUserValidateDetectedServerNameView
    {
        DialogResult LaunchViewModal();
    }
}
