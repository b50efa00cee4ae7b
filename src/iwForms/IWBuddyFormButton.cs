/*
 * Contract for a button window shown for an owner. It has an icon and tooltip text and raises a
 * click event.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace iwForms
{
  public interface IWBuddyFormButton
  {
    Icon ButtonImage
    {
      get;
      set;
    }

    string ButtonToolTipText
    {
      get;
      set;
    }

    void Show(IWin32Window owner);

    event EventHandler ButtonClicked;
  }
}
