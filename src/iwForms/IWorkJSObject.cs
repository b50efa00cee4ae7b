/*
 * Wraps a DotNetBrowser JSObject behind IfIWorkJSObject. Property reads come back wrapped as
 * IfIWorkJSValue, and property writes go straight through. Instances come only from
 * CreateInstance, which returns null for a null object.
 */
using DotNetBrowser;
using weldaVo.IWInterfaces;
using System;
using System.Diagnostics.CodeAnalysis;

namespace iwForms
{
    [ExcludeFromCodeCoverage]
    public class IWorkJSObject : IfIWorkJSObject
    {
        #region Constructors

        private IWorkJSObject(JSObject o)
        {
            JSObject = o;
        }

        #endregion

        private JSObject JSObject { get; set; }
        public JSObject Object
        {
            get
            {
                return JSObject;
            }
        }

        /// <summary>
        /// The raw JSValue is wrapped through IWorkJSValue.CreateInstance, so a null result stays
        /// null.
        /// </summary>
        public IfIWorkJSValue GetProperty(string name)
        {
            return IWorkJSValue.CreateInstance(JSObject.GetProperty(name));
        }

        /// <summary>
        /// Returns the browser's own success flag for the assignment.
        /// </summary>
        public bool SetProperty(string name, object value)
        {
            return JSObject.SetProperty(name, value);
        }

        public static Func<JSObject, IfIWorkJSObject> CreateInstance = o =>
        {
            if (o != null)
            {
                return new IWorkJSObject(o);
            }

            return null;
        };
    }
}
