using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;

using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;


namespace BelveDex
{
    /// <summary>
    /// <para>To be able to avoid multiple instances of the WebView2's CoreWebView2Environment (that lives in the background) we are able to use one WebView2Pool. The idea is that there is always at least one instance of WebView2 available in the pool so we don't have to wait until a new (cloned) CoreWebView2Environment is started (and has loaded everything) for the WebView2 to display the first page.</para>
    /// <para>After getting an instance of WebView2 the client can release it again.</para>
    /// <para>You should to Dispose this class at the end of the app's lifecycle. Only necessary if you really need to get rid of the CoreWebView2Environment. Which may not be necessary. -> GC.</para>
    /// </summary>
    public class WebView2Pool
        : DispatcherObject
        , IDisposable
    {
        private LoggerWrapper _logger;
        private Queue<WebView2> _availableInstances = new Queue<WebView2>();
        private readonly CoreWebView2CreationProperties _creationProperties;
        private readonly Func<WebView2, System.Threading.Tasks.Task> _initCode;
        private List<Info> _usedInstances = new List<Info>();



        public WebView2Pool(LoggerWrapper logger, CoreWebView2CreationProperties creationProperties, Func<WebView2, System.Threading.Tasks.Task> initCode)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _creationProperties = creationProperties ?? throw new ArgumentNullException(nameof(creationProperties));
            _initCode = initCode ?? throw new ArgumentNullException(nameof(initCode));
        }

        ~WebView2Pool()
        {
            Dispose(false);
        }




        public void Dispose()
        {
            // Unlike the private overload, a second public Dispose throws ObjectDisposedException
            // instead of returning.
            VerifyAccessAndNotDisposed();
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        private void Dispose(bool notFromFinalizer)
        {
            if (_disposed)
                return;


            // set _availableInstances = null FIRST (so it can't be accessed later) and save list in variable list
            var list = _availableInstances;
            _availableInstances = null;

            if (notFromFinalizer)
            {
                if ((list?.Count ?? 0) > 0)
                {
                    foreach (var wv in list)
                    {
                        try
                        {
                            wv.Dispose();
                        }
                        catch (Exception exc)
                        {
                            _logger.LogError(exc, $"Fehler beim Dispose einer {nameof(WebView2)}.");
                        }
                    }
                }

                // Views still handed out are not disposed here and stay with their token holders.
                // A later Release or Token.Dispose then throws ObjectDisposedException.
                _usedInstances = null;
            }
            else
            {
                // It is possible that Dispatcher is already shut down while running from finalizer.
                if (!Dispatcher.HasShutdownStarted)
                {
                    if ((list?.Count ?? 0) > 0)
                    {
                        // Because this list must be disposed (at least by the Shell loader) inside of the UI's thread -> BeginInvoke
                        Dispatcher.BeginInvoke
                        (
                            DispatcherPriority.Background,
                            new Action(() =>
                                {
                                    foreach (var wv in list)
                                    {
                                        try
                                        {
                                            wv.Dispose();
                                        }
                                        catch (Exception exc)
                                        {
                                            _logger.LogError(exc, $"Fehler beim Dispose einer {nameof(WebView2)}.");
                                        }
                                    }
                                }
                            )
                        );
                    }
                }
            }

            _disposed = true;
        }



        private bool _disposed = false;
        /// <summary>
        /// All public members must run on the thread that created the pool. The queue and list have
        /// no locking and rely on this.
        /// </summary>
        private void VerifyAccessAndNotDisposed()
        {
            VerifyAccess();
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);
        }



        private WebView2 Create()
        {
            var webView = new WebView2();
            // Each view gets its own CreationProperties object. Only the browser folder, language
            // and user data folder are taken from the template.
            webView.CreationProperties = new CoreWebView2CreationProperties();
            webView.CreationProperties.BrowserExecutableFolder = _creationProperties.BrowserExecutableFolder;
            webView.CreationProperties.Language = _creationProperties.Language;
            webView.CreationProperties.UserDataFolder = _creationProperties.UserDataFolder;
            return webView;
        }
        private async Task InitAfterCreate(WebView2 webView)
        {
            try
            {
                // according to reference: Once the WebView2 control is initialized, it behaves as any other control in terms of dimensions and positioning
                // -> So initialization/creation isn't done as it is with WinForms (at least the creation is not done in the constructor).
                // see https://learn.microsoft.com/en-us/microsoft-edge/webview2/reference/wpf/microsoft-web-webview2-wpf-webview2?view=webview2-1.0.1823.32
                await webView.EnsureCoreWebView2Async();

                await _initCode(webView);
            }
            catch (Exception exc)
            {
                _logger.LogError(exc, "Fehler beim Initialisieren der WebView");
                throw;
            }
        }
        public async Task<Token> Get(Action<WebView2> addToUiTree, Func<WebView2, Task>? onInitialized = null, Action<WebView2>? onRelease = null)
        {
            VerifyAccessAndNotDisposed();
            var needToInit = false;
            // A new view is created only when the queue is empty; otherwise the oldest returned
            // view is reused.
            if (!_availableInstances.Any())
            {
                needToInit = true;
            }
            WebView2 webView = needToInit ? Create() : _availableInstances.Dequeue();


            // addToUiTree runs before initialisation, so the caller places the view before its
            // core is created.
            addToUiTree(webView);
            var token = new Token(this, webView);
            var info = new Info(token, onRelease);
            
            // Only a freshly created view runs EnsureCoreWebView2Async and the init code. A reused
            // view keeps its core and setup, while onInitialized runs on every Get.
            if (needToInit)
            {
                await InitAfterCreate(webView);
            }

            await (onInitialized?.Invoke(token.WebView) ?? Task.CompletedTask);

            // The token is registered only after all awaits succeed. If initialisation throws, the
            // view stays in the caller's tree but is neither tracked nor pooled.
            _usedInstances.Add(info);
            return token;
        }



        public void Release(Token poolToken)
        {
            VerifyAccessAndNotDisposed();

            // find token in list
            var (toDispose, other) = ControlHelper.SplitBy(
                ControlHelper.SelectTuple(_usedInstances, x => x.Token.TryGetTarget(out var t) ? t : null)
                    .Where(x => x.Item2 is not null)
                    .ToList(),
                x => x.Item2 == poolToken);

            // at the end update _usedInstances
            _usedInstances = other.Select(x => x.Item1).ToList();


            if (toDispose.Any())
            {
                var info = toDispose.First().Item1;
                // put token's WebView in pool and ignore the incoming token

                try
                {
                    // OnRelease runs before the view is queued, so a throwing callback keeps the
                    // view out of the pool for good.
                    info.OnRelease?.Invoke(poolToken.WebView);
                    _availableInstances.Enqueue(poolToken.WebView);
                }
                catch (Exception exc)
                {
                    // On error don't put the WebView back into the pool -> o avoid infinit alive WebViews which can't live any longer.
                    _logger.LogError(exc, $"Error while processing {nameof(info.OnRelease)} (or putting it back into the pool) therefore it is removed from the pool.");
                }
            }
            else
            {
                // A second Release of the same token also ends here, because its entry was already
                // removed, so one token never queues its view twice.
                _logger.LogWarning($"Token was released to pool which was not part of the {nameof(_usedInstances)}.");
            }
        }



        /// <summary>
        /// Disposing the token hands its view back to the pool; this must happen on the pool's
        /// thread.
        /// </summary>
        public sealed class Token
            : DispatcherObject
            , IDisposable
        {
            private readonly WebView2Pool _pool;
            public readonly WebView2 WebView;

            /// <summary>
            /// DO NOT USE! Just for internal usage!
            /// </summary>
            [Obsolete("DO NOT USE! Just for internal usage!")]
            internal Token(WebView2Pool pool, WebView2 wv)
            {
                _pool = pool ?? throw new ArgumentNullException(nameof(pool));
                WebView = wv ?? throw new ArgumentNullException(nameof(wv));
            }

            ~Token()
            {
                Dispose(false);
            }

            public void Dispose()
            {
                VerifyAccessAndNotDisposed();
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            private void Dispose(bool notFromFinalizer)
            {
                if (_disposed)
                    return;

                // Release runs only on an explicit Dispose. A token that is only finalized never
                // returns its view to the pool, because Release on the finalizer thread would fail
                // VerifyAccess.
                if (notFromFinalizer)
                    _pool.Release(this);

                _disposed = true;
            }



            private bool _disposed = false;
            private void VerifyAccessAndNotDisposed()
            {
                VerifyAccess();
                if (_disposed)
                    throw new ObjectDisposedException(GetType().FullName);
            }
        }
        private readonly struct Info
        {
            /// <summary>
            /// There is a difference between winforms' Control and WPF's FrameworkElement (especially in Dispose()).
            /// For Wwinforms Control holding a reference might prevent the Dispose of the Control because in 
            /// Control's Dispose Control's Parent is set to null and again whole tree is disposed recursively. 
            /// WPF's FramwworkElement is different:
            /// DispatcherObject which is base class of WPF's FramworkElement doesn't set its properties to null on disposing.
            /// -> so wind up with using WeakReference
            /// </summary>
            public readonly WeakReference<WebView2Pool.Token> Token;
            /// <summary>
            /// Held strongly, unlike the token, and invoked with the view on Release.
            /// </summary>
            public readonly Action<WebView2>? OnRelease;


            public Info(Token token, Action<WebView2>? onRelease) : this(new WeakReference<WebView2Pool.Token>(token), onRelease) { }
            public Info(WeakReference<Token> token, Action<WebView2>? onRelease)
            {
                Token = token ?? throw new ArgumentNullException(nameof(token));
                OnRelease = onRelease;
            }
        }
    }
}
