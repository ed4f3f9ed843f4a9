// Part of the plain stand-in of the Windows Runtime: Windows.Web.
using System;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Web
{
    /// <summary>Gives a web view the content of the URIs of a local stream (NavigateToLocalStreamUri).</summary>
    public interface IUriToStreamResolver
    {
        IAsyncOperation<IInputStream> UriToStreamAsync(Uri uri);
    }

    public enum WebErrorStatus { Unknown = 0, CannotConnect = 14, UnexpectedStatusCode = 18, NotFound = 404 }
}
