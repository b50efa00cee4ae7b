/*
 * Adapts a WinForms PreviewKeyDownEventArgs to IPreviewKeyDownEventArgsWrapper by forwarding every
 * member to the wrapped instance.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

namespace iwForms.Wrappers
{
    [ExcludeFromCodeCoverage]
    public class PreviewKeyDownEventArgsWrapper: IPreviewKeyDownEventArgsWrapper
    {
        private PreviewKeyDownEventArgs _e;

        /// <summary>
        /// The argument is stored unchecked; a null makes every member throw NullReferenceException
        /// when read.
        /// </summary>
        public PreviewKeyDownEventArgsWrapper(PreviewKeyDownEventArgs e)
        {
            _e = e;
        }

        public bool Alt => _e.Alt;

        public bool Control => _e.Control;

        /// <summary>
        /// The setter writes through to the wrapped args, so WinForms sees the change to
        /// IsInputKey.
        /// </summary>
        public bool IsInputKey { get => _e.IsInputKey; set => _e.IsInputKey = value; }

        public Keys KeyCode => _e.KeyCode;

        public bool Shift => _e.Shift;

        public Keys KeyData => _e.KeyData;

        public int KeyValue => _e.KeyValue;

        public Keys Modifiers => _e.Modifiers;
    }
}
