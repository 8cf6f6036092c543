using System;
using System.Collections.Generic;

using BestHTTP.Authentication;

#if NETFX_CORE
using Windows.Networking.Sockets;
using Windows.Storage.Streams;
#endif

namespace BestHTTP
{
    /// <summary>
    /// Enumeration action callback for headers.
    /// </summary>
    public delegate void OnHeaderEnumerationDelegate(string header, List<string> values);

    /// <summary>
    /// A delegate representing a request's finished callback.
    /// </summary>
    public delegate void OnRequestFinishedDelegate(/*the original request*/HTTPRequest originalRequest, /*new response*/HTTPResponse response);
    
    /// <summary>
    /// A delegate representing a download progress callback.
    /// </summary>
    public delegate void OnDownloadProgressDelegate(/*the original request*/HTTPRequest originalRequest, /*downloaded*/ int downloaded, /*downloaded of total*/ int downloadLength);
    
    /// <summary>
    /// A delegate representing a upload progress callback.
    /// </summary>
    public delegate void OnUploadProgressDelegate(/*the original request*/HTTPRequest originalRequest, /*uploaded*/ long uploaded, /*uploaded of total*/ long uploadLength);

    /// <summary>
    /// A delegate used to determine wether a redirect should be followed or not.
    /// </summary>
    public delegate bool OnBeforeRedirectionDelegate(/*original request*/HTTPRequest originalRequest, /*response of the request*/HTTPResponse response, /*where do we want to go*/Uri redirectUri);

    /// <summary>
    /// A delegate called right before processing the request.
    /// </summary>
    public delegate void OnBeforeHeaderSendDelegate(HTTPRequest req);
}
