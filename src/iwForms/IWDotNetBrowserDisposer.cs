/*
 * A disposable, startable and stoppable queue that accepts browsers through Enqueue.
 */
using System;

namespace iwForms
{
  public interface IWDotNetBrowserDisposer: IDisposable
  {
    void Start();
    void Stop();
    void Enqueue(IWDotNetBrowser browser);
    bool Running
    {
      get;
    }
  }
}
