using System.Windows.Forms;

namespace weldaVo.IWInterfaces
{
    /// <summary>
    /// A dialog that the commands and form builders show and close through this interface.
    /// </summary>
    public interface IfiwForm
    {
        DialogResult ShowForm();

        DialogResult ShowForm(IWin32Window owner);

        void CloseForm();

        void DisposeForm();
    }
}
