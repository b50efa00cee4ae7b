/*
 * A COM-visible dual interface that exposes a logger, string input parameters, object output
 * parameters, and Close and Reset operations.
 */
using System;
using System.Runtime.InteropServices;

namespace iwForms
{
  [ComVisible(true)]
  [Guid("FE263D19-850E-4F89-89DA-D80CAEEA6748")]
  [InterfaceType(ComInterfaceType.InterfaceIsDual)]
  public interface IObjectForScripting
  {
    ILogger Logger();
    String InputParameters { get; set; }
    object OutputParameters { get; set; }
    void Close();
    void Reset();
  }
}
