/*
 * Dialog window that hosts a given user control for offline synchronisation. It exposes show,
 * close, dispose and a few layout properties through IfiwSyncOfflineForm. CreateInstance prefers a
 * form from the plugin loader and falls back to this class. The explicit interface properties
 * forward to the Form members of the same name.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;

namespace iwForms
{
    public class iwSyncOfflineForm : Form, IfiwSyncOfflineForm
    {
        /// <summary>
        /// The control is added without docking, so it keeps its own size and position inside the
        /// window, and the caller sizes the window through the interface.
        /// </summary>
        public iwSyncOfflineForm(UserControl control)
        {
            this.StartPosition = FormStartPosition.Manual;
            this.ShowIcon      = false;
            this.MaximizeBox   = false;
            this.MinimizeBox   = false;

            this.Controls.Add(control);
            this.Resize += new EventHandler(OnResize);
        }


        #region private methods

        // Form does not allow to show blank background thus a blank background after resizing, this method fixes that
        private void OnResize(object sender, EventArgs e)
        {
            (sender as Form).Refresh();
        }

        #endregion private methods


        #region IfiwSyncOfflineForm

        public void CloseForm()
        {
            Close();
        }

        /// <summary>
        /// base.Dispose is the Form's dispose, which also disposes the hosted control as one of its
        /// child controls.
        /// </summary>
        public void DisposeForm()
        {
            base.Dispose();
        }

        /// <summary>
        /// Shows the form modally and returns once the window closes; ShowForm(owner) does the same
        /// with an owner window.
        /// </summary>
        public DialogResult ShowForm()
        {
            return ShowDialog();
        }

        public DialogResult ShowForm(IWin32Window owner)
        {
            return ShowDialog(owner);
        }

        public static Func<UserControl, IfiwSyncOfflineForm> CreateInstance = control =>
            WUIPluginLoader.Load<IfiwSyncOfflineForm>(control) ?? new iwSyncOfflineForm(control);
        
        Size IfiwSyncOfflineForm.ClientSize
        {
            get { return ClientSize; }
            set { ClientSize = value; }
        }
            
        Size IfiwSyncOfflineForm.Size
        {
            get { return Size; }
            set { Size = value; }
        }
        
        Point IfiwSyncOfflineForm.Location
        {
            get { return Location; }
            set { Location = value; }
        }
        
        bool IfiwSyncOfflineForm.IsDisposed
        {
            get { return IsDisposed; }
        }
        
        DialogResult IfiwSyncOfflineForm.DialogResult
        {
            get { return DialogResult; }
            set { DialogResult = value; }
        }

        #endregion IfiwSyncOfflineForm
    }
}
