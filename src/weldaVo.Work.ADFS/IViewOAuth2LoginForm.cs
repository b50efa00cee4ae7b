/*
 * Defines a login window that hosts browser views: it can be sized, captioned, made transparent,
 * centered, shown and closed, with browser views added or removed, and it raises load, closing and
 * load-failure events.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace weldaVo.Work.ADFS
{
    public interface IViewOAuth2LoginForm
    {
        string FormCaption { get; set; }
        bool Transparent { get; set; }
        Size ViewClientSize { get; set; }
        Size ViewSize { get; set; }

        void CloseView();
        void InitView();
        void ActivateView();
        void AddWebBrowser(IDotNetBrowserView browser);
        void RemoveWebBrowser(IDotNetBrowserView browser);

        void CenterToDisplay();

        event EventHandler ViewLoad;
        /// <summary>
        /// Handlers receive FormClosingEventArgs, so they can set Cancel to keep the view open.
        /// </summary>
        event FormClosingEventHandler ViewClosing;
        event EventHandler ViewLoadFailed;
    }
}
