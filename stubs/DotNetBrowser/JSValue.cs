// A stand-in for the DotNetBrowser renderer, written for this project: script values. No script
// runs, so evaluation gives Undefined; objects keep the properties set on them.
using System.Collections.Generic;

namespace DotNetBrowser
{
    public class JSValue
    {
        public static readonly JSValue Undefined = new JSValue(null);

        internal JSValue(object value) { Value = value; }

        internal object Value { get; }

        public static JSValue Create(string value) => new JSValue(value);

        public bool IsUndefined() => ReferenceEquals(this, Undefined);
        public bool IsFunction() => this is JSFunction;
        public JSObject AsObject() => this as JSObject;
        public JSFunction AsFunction() => this as JSFunction;
    }

    public class JSObject : JSValue
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        internal JSObject() : base(null) { }

        public JSValue GetProperty(string name)
        {
            if (name == null || !_properties.TryGetValue(name, out var value)) return Undefined;
            return value as JSValue ?? new JSValue(value);
        }

        public bool SetProperty(string name, object value)
        {
            if (name == null) return false;
            _properties[name] = value;
            return true;
        }
    }

    public class JSFunction : JSObject
    {
        internal JSFunction() { }

        /// <summary>
        /// Always returns Undefined without running anything; the library calls the script
        /// function.
        /// </summary>
        public JSValue Invoke(JSObject instance, params object[] args) => Undefined;
    }
}
