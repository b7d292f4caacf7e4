/*
 * Replaces the CefSharp.WinForms library (ChromiumWebBrowser): a PLAIN STAND-IN, not rebuilt; it
 * draws and runs nothing. The control reports itself initialized once its handle exists and then
 * loads its address. A load runs the handlers the program registered, in the browser's order:
 * OnBeforeBrowse, OnBeforeResourceLoad, then the resource handler factory, and ends with
 * FrameLoadEnd, or LoadError (Aborted) when a handler cancels. Script, editing, spelling and
 * dev-tools calls do nothing; scripts complete with success and the zoom level is kept.
 */
using System;
using System.Collections.Specialized;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        private string _address;
        private double _zoomLevel;

        public ChromiumWebBrowser(string address)
        {
            _address = address;
        }

        public event EventHandler<LoadErrorEventArgs> LoadError;
        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;
        public event EventHandler<IsBrowserInitializedChangedEventArgs> IsBrowserInitializedChanged;

        public IRequestHandler RequestHandler { get; set; }
        public ILifeSpanHandler LifeSpanHandler { get; set; }
        public IContextMenuHandler MenuHandler { get; set; }
        public IKeyboardHandler KeyboardHandler { get; set; }
        public IResourceHandlerFactory ResourceHandlerFactory { get; set; }
        public bool IsBrowserInitialized { get; private set; }

        /// <summary>
        /// Initializes the browser once, when the handle is first created, and loads the address.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (IsBrowserInitialized)
            {
                return;
            }
            IsBrowserInitialized = true;
            IsBrowserInitializedChanged?.Invoke(this, new IsBrowserInitializedChangedEventArgs());
            if (_address != null)
            {
                Navigate(_address);
            }
        }

        /// <summary>
        /// Before the browser is initialized the URL is only kept, and it loads on initialization.
        /// </summary>
        public void Load(string url)
        {
            _address = url;
            if (IsBrowserInitialized)
            {
                Navigate(url);
            }
        }

        public void Reload(bool ignoreCache)
        {
            if (_address != null)
            {
                Load(_address);
            }
        }

        private void Navigate(string url)
        {
            var request = new Request { Url = url, Method = "GET", Headers = new NameValueCollection() };
            bool cancelled = RequestHandler != null &&
                (RequestHandler.OnBeforeBrowse(this, null, null, request, false) ||
                RequestHandler.OnBeforeResourceLoad(this, null, null, request, null) == CefReturnValue.Cancel);
            if (cancelled)
            {
                LoadError?.Invoke(this, new LoadErrorEventArgs(CefErrorCode.Aborted, "ERR_ABORTED", request.Url));
                return;
            }
            if (ResourceHandlerFactory != null && ResourceHandlerFactory.HasHandlers)
            {
                ResourceHandlerFactory.GetResourceHandler(this, null, null, request);
            }
            FrameLoadEnd?.Invoke(this, new FrameLoadEndEventArgs());
        }

        public Task<JavascriptResponse> EvaluateScriptAsync(string script)
        {
            return Task.FromResult(new JavascriptResponse { Success = true });
        }

        public void SetZoomLevel(double zoomLevel)
        {
            _zoomLevel = zoomLevel;
        }

        public Task<double> GetZoomLevelAsync()
        {
            return Task.FromResult(_zoomLevel);
        }

        public void SetAsPopup() { }
        public void RegisterAsyncJsObject(string name, object objectToBind, bool camelCaseJavascriptNames) { }
        public void ExecuteScriptAsync(string script) { }
        public void AddWordToDictionary(string word) { }
        public void ReplaceMisspelling(string word) { }
        public void Cut() { }
        public void Copy() { }
        public void Paste() { }
        public void SelectAll() { }
        public void ShowDevTools() { }
    }
}
