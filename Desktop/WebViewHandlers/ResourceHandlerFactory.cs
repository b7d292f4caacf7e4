/*
 * Chooses how the browser loads each request. Cached blob files, cached CDN files, element
 * resources and element API stylesheets are served from disk, and element frames get generated
 * HTML with their own Content-Security-Policy. Returning null leaves the request to the network. A
 * blob or CDN file that is not cached starts a background download so that later requests can use
 * the cache.
 */
using CefSharp;
using System.Web;
using System;
using System.Collections.Generic;
using System.IO;
using Desktop;
using System.Linq;

namespace Desktop.WebViewHandlers {
  internal class ResourceHandlerFactory : IResourceHandlerFactory {
    private readonly Syncer _syncer;

    public ResourceHandlerFactory(Syncer syncer) {
      _syncer = syncer;
      // Creates the per-user temp folder before any handler is requested.
      string tempFolderPath = IoUtils.GetTempFolderPath(syncer.User.UserId);
      if (!Directory.Exists(tempFolderPath)) {
        Directory.CreateDirectory(tempFolderPath);
      }
    }

    /// <summary>
    /// Always true, so CEF asks GetResourceHandler about every request.
    /// </summary>
    public bool HasHandlers {
      get { return true; }
    }

    /// <summary>
    /// Registrations are ignored; handlers are chosen only by URL in GetResourceHandler.
    /// </summary>
    public void RegisterHandler(string url, ResourceHandler handler) {
    }

    public void UnregisterHandler(string url) {
    }

    private bool IsEmbeddedElementResourceRequest(IRequest request) {
      // Segments[0] is the root slash, so element/ at index 2 needs one segment before it. A path
      // such as /x/element/resource/u/t/a.css has 7 segments and gives user u, token t and path
      // a.css.
      var uri = new Uri(request.Url);
      // Element resource URLs are in the form of:
      // https://SYNC/element/resource/<userid>/<token>/<path-components...>
      return Host.IsElementsUrl(request.Url) && uri.Segments.Length >= 7
          && uri.Segments[2] == "element/" && uri.Segments[3] == "resource/";
    }

    private bool IsEmbeddedElementsApiRequest(IRequest request) {
      // Needs exactly five segments, as in /x/element/api/qcss.css, so the last segment is a
      // single file name.
      var uri = new Uri(request.Url);
      // Element API URLs are in the form of:
      // https://SYNC/element/api/qcss.css
      return Host.IsWebUrl(request.Url) && uri.Segments.Length == 5
          && uri.Segments[2] == "element/" && uri.Segments[3] == "api/";
    }

    public static bool IsElementFrameRequest(IRequest request) {
      // Needs four segments, as in /x/element/frame, with frame last and no trailing slash.
      var uri = new Uri(request.Url);
      // Element iframe URLs are in the form of:
      // https://SYNC/element/frame
      return Host.IsElementsUrl(request.Url) && uri.Segments.Length == 4
          && uri.Segments[2] == "element/" && uri.Segments[3] == "frame";
    }

    public IResourceHandler GetResourceHandler(IWebBrowser browserControl, IBrowser browser,
        IFrame frame, IRequest request) {
      // The blob and CDN branches return a file handler only when the file is cached. When it is
      // not cached, the download starts and this request falls through to the network.
      if (Host.IsApiBlobUrl(request.Url)) {
        var filePath = BlobDownloader.GetInstance(_syncer).GetFilePath(request.Url);
        FileInfo file = new FileInfo(filePath);
        if (file.Exists) {
          return ResourceHandler.FromFileName(filePath);
        } else {
          BlobDownloader.GetInstance(_syncer).DownloadFileAsync(request.Url, null);
        }
      } else if (Host.IsCdnUrl(request.Url)) {
        var filePath = CdnDownloader.GetInstance().GetFilePath(request.Url);
        FileInfo file = new FileInfo(filePath);
        if (file.Exists) {
          return ResourceHandler.FromFileName(filePath);
        } else {
          CdnDownloader.GetInstance().DownloadFileAsync(request.Url, null);
        }
      } else if (IsEmbeddedElementResourceRequest(request)) {
        var uri = new Uri(request.Url);
        // Element resource URLs are in the form of:
        // https://SYNC/element/resource/<userid>/<token>/<path-components...>
        var userId = uri.Segments[4].TrimEnd('/');
        var token = uri.Segments[5].TrimEnd('/');
        // The remaining segments keep their slashes, so joining them restores the relative path:
        // a/ and b.css become a/b.css.
        var path = String.Join("", uri.Segments.Skip(6));
        var filePath = _syncer.GetElementResourceFilePath(userId, token, path);
        // An empty path means the syncer has no file for this user and token.
        if (filePath.Length > 0) {
          // We got here because the resource has been downloaded.
          FileInfo file = new FileInfo(filePath);
          if (file.Exists) {
            var fullPath = Path.GetFullPath(filePath);
            // The resolved path must stay inside the element resources directory, so .. segments
            // cannot reach other files.
            Check.True(fullPath.StartsWith(_syncer.GetElementResourcesDirectory()));
            var handler = ResourceHandler.FromFileName(filePath);
            // Served as CSS whatever the file's extension.
            handler.MimeType = "text/css";
            return handler;
          }
        }
        Logging.Warn("Unexpected request for missing resource: " + request.Url);
      } else if (IsEmbeddedElementsApiRequest(request)) {
        var uri = new Uri(request.Url);
        // Element API URLs are in the form of:
        // https://SYNC/element/api/qcss.css
        var path = uri.Segments[4];
        // The file name is joined to the embedded web folder, resolved, and then required to stay
        // inside that folder.
        var fullPath = Path.GetFullPath(Path.Combine(Host.EmbeddedWebDir, path));
        Check.True(fullPath.StartsWith(Host.EmbeddedWebDir));
        FileInfo file = new FileInfo(fullPath);
        if (file.Exists) {
          var handler = ResourceHandler.FromFileName(fullPath);
          handler.MimeType = "text/css";
          return handler;
        }
        Logging.Warn("Unexpected request for missing API: " + request.Url);
      } else if (IsElementFrameRequest(request)) {
        // Element iframe URLs require additional parameters passed through the query.
        var uri = new Uri(request.Url);
        var parameters = HttpUtility.ParseQueryString(uri.Query);
        var options = new Dictionary<string, string>();
        // Query values that are missing become null entries in options.
        options["element_config_id"] = parameters["element_config_id"];
        options["dev_resources"] = parameters["dev_resources"];
        options["elements_js_url"] = Host.ElementsJsUrl;
        // Compared with the exact string True, as written by bool.ToString.
        if (parameters["retina"] == "True") {
          options["elements_css_url"] = Host.ElementsCssRetinaUrl;
        } else {
          options["elements_css_url"] = Host.ElementsCssUrl;
        }
        options["cdn_base_url"] = Host.CdnBaseUrl;
        // Pass the WebView origin into the element frame.
        var baseHref = String.Format("{0}://{1}",  uri.Scheme, uri.Host);
        // The Uri built without a port gets the scheme's default port, so a port is appended only
        // when it differs: https on 8443 gives :8443, while https on 443 adds nothing.
        if (uri.Port != new Uri(baseHref).Port) {
          baseHref += ":" + uri.Port;
        }
        options["base_href"] = baseHref;
        // The web and API base URLs are passed to the frame as a comma-separated list.
        options["extra_domains"] = String.Join(",", new String[] {
          Host.WebBaseUrl, Host.ApiBaseUrl });
        // Item1 is the frame's HTML and Item2 is its Content-Security-Policy header value.
        var elementFrame = _syncer.GetElementFrame(options);
        var handler = ResourceHandler.FromString(elementFrame.Item1);
        handler.Headers["Content-Security-Policy"] = elementFrame.Item2;
        return handler;
      } else if (Host.IsElementsUrl(request.Url)) {
        // Other elements-host URLs are logged and left to the network.
        Logging.Warn("Unexpected elements host request: " + request.Url);
      }
      return null;
    }
  }
}
