// A stand-in for the DotNetBrowser renderer, written for this project: the custom-scheme handler
// contract iwForms implements.
using System.Net;

namespace DotNetBrowser.Protocols
{
    public interface IProtocolHandler
    {
        IUrlResponse Handle(IUrlRequest request);
    }

    public interface IUrlRequest
    {
        string Url { get; }
    }

    public interface IUrlResponse
    {
    }

    public class UrlResponse : IUrlResponse
    {
        public UrlResponse(byte[] data, HttpStatusCode status) { Data = data; Status = status; }
        internal byte[] Data { get; }
        internal HttpStatusCode Status { get; }
    }
}
