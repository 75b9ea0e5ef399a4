/*
 * Shows ScanData documents in a pooled WebView2 control. Displayable types are written into a
 * shared cache folder and opened by file URL, and other types get a page offering to open them
 * externally. A static constructor empties that cache folder, picks a bundled Edge runtime folder
 * when one exists and creates the pool; each instance leases a WebView2 on Loaded and returns it
 * on Unloaded. Document changes, ScanData property changes and the Loaded handler all lead into
 * ShowDocument, and a one-shot flag lets through only the navigations the Show methods announce.
 * Screenshots run on worker threads that hop to the dispatcher for each WebView2 call and store
 * the PNG bytes in Thumb.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using Polly;
using ScanDAL;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using CreationProperties = Microsoft.Web.WebView2.Wpf.CoreWebView2CreationProperties;


namespace BelveDex
{
    /// <summary>
    /// Interaktionslogik für WebView2Viewer.xaml
    /// </summary>
    public partial class WebView2Viewer : UserControl
    {
        #region Constants
        /// <summary>
        /// Bundled Edge runtime folders, checked in the static constructor; when both exist the
        /// local one wins.
        /// </summary>
        public const string EDGE_BIN_GLOBAL_DIR = @"C:\ProgramData\BralaVik\TORVANOR\Edge";
        /// <summary>
        /// Relative path, so it is resolved against the process's current directory, not the
        /// executable's folder.
        /// </summary>
        public const string EDGE_BIN_LOCAL_DIR = @".\Edge";
        /// <summary>
        /// Relative to roaming AppData; used as the WebView2 user data folder.
        /// </summary>
        public const string EDGE_SETTINGS_DIR_APPDATA = @"BralaVik\TORVANOR\Edge";
        /// <summary>
        /// Relative to roaming AppData; holds the files written for display and is emptied of files
        /// when the type is first used.
        /// </summary>
        public const string EDGE_CACHE_DIR_APPDATA = @"BralaVik\TORVANOR\Cache";
        #endregion

        #region Static Fields

        /// <summary>
        /// Set by the static logger's error callback once a WebView2RuntimeNotFoundException is
        /// logged; nothing here resets it.
        /// </summary>
        public static bool IsDamaged { get; private set; } = false;


        private static readonly string _edgeCachePath;
        /// <summary>
        /// Stays null when neither bundled folder exists, leaving BrowserExecutableFolder unset so
        /// WebView2 uses the runtime installed on the machine.
        /// </summary>
        private static readonly string _edgeCurrPath;
        private static readonly WebView2Pool _webView2Pool;
        private readonly FileSystemWatcherWeak _watcher;
        private readonly string _openExternPage;

        /// <summary>
        /// HTML shown for an empty document, chosen by SetDefaultPage.
        /// </summary>
        private string _defaultPage;

        /// <summary>
        /// Cache file name of the file now shown, or null; the watcher handler ignores changes to
        /// any other name.
        /// </summary>
        private string _currentDocumentName;
        private Polly.Retry.RetryPolicy _readFilePolicy;
        /// <summary>
        /// Last document shown through the open-extern page; MessageReceived writes its ImageBytes
        /// when asked to open externally.
        /// </summary>
        private ScanData _currentScanData;

        private Microsoft.Web.WebView2.Wpf.WebView2 webView;
        /// <summary>
        /// Pool lease behind webView, handed back in the Unloaded handler.
        /// </summary>
        private WebView2Pool.Token webViewToken;
        private static LoggerWrapper _logger = null;
        #endregion


        /// <summary>
        /// True from NavigationStarting until NavigationCompleted; TakeWebScreenshot uses it to
        /// defer the capture.
        /// </summary>
        private bool _IsNavigating = false;

        #region Constructors
        static WebView2Viewer()
        {
            // The second callback handles errors: besides logging, it flags IsDamaged when the
            // WebView2 runtime could not be found.
            _logger = new LoggerWrapper(
                (log) => DAL.Logging.WriteMessage(nameof(WebView2Viewer), log),
                (log) =>
                {
                    DAL.Logging.WriteError(log);
                    if (log is Microsoft.Web.WebView2.Core.WebView2RuntimeNotFoundException)
                        IsDamaged = true;
                });

            _edgeCachePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), EDGE_CACHE_DIR_APPDATA);
            // Only top-level files are deleted; a file that cannot be deleted, for example one
            // still in use, is skipped so startup continues.
            if (Directory.Exists(_edgeCachePath))
            {
                foreach (string file in Directory.GetFiles(_edgeCachePath))
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch
                    { }
                }
            }
            else
                Directory.CreateDirectory(_edgeCachePath);

            if (Directory.Exists(EDGE_BIN_LOCAL_DIR))
            {
                _edgeCurrPath = EDGE_BIN_LOCAL_DIR;
                _logger.LogInformation("Edge-Installation in HD-Unterverzeichnis gefunden. Verwende Edge-Installation in: .\\Edge");
            }
            else if (Directory.Exists(EDGE_BIN_GLOBAL_DIR))
            {
                _edgeCurrPath = EDGE_BIN_GLOBAL_DIR;
                _logger.LogInformation("Edge-Installation in globalem HD-Verzeichnis gefunden. Verwende Edge-Installation in: C:\\ProgramData\\BralaVik\\TORVANOR\\Edge");
            }
            else
                _logger.LogWarning("Keine eigene Edge-Installation gefunden. Verwende reguläre Edge-Installation des Clients.");

            // WebView2 profile data goes under roaming AppData.
            CreationProperties cp = new CreationProperties
            {
                BrowserExecutableFolder = _edgeCurrPath,
                UserDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), EDGE_SETTINGS_DIR_APPDATA)
            };

            // Every instance shares this pool, built with these creation properties and
            // InitializeCoreWebView2Async.
            _webView2Pool = new WebView2Pool(_logger, cp, InitializeCoreWebView2Async);
        }

        /// <summary>
        /// Reads wv.CoreWebView2 directly, so it needs a WebView2 whose core has already been
        /// created or it throws a NullReferenceException.
        /// </summary>
        internal static async Task InitializeCoreWebView2Async(Microsoft.Web.WebView2.Wpf.WebView2 wv)
        {
            // Each new document posts its own URL to the host, where MessageReceived receives it
            // if attached.
            await wv.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync("window.chrome.webview.postMessage(window.document.URL);");
            // Messages posted by the host are shown with alert, which the settings below turn into
            // ScriptDialogOpening events.
            await wv.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync("window.chrome.webview.addEventListener('message', event => alert(event.data));");
            var settings = wv.CoreWebView2.Settings;
            settings.AreDevToolsEnabled = false;
            settings.IsStatusBarEnabled = false;
            settings.IsZoomControlEnabled = false;
            // With default dialogs off, alert, confirm and prompt raise ScriptDialogOpening, which
            // goes to the empty handler added next.
            settings.AreDefaultScriptDialogsEnabled = false;
            WeakEventManager<CoreWebView2, CoreWebView2ScriptDialogOpeningEventArgs>.AddHandler(wv.CoreWebView2, "ScriptDialogOpening", CoreWebView2_ScriptDialogOpening);
        }


        #region Dependency-Properties
        /// <summary>
        /// Changing Document calls DocumentPropertyChanged, which shows the new value.
        /// </summary>
        public static readonly DependencyProperty DocumentProperty =
            DependencyProperty.Register("Document", typeof(ScanData), typeof(WebView2Viewer),
            new PropertyMetadata((ScanData)null, DocumentPropertyChanged));

        public static readonly DependencyProperty ErrorTextProperty =
            DependencyProperty.Register("ErrorText", typeof(string), typeof(WebView2Viewer),
            new PropertyMetadata(""));

        public string ErrorText
        {
            get
            {
                return (string)GetValue(ErrorTextProperty);
            }
            set
            {
                SetValue(ErrorTextProperty, value);
            }
        }
        /// <summary>
        /// Returns true when a capture was started or deferred and false when no CoreWebView2
        /// exists yet. The PNG bytes reach Thumb later, from a worker thread, so true does not mean
        /// Thumb is filled.
        /// </summary>
        public bool TakeWebScreenshot(bool currentControlClipOnly = false)
        {
            if (webView?.CoreWebView2 != null)
            {
                if (this._IsNavigating)
                {
                    // During a navigation the capture waits for NavigationCompleted;
                    // MakeScreenshotImpl unsubscribes this handler again, so it acts once.
                    webView.CoreWebView2.NavigationCompleted += CoreWebView2_NavigationCompleted_Screenshot;
                }
                else
                {
                    MakeScreenshotImpl();
                }
                return true;
            }
            return false;

        }

        private void CoreWebView2_NavigationCompleted_Screenshot(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            MakeScreenshotImpl();
        }

        private void MakeScreenshotImpl()
        {
            if (webView?.CoreWebView2 == null)
                return;

            // Removes the one-shot handler added by TakeWebScreenshot; has no effect when it was
            // not added.
            webView.CoreWebView2.NavigationCompleted -= CoreWebView2_NavigationCompleted_Screenshot;

            // A worker thread keeps the delay and the task waits off the UI thread, while every
            // WebView2 call goes back through Dispatcher.Invoke.
            Thread thread = new Thread(new ThreadStart(delegate
            {
                // Waits two seconds before measuring the page.
                Thread.Sleep(2000);

                Task<string> js_res = null;
                Dispatcher.Invoke(() =>
                {
                    // The control may have been unloaded during the delay; js_res then stays null
                    // and the thread ends.
                    if (webView?.CoreWebView2 == null)
                        return;
                    // The script returns the scroll sizes of body and documentElement plus the
                    // window's inner height; ExecuteScriptAsync hands the result back as a JSON
                    // string.
                    js_res = webView.CoreWebView2.ExecuteScriptAsync("var v = {\"w\":document.body.scrollWidth, \"w1\":document.documentElement.scrollWidth,\r\n                                                                   \"h\":document.body.scrollHeight, \"h1\":document.documentElement.scrollHeight,                                    \"ih\":window.innerHeight}; v;");
                });
                if (js_res == null)
                    return;
                // Blocks only the worker thread, so the UI thread stays free to complete the
                // script task.
                js_res.Wait();

                Size clipSize;
                Dispatcher.Invoke(() =>
                {
                    if (webView == null)
                        return;
                    Rootobject_Size size = null;
                    try
                    {
                        // A result that does not parse leaves size null, and the clip falls back
                        // to the control's RenderSize.
                        size = JsonConvert.DeserializeObject<Rootobject_Size>(js_res.Result);
                    }
                    catch { }
                    if (size != null)
                    {
                        // Example: w=800, w1=1024, h=3000, h1=2900, Width NaN (auto) and Height
                        // 600 give a 1024 x 3000 clip.
                        double w = Math.Max(size.w, size.w1);
                        double h = Math.Max(size.h, size.h1);
                        if (!double.IsNaN(webView.Width))
                            w = Math.Max(w, webView.Width);
                        if (!double.IsNaN(webView.Height))
                            h = Math.Max(h, webView.Height);
                        clipSize = new Size(w, h);
                    }
                    else
                    {
                        clipSize = webView.RenderSize;
                    }
                    // innerHeight is 0 when the page size could not be read.
                    GetWebBrowserBitmap(clipSize, size != null ? size.ih : 0);
                });
            }));

            thread.Start();
        }

        public byte[] Thumb { get; set; }

        /// <summary>
        /// Asks the DevTools protocol for a PNG screenshot; captureBeyondViewport takes in content
        /// outside the visible area and fromSurface captures from the rendered surface.
        /// </summary>
        private void GetWebBrowserBitmap(Size clipSize, double innerHeight)
        {
            Rootobject_clip data = new Rootobject_clip();
            data.x = 0; data.y = 0; data.width = clipSize.Width; data.height = clipSize.Height; data.scale = 1;

            rootobject_settings settings = new rootobject_settings();
            settings.format = "png";
            settings.fromSurface = true;
            settings.captureBeyondViewport = true;

            string serializedObject = JsonConvert.SerializeObject(settings);

            // Same pattern as MakeScreenshotImpl: the call starts on the UI thread and the worker
            // thread waits for its result.
            Thread thread = new Thread(new ThreadStart(delegate
            {
                Task<string> devData = null;
                Dispatcher.Invoke(() =>
                {
                    if (webView?.CoreWebView2 == null)
                        return;
                    devData = webView.CoreWebView2.CallDevToolsProtocolMethodAsync("Page.captureScreenshot", serializedObject);
                });
                if (devData == null)
                    return;
                devData.Wait();

                // The reply carries the image as base64 in its data field; the decoded PNG bytes
                // replace any earlier capture in Thumb.
                Rootobject_screenshot screenshot = JsonConvert.DeserializeObject<Rootobject_screenshot>(devData.Result);
                byte[] imgdata = Convert.FromBase64String(screenshot.data);

                using (MemoryStream ms = new MemoryStream(imgdata))
                {
                    this.Thumb = ms.ToArray();
                }
            }));
            thread.Start();
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Also called from OnInitialized with a null new value; senders other than WebView2Viewer
        /// are ignored.
        /// </summary>
        protected static void DocumentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is WebView2Viewer viewer)
            {
                viewer.ShowDocument(e.NewValue as ScanData);
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Takes effect the next time an empty document is shown; the current page is not reloaded.
        /// </summary>
        public void SetDefaultPage(bool documentsAllowed)
        {
            if (documentsAllowed)
                this._defaultPage = string.Intern(GetHtmlPage("DefaultPage"));
            else
                this._defaultPage = string.Intern(GetHtmlPage("DefaultNotAllowed"));
        }
        #endregion


        /// <summary>
        /// Starts true, so any navigation no Show method has announced is cancelled in
        /// CoreWebView2_NavigationStarting.
        /// </summary>
        private bool _cancelNavigation = true;
        public WebView2Viewer()
        {
            // The watcher's folder comes from _edgeCachePath, which the static constructor has
            // already set up.
            _watcher = new FileSystemWatcherWeak(this);
            InitializeComponent();
            SetDefaultPage(true);
            // Both pages come from embedded resources; a missing resource makes construction
            // throw.
            _openExternPage = string.Intern(GetHtmlPage("OpenExtern"));

            // Loaded can run more than once; each run leases a WebView2 from the pool and shows
            // the current Document.
            Loaded += async (s, e) =>
            {
                try
                {
                    // The pool gets three callbacks: one hides the control and makes it this
                    // control's content, one attaches the message and navigation handlers, and one
                    // detaches them.
                    webViewToken = await _webView2Pool.Get((wv) =>
                    {
                        wv.Visibility = Visibility.Hidden;
                        Content = wv;
                    }, (wv) =>
                    {

                        // Weak subscriptions keep the pooled CoreWebView2 from holding this viewer
                        // alive.
                        WeakEventManager<CoreWebView2, CoreWebView2WebMessageReceivedEventArgs>.AddHandler(
                            wv.CoreWebView2, "WebMessageReceived", MessageReceived);
                        WeakEventManager<CoreWebView2, CoreWebView2NavigationStartingEventArgs>.AddHandler(
                            wv.CoreWebView2, "NavigationStarting", CoreWebView2_NavigationStarting);
                        WeakEventManager<CoreWebView2, CoreWebView2NavigationCompletedEventArgs>.AddHandler(
                            wv.CoreWebView2, "NavigationCompleted", CoreWebView2_NavigationCompleted);
                        return Task.CompletedTask;
                    }, (wv) =>
                    {
                        WeakEventManager<CoreWebView2, CoreWebView2WebMessageReceivedEventArgs>.RemoveHandler(
                            wv.CoreWebView2, "WebMessageReceived", MessageReceived);
                        WeakEventManager<CoreWebView2, CoreWebView2NavigationStartingEventArgs>.RemoveHandler(
                            wv.CoreWebView2, "NavigationStarting", CoreWebView2_NavigationStarting);
                        WeakEventManager<CoreWebView2, CoreWebView2NavigationCompletedEventArgs>.RemoveHandler(
                            wv.CoreWebView2, "NavigationCompleted", CoreWebView2_NavigationCompleted);
                    });

                    webView = webViewToken.WebView;

                    // Document may have been set before the lease existed; ShowDocument returned
                    // early then because webView was null.
                    ShowDocument(this.Document);
                    // Made visible only after the first page has been requested.
                    webView.Visibility = Visibility.Visible;
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Fehler beim Initialisieren der WebView");
                    ErrorText = "Bei der Dokumentenanzeige tritt ein Problem auf.";
                    Content = null;
                }
            };

            // Clears webView first, so screenshot steps still running on worker threads find it
            // null, then returns the lease.
            Unloaded += (s, e) =>
            {
                webView = null;
                this.Content = null;
                _webView2Pool.Release(webViewToken);
            };
        }

        /// <summary>
        /// Opens the Windows "Open with" dialog for the file through rundll32; disposing the
        /// Process object right after Start leaves the started process running.
        /// </summary>
        private static void openWith(string file)
        {
            using (Process process = new Process())
            {
                process.StartInfo = new ProcessStartInfo("rundll32.exe")
                {
                    UseShellExecute=false,
                    RedirectStandardOutput = true,
                    Arguments = "shell32.dll ,OpenAs_RunDLL " + file
                };

                process.Start();
            }
        }

        /// <summary>
        /// Only messages containing openexternclicked act. ImageBytes, not ImageBytesDisplay, is
        /// written under a new GUID name in the temp folder, e.g. Typ "DOCX" gives
        /// &lt;temp&gt;\&lt;guid&gt;.docx; a null Typ gives no extension.
        /// </summary>
        private void MessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            string message = e.TryGetWebMessageAsString();
            if (!string.IsNullOrEmpty(message) && message.Contains("openexternclicked"))
            {
                ScanData scanData = _currentScanData;
                if (scanData != null)
                {
                    string path = Path.GetTempPath() + Guid.NewGuid().ToString();
                    if (scanData.Typ != null)
                        path = path + "." + scanData.Typ.ToLower();
                    try
                    {
                        File.WriteAllBytes(path, scanData.ImageBytes);
                        // Read-only, so the external program cannot save changes back into this
                        // temp copy.
                        File.SetAttributes(path, FileAttributes.ReadOnly);
                        openWith(path);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Fehler beim Öffnen der Datei.");
                    }
                }
            }
        }

        public ScanData Document
        {
            get { return (ScanData)GetValue(DocumentProperty); }
            set { SetValue(DocumentProperty, value); }
        }

        protected override void OnInitialized(EventArgs e)
        {
            try
            {
                base.OnInitialized(e);
                // In the designer, policy setup and display are skipped.
                if (DesignerProperties.GetIsInDesignMode(this))
                    return;

                // Retries an IOException five times, waiting 100, 200, 300, 400 and 500 ms (i is
                // the retry number), so a read gives up after about 1.5 s of waiting.
                _readFilePolicy = Policy.Handle<IOException>().WaitAndRetry(5, i => TimeSpan.FromMilliseconds(i * 100));
                // webView is still null here, since only the Loaded handler sets it, so
                // ShowDocument just logs its trace and returns.
                DocumentPropertyChanged(this, new DependencyPropertyChangedEventArgs(DocumentProperty, null, null));
            }
            catch (Exception)
            {
                ErrorText = "Bei der Dokumentenanzeige tritt ein Problem auf.";
            }
        }

        /// <summary>
        /// Static, so the weak subscription made for each WebView2 keeps no viewer instance alive.
        /// </summary>
        private static void CoreWebView2_ScriptDialogOpening(object sender, CoreWebView2ScriptDialogOpeningEventArgs e)
        {
        }

        /// <summary>
        /// Runs on Document changes, ImageBytesDisplay changes and Load; every exception is logged
        /// and swallowed here.
        /// </summary>
        private void ShowDocument(ScanData document)
        {
            try
            {
                _logger.LogTrace("DocumentPropertyChanged " + (document?.Filename ?? "-1"));
                if (webView == null)
                    return;
                if (document != null)
                {
                    StringBuilder logBuilder = new StringBuilder();
                    logBuilder.Append("ShowDocument: ");
                    logBuilder.Append("Dokument-Typ: ");
                    logBuilder.Append(document.Typ != null ? document.Typ : "NULL");
                    logBuilder.Append(" / Dokument-Filename: ");
                    logBuilder.Append(document.Filename != null ? document.Filename : "NULL");
                    _logger.LogDebug(logBuilder.ToString());
                }
                // Clearing the name and pausing the watcher first stops change events for the
                // previous file while the new document is chosen.
                _currentDocumentName = null;
                _watcher.EnableRaisingEvents = false;

                // A null document, null bytes and zero-length bytes all show the default page.
                if ((document?.ImageBytesDisplay?.Length ?? 0) == 0)
                {
                    ShowEmptyPage();
                }
                else
                {
                    // Typ is compared case-insensitively; a null Typ falls to the default branch
                    // and shows the open-extern page.
                    switch (document.Typ?.ToLower())
                    {
                        case "jpg":
                        case "jpeg":
                        case "png":
                        case "bmp":
                        case "gif":
                        case "pdf":
                        case "epdf":
                        case "txt":
                        case "bst":
                            ShowFile(document);
                            break;
                        default:
                            ShowOpenExtern(document);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Fehler beim Anzeigen des Dokuments.");
            }
        }

        private void ShowOpenExtern(ScanData scanData)
        {
            if (webView == null)
                throw new InvalidOperationException("webView is not ready.");
            // Lets the next NavigationStarting through; see CoreWebView2_NavigationStarting.
            _cancelNavigation = false;

            string strPage = _openExternPage;
            if (!string.IsNullOrEmpty(strPage))
            {
                webView.CoreWebView2.NavigateToString(strPage);
                // Stored only when the page is non-empty, so MessageReceived keeps using the
                // earlier document otherwise.
                _currentScanData = scanData;
            }
        }

        private void ShowEmptyPage()
        {
            if (webView == null)
                throw new InvalidOperationException("webView is not ready.");
            _cancelNavigation = false;

            if (!string.IsNullOrEmpty(_defaultPage))
            {
                webView.CoreWebView2.NavigateToString(_defaultPage);
            }
        }

        private void ShowFile(ScanData document)
        {
            if (webView == null)
                throw new InvalidOperationException("webView is not ready.");

            // Removing before adding keeps one subscription per document, even when the same
            // document is shown again.
            WeakEventManager<ScanData, PropertyChangedEventArgs>.RemoveHandler(document, "PropertyChanged", ImageBytesDisplayChanged);
            WeakEventManager<ScanData, PropertyChangedEventArgs>.AddHandler(document, "PropertyChanged", ImageBytesDisplayChanged);
            string hash;
            // The file name includes a content hash, so changed bytes get a new cache file while
            // identical bytes reuse the existing one.
            using (var sha1 = new SHA1CryptoServiceProvider())
            {
                hash = Convert.ToBase64String(sha1.ComputeHash(document.ImageBytesDisplay));
                // Base64 can contain '/', which a file name cannot; '+' and '=' are allowed and
                // left as they are.
                hash = hash.Replace("/", "_");
            }

            string extension = document.Typ.ToLower();
            if (extension == "epdf")
                extension = "pdf";

            string filename;
            // Examples: no Filename and Typ "EPDF" give Dokument_<16 hash chars>.pdf; Filename
            // "Scan1" and Typ "PNG" give Scan1_<8 hash chars>.png. A 20-byte SHA-1 encodes to 28
            // Base64 chars, so both substrings fit.
            if (document.Filename == null)
                filename = "Dokument_" + hash.Substring(0, 16) + "." + extension;
            else
                filename = document.Filename + "_" + hash.Substring(0, 8) + "." + extension;

            string fullPath = Path.Combine(_edgeCachePath, filename);
            // CreateNew throws if the file appears between this check and the open; that exception
            // ends in ShowDocument's catch.
            if (!File.Exists(fullPath))
            {
                using (FileStream stream = File.Open(fullPath, FileMode.CreateNew, FileAccess.Write))
                {
                    stream.Write(document.ImageBytesDisplay, 0, document.ImageBytesDisplay.Length);
                    stream.Flush();
                    stream.Close();
                }
            }

            _currentDocumentName = filename;
            // From here on the watcher reports only this file; ShowDocument turns it off again for
            // the next document.
            _watcher.Filter = _currentDocumentName;
            _watcher.EnableRaisingEvents = true;
            try
            {
                _cancelNavigation = false;
                // The #view=FitH fragment asks a PDF viewer to fit the page width.
                webView.CoreWebView2.Navigate("file:///" + fullPath + "#view=FitH");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Fehler beim Navigieren für das Anzeigen einer Datei.");
            }
        }

        /// <summary>
        /// Earlier documents may still be subscribed, so sender must be the current Document, and
        /// only ImageBytesDisplay changes reload. The work runs through the dispatcher because
        /// ShowDocument uses the WebView2.
        /// </summary>
        private void ImageBytesDisplayChanged(object sender, PropertyChangedEventArgs e)
        {
            ControlHelper.FireAndLogException(ControlHelper.ExecOrInvokeAsync(Dispatcher, () =>
            {
                if (!ReferenceEquals(sender, Document))
                    return;
                if (e.PropertyName == nameof(ScanData.ImageBytesDisplay))
                    ShowDocument(Document);
            }), _logger, nameof(ImageBytesDisplayChanged));
        }

        private void CoreWebView2_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            _IsNavigating = false;
        }

        private void CoreWebView2_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            // One-shot gate: a navigation proceeds only if a Show method cleared the flag since
            // the last NavigationStarting, and the flag is set again at once, so navigations the
            // page starts by itself are cancelled.
            e.Cancel = _cancelNavigation;
            _cancelNavigation = true;
            _IsNavigating = true;
        }

        /// <summary>
        /// FileSystemWatcher raises this off the UI thread. The file is read again under the retry
        /// policy, so an IOException such as a sharing violation is retried; the bytes are not kept
        /// and only a final failure is logged.
        /// </summary>
        private void _watcher_Changed(object sender, FileSystemEventArgs e)
        {
            if (e.Name != _currentDocumentName)
                return;

            PolicyResult policyRes = _readFilePolicy.ExecuteAndCapture(() =>
            {
                File.ReadAllBytes(Path.Combine(_edgeCachePath, _currentDocumentName));
            });

            if (policyRes.Outcome == OutcomeType.Failure)
            {
                _logger.LogError(policyRes.FinalException, "Dokument " + _currentDocumentName + " konnte nicht gespeichert werden.");
            }
        }

        private string GetHtmlPage(string Name)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            // The resource name has the form "BelveDex.Html.<Name>.html". A
            // missing resource gives a null stream, and the reader then throws.
            string resName = String.Format("{0}.{1}.{2}", nameof(BelveDex) + ".Html", Name, "html");
            using (Stream resStream = assembly.GetManifestResourceStream(resName))
            {
                using (var reader = new StreamReader(resStream))
                {
                    return reader.ReadToEnd();
                }
            }
        }
        #endregion

        #region subclass
        /// <summary>
        /// Shape of the JSON returned by the size script; property names match the script's keys.
        /// </summary>
        public class Rootobject_Size
        {
            public int ih { get; set; }
            public int h { get; set; }
            public int w { get; set; }
            public int h1 { get; set; }
            public int w1 { get; set; }
        }

        /// <summary>
        /// Clip rectangle in the shape Page.captureScreenshot expects.
        /// </summary>
        public class Rootobject_clip
        {
            public double x { get; set; }
            public double y { get; set; }
            public double width { get; set; }
            public double height { get; set; }
            public int scale { get; set; }
        }

        /// <summary>
        /// Parameters for Page.captureScreenshot; Json.NET serializes the public getters, so the
        /// internal setters do not keep values out of the JSON.
        /// </summary>
        public class rootobject_settings
        {
            public string format { get; internal set; }
            public bool fromSurface { get; internal set; }
            public bool captureBeyondViewport { get; internal set; }
        }

        /// <summary>
        /// Reply of Page.captureScreenshot; data holds the base64 image.
        /// </summary>
        public class Rootobject_screenshot
        {
            public string data { get; set; }
        }

        /// <summary>
        /// Holds the viewer weakly so the watcher's event subscription does not keep it alive; once
        /// the viewer is collected, the next change event disposes the watcher.
        /// </summary>
        private class FileSystemWatcherWeak
        {
            private readonly FileSystemWatcher _watcher;
            private readonly WeakReference<WebView2Viewer> _webView2ViewerWeak;

            public FileSystemWatcherWeak(WebView2Viewer webView2Viewer)
            {
                _watcher = new FileSystemWatcher();
                // FileSystemWatcher rejects a folder that does not exist; the static constructor
                // creates this one first.
                _watcher.Path = _edgeCachePath;
                _watcher.Changed += WatcherChanged;
                _webView2ViewerWeak = new WeakReference<WebView2Viewer>(webView2Viewer);
            }

            public bool EnableRaisingEvents
            {
                get { return _watcher.EnableRaisingEvents; }
                set { _watcher.EnableRaisingEvents = value; }
            }

            public string Filter
            {
                get { return _watcher.Filter; }
                set { _watcher.Filter = value; }
            }

            private void WatcherChanged(object sender, FileSystemEventArgs e)
            {
                if (_webView2ViewerWeak.TryGetTarget(out var webView2Viewer))
                    webView2Viewer._watcher_Changed(sender, e);
                else
                    _watcher.Dispose();
            }
        }
        #endregion
    }
}
