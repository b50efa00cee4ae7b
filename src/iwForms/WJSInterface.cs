/*
 * Three wrappers over DotNetBrowser script values. A value can be tested for being a function or
 * undefined and turned into an object or function wrapper. Objects get and set properties, and
 * functions are invoked against an object instance.
 */
using DotNetBrowser;

namespace iwForms
{
  public interface IfIWorkJSFunction
  {
    JSFunction Object
    {
      get;
    }

    void Invoke(IfIWorkJSObject instance, params object[] args);
  }

  public interface IfIWorkJSObject
  {
    JSObject Object
    {
      get;
    }

    IfIWorkJSValue GetProperty(string name);

    bool SetProperty(string name, object value);
  }

  public interface IfIWorkJSValue
  {
    JSValue Object
    {
      get;
    }

    IfIWorkJSObject AsObject();
    IfIWorkJSFunction AsFunction();
    bool IsFunction();
    bool IsUndefined();
  }
}
