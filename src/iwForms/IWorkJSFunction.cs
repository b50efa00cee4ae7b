/*
 * Wraps a DotNetBrowser JSFunction behind IfIWorkJSFunction, so callers invoke script functions
 * through the interface. Instances come only from CreateInstance, which maps null to null.
 */
using DotNetBrowser;
using weldaVo.IWInterfaces;
using System;
using System.Diagnostics.CodeAnalysis;

namespace iwForms
{
    [ExcludeFromCodeCoverage]
    public class IWorkJSFunction : IfIWorkJSFunction
    {
        #region Constructors

        private IWorkJSFunction(JSFunction o)
        {
            JSFunction = o;
        }

        #endregion

        private JSFunction JSFunction { get; set; }
        public JSFunction Object
        {
            get
            {
                return JSFunction;
            }
        }

        /// <summary>
        /// Passes the wrapped JSObject of instance as the receiver of the call, so instance must
        /// not be null.
        /// </summary>
        public void Invoke(IfIWorkJSObject instance, params object[] args)
        {
            JSFunction.Invoke(instance.Object, args);
        }

        /// <summary>
        /// A public static field, so it can be reassigned to supply another implementation.
        /// </summary>
        public static Func<JSFunction, IfIWorkJSFunction> CreateInstance = o =>
        {
            if (o != null)
            {
                return new IWorkJSFunction(o);
            }

            return null;
        };
    }
}
