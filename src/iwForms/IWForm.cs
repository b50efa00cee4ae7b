/*
 * A disposable form contract. It carries an opaque token and a server list, which can be set
 * together through SetBaseParameters, and it answers whether form reuse is supported.
 */
using weldaVo.IWInterfaces;
using System;

namespace iwForms
{
  public interface IWForm : IDisposable
  {
    void SetToken(object Token);
    object Token
    {
      get;
    }

    IWFormServerList ServerList
    {
      get; set;
    }
    void SetBaseParameters(string baseUrl, object token, IWFormServerList list);
    bool IsFormReuseSupported();
  }
}
