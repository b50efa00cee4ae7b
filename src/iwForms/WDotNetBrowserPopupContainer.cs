/*
 * Shows a browser popup in its own top-level WinForms window. A popup handler builds the container
 * with either a parent form or a parent control, and InsertBrowser uses that parent only to
 * marshal Init onto its UI thread. Init creates the window, sizes it, docks a browser view in it
 * and links the lifetimes. Closing the window disposes the view and browser, and disposing the
 * browser closes the window, with formClosed keeping the two paths from running twice.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DotNetBrowser;
using DotNetBrowser.WinForms;

namespace iwForms
{
    public class WDotNetBrowserPopupContainer : PopupContainer
    {
        private readonly Form parentForm;
        private readonly Control parentControl;
        private Form form;
        private WinFormsBrowserView browserView;
        private bool formClosed;

        public WDotNetBrowserPopupContainer(Form parentForm, string initialUrl)
        {
            this.parentForm = parentForm;
        }

        public WDotNetBrowserPopupContainer(Control parentControl, string initialUrl)
        {
            this.parentControl = parentControl;
        }

        /// <summary>
        /// If neither parent has a window handle yet, Init is never queued and no window appears.
        /// The form is used rather than the control when both are set.
        /// </summary>
        public void InsertBrowser(Browser browser, Rectangle initialBounds)
        {
            if (parentForm != null && parentForm.IsHandleCreated)
            {
                parentForm.BeginInvoke(new Action(() => Init(browser, initialBounds)));
            }
            else if (parentControl != null && parentControl.IsHandleCreated)
            {
                parentControl.BeginInvoke(new Action(() => Init(browser, initialBounds)));
            }
        }

        protected WinFormsBrowserView GetWinFormsBrowserView(Browser browser)
        {
            return new WinFormsBrowserView(browser);
        }

        private Form GetNewForm()
        {
            return new Form();
        }

        /// <summary>
        /// Empty bounds fall back to an 800 x 600 window. Otherwise the client area takes the
        /// requested size, so bounds (100, 50, 640, 480) give a 640 x 480 client area with the
        /// desktop location set to (100, 50).
        /// </summary>
        protected void Init(Browser browser, Rectangle initialBounds)
        {
            browserView = GetWinFormsBrowserView(browser);
            form = GetNewForm();
            if (!initialBounds.IsEmpty)
            {
                form.DesktopLocation = new Point(initialBounds.X, initialBounds.Y);
                form.ClientSize = new Size(initialBounds.Width, initialBounds.Height);
                browserView?.UpdateSize(initialBounds.Width, initialBounds.Height);
            }
            else
            {
                form.Width = 800;
                form.Height = 600;
            }

            // Clears the controls before disposing, so the view is detached from the closed form
            // first.
            form.Closed += (c, e) =>
            {
                formClosed = true;
                form.Controls.Clear();
                browserView?.Dispose();
                browser?.Dispose();
            };
            
            if (browser != null)
            {
                // Browser events are marshalled to the form's thread with BeginInvoke before they
                // touch the form.
                browser.TitleChangedEvent += (sender, e) => form.BeginInvoke(new Action(() =>
                    {
                        form.Text = e.Title;
                    }));
                // Runs when the browser is disposed from elsewhere, for example by the page
                // closing itself; the flag check skips it when the window was already closed.
                browser.DisposeEvent += (sender, e) => form.BeginInvoke(new Action(() =>
                {
                    if (!formClosed)
                    {
                        form.Controls.Clear();
                        form.Hide();
                        form.Close();
                        formClosed = true;
                    }
                }));
            }

            if (browserView != null)
            {
                form.Controls.Add(browserView);
                browserView.Dock = DockStyle.Fill;
            }

            form.StartPosition = FormStartPosition.CenterScreen;
            form.Icon = Properties.Resources.weldaVo;
            form.Show();
        }
    }
}
