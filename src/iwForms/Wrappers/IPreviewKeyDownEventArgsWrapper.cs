/*
 * Mirrors the members of PreviewKeyDownEventArgs so code can accept this interface instead of the
 * WinForms class.
 */
using System.Windows.Forms;

namespace iwForms.Wrappers
{
    public interface IPreviewKeyDownEventArgsWrapper
    {
        bool Alt { get; }

        bool Control { get; }

        bool IsInputKey { get; set; }

        Keys KeyCode { get; }

        Keys KeyData { get; }

        int KeyValue { get; }

        Keys Modifiers { get; }

        bool Shift { get; }
    }
}
