/*
 * Wraps a DotNetBrowser JSValue behind IfIWorkJSValue and converts it to the wrapped object or
 * function types through their CreateInstance factories. These three wrappers form the path from
 * raw browser values to the interfaces. CreateInstance returns null for a null value.
 */
using DotNetBrowser;
using weldaVo.IWInterfaces;
using System;
using System.Diagnostics.CodeAnalysis;

namespace iwForms
{
    [ExcludeFromCodeCoverage]
    public class IWorkJSValue : IfIWorkJSValue
    {
        #region Constructors

        private IWorkJSValue(JSValue o)
        {
            JSValue = o;
        }

        #endregion

        private JSValue JSValue { get; set; }
        public JSValue Object
        {
            get
            {
                return JSValue;
            }
        }

        /// <summary>
        /// The converted value is wrapped as it comes back from DotNetBrowser, and null stays null;
        /// call IsFunction first when a function is expected.
        /// </summary>
        public IfIWorkJSObject AsObject()
        {
            return IWorkJSObject.CreateInstance(JSValue.AsObject());
        }

        public IfIWorkJSFunction AsFunction()
        {
            return IWorkJSFunction.CreateInstance(JSValue.AsFunction());
        }

        public bool IsFunction()
        {
            return JSValue.IsFunction();
        }

        public bool IsUndefined()
        {
            return JSValue.IsUndefined();
        }

        public static Func<JSValue, IfIWorkJSValue> CreateInstance = o =>
        {
            if (o != null)
            {
                return new IWorkJSValue(o);
            }

            return null;
        };
    }
}
