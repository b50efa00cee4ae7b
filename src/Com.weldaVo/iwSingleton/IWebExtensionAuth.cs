/*
 * A COM-imported interface. It has two write-only BSTR string properties and an Execute method
 * that takes a calling process id and returns a BSTR string.
 */
using System;
using System.Runtime.InteropServices;

namespace Com.weldaVo.iwSingleton
{
    [ComImport()]
    [Guid("0D926E94-3C68-44FF-8F9D-C807AE4081A5")]
    public interface IWebExtensionAuth
    {
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string Execute([In] Int32 callingProcId);
        [DispId(2)]
        string RequestUrl { [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(3)]
        string AppCookie { [param: In, MarshalAs(UnmanagedType.BStr)] set; }
    }
}
