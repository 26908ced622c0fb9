using System;
using System.Collections.Specialized;
using System.Web;
using NLog;

namespace Brirotro.TelneVia.Custom.Helpers
{
  /// <summary>
  /// Defines some extensions for the <see cref="System.Uri"/>-class.
  /// </summary>
  public static class UriExtensions
  {
    private static readonly NLog.Logger _logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Creates a new <see cref="Uri"/> object by adding the given parameter and value.
    /// </summary>
    /// <param name="url">The Uri object to extend.</param>
    /// <param name="paramName">The name of the parameter to add.</param>
    /// <param name="paramValue">The value of the parameter to add.</param>
    /// <returns>A new Uri object with the added parameters.</returns>
    public static Uri AddParameter(this Uri url, string paramName, string paramValue)
    {
      _logger.Trace("Adding parameters to given URI...");
      _logger.Trace("Parameter name - value: " + paramName + " - " + paramValue);
      UriBuilder uriBuilder = new UriBuilder(url.OriginalString);
      NameValueCollection nameValueCollection = HttpUtility.ParseQueryString(uriBuilder.Query);
      nameValueCollection[paramName] = paramValue;
      uriBuilder.Query = nameValueCollection.ToString();
      return uriBuilder.Uri;
    }

    /// <summary>
    /// Creates a new <see cref="Uri"/> with an appended path.
    /// </summary>
    /// <param name="uri">The Uri to use.</param>
    /// <param name="relativePath">The path to add.</param>
    /// <returns>A new <see cref="Uri"/> with the appended path.</returns>
    public static Uri Append(this Uri uri, string relativePath)
    {
      _logger.Trace("Adding path to URI (" + relativePath + ")...");
      Uri baseUri = uri.AbsoluteUri.EndsWith("/") ? uri : new Uri(uri.AbsoluteUri + "/");
      string relativeUri = relativePath.StartsWith("/") ? relativePath.Substring(1) : relativePath;
      return new Uri(baseUri, relativeUri);
    }
  }
}
