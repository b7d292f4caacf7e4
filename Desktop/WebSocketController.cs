/*
 * Keeps one live websocket to a fixed URL, sending bearer-token and device-version headers, and
 * reports messages and connection changes to two delegates on the application dispatcher thread.
 * Library events and timer ticks arrive on other threads and are marshalled to the dispatcher
 * before touching state, so fields change only there. Connect and Disconnect set a paused flag;
 * while not paused, each close schedules a reconnect after 20 seconds, and while open an empty
 * message is sent every 30 seconds as a heartbeat. Each event checks that its sender is still the
 * current socket, so a replaced socket's late events are ignored.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Authentication;
using WebSocketSharp;
using Timer = System.Timers.Timer;
using System.Threading.Tasks;

namespace Desktop
{
    public delegate void WebSocketMessageDelegate(WebSocketController websocket, byte[] message);
    public delegate void WebSocketConnectionDelegate(WebSocketController websocket, bool connected);

    public class WebSocketController
    {
        private const int ReconnectPeriodMs = 20000;
        private const int HeartbeatPeriodMs = 30000;

        public WebSocketMessageDelegate MessageDelegate;
        public WebSocketConnectionDelegate ConnectionDelegate;
        private Timer _reconnectTimer;
        private Timer _heartbeatTimer;
        private WebSocket _socket;
        private readonly string _url;
        /// <summary>
        /// Built once and attached to every new socket, so reconnects reuse the same token.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> _headers;
        /// <summary>
        /// True after Disconnect; blocks reconnects and OpenSocket until Connect clears it.
        /// </summary>
        private bool _paused;

        public WebSocketController(string url, string authToken, string deviceVersion)
        {
            this._url = url;

            this._headers = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>(
                    "Authorization",
                    String.Format("Bearer {0}", authToken)
                ),
                new KeyValuePair<string, string>(
                    "X-Jaltetra-Device-Version",
                    deviceVersion
                )
            };
        }

        private void OpenSocket()
        {
            // Callers must have cleared the previous socket (DoConnect does this through
            // DoDisconnect) and must not be paused.
            Check.True(_socket == null);
            Check.True(!_paused);
            _socket = new WebSocket(_url);
            var url = new Uri(_url);
            this._socket.Origin = url.Scheme + "://" + url.Host + ":" + url.Port;
            this._socket.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls11 | SslProtocols.Tls12;
            ConfigureProxy(_socket, _url);

            this._socket.CustomHeaders = this._headers;
            this._socket.OnOpen += this.OnOpened;
            this._socket.OnMessage += this.OnDataReceived;
            this._socket.OnError += this.OnError;
            this._socket.OnClose += this.OnClosed;
            // Handlers are attached before Connect so the open or close outcome is not missed.
            this._socket.Connect();
        }

        /// <summary>
        /// Configures a websocket to use the system proxy settings.
        /// </summary>
        private static void ConfigureProxy(WebSocket socket, string url)
        {
            if (WebRequest.DefaultWebProxy == null)
            {
                return;
            }

            Check.True(url.StartsWith("ws:") || url.StartsWith("wss:"));
            var httpUrl = new Uri("http" + url.Substring(2));
            var systemProxy = WebRequest.DefaultWebProxy.GetProxy(httpUrl);

            // There is no proxy set.
            if (httpUrl == systemProxy)
            {
                return;
            }

            // No username/password.
            var proxyUrl = systemProxy.Scheme + "://" + systemProxy.Host + ":" + systemProxy.Port;
            // Credentials are passed only when the proxy's user info splits on ':' into exactly
            // two parts; otherwise empty strings are given.
            var split = systemProxy.UserInfo.Split(':');
            if (split.Length != 2)
            {
                socket.SetProxy(proxyUrl, "", "");
                return;
            }

            var user = split[0];
            var pass = split[1];
            socket.SetProxy(proxyUrl, user, pass);
        }

        // Return true if the WebSocket socket is open or attempting opening
        // If the socket is opening, it is the initial HTTP connection that
        // converts to a websocket on success.
        private static bool IsOpenOrOpening(WebSocket socket)
        {
            // Null counts as closed, so callers may pass a cleared socket.
            return socket != null &&
                (socket.ReadyState == WebSocketState.Open || socket.ReadyState == WebSocketState.Connecting);
        }

        public void Send(byte[] message)
        {
            ApplicationController.Instance.Dispatcher.InvokeAsync(() =>
            {
                // Reading the field on the dispatcher thread gives a stable reference for the
                // background task below.
                var socket = _socket; // close replaces these with null
                // Run this in a Task to prevent
                // socket.Send from deadlocking a
                // UI thread. socket.Send synchronously
                // calls Close if teh socket is not ready to be sent!
                Task.Run(() =>
                {
                    // A message sent while the socket is not open is dropped without error or
                    // retry.
                    if (socket != null && socket.ReadyState == WebSocketState.Open)
                    {
                        socket.Send(message);
                    }
                });
            });
        }

        private void OnOpened(object sender, EventArgs args)
        {
            Logging.Info("WEBSOCKET Connected to " + _url);
            ApplicationController.Instance.Dispatcher.InvokeAsync(() =>
            {
                // If our websocket was replaced, don't deliver callbacks
                if (sender != _socket)
                {
                    return;
                }
                // Heartbeats begin only once the connection is open and the socket is still
                // current.
                StartHeartbeat();
                if (this.ConnectionDelegate != null)
                {
                    this.ConnectionDelegate(this, true);
                }
            });
        }

        private void OnDataReceived(object sender, MessageEventArgs args)
        {
            ApplicationController.Instance.Dispatcher.InvokeAsync(() =>
            {
                // If our websocket was replaced, don't deliver callbacks
                if (sender != _socket)
                {
                    return;
                }
                // Data arriving after the socket has begun closing is discarded.
                if (!IsOpenOrOpening(_socket))
                {
                    return;
                }
                if (this.MessageDelegate != null)
                {
                    this.MessageDelegate(this, args.RawData);
                }
            });
        }

        private void OnError(object sender, WebSocketSharp.ErrorEventArgs e)
        {
            Logging.Info("WEBSOCKET Failed " + _url + ": " + e.Exception.Message);
        }

        private void OnClosed(object sender, EventArgs args)
        {
            Logging.Info("WEBSOCKET Closed " + _url);
            ApplicationController.Instance.Dispatcher.InvokeAsync(() =>
            {
                // If our websocket was replaced, don't deliver callbacks
                if (sender != _socket && _socket != null)
                {
                    return;
                }
                // A close is delivered when it comes from the current socket or after DoDisconnect
                // cleared the field; in the latter case the delegate still hears false, but a
                // paused flag set by Disconnect prevents a reconnect.
                StopHeartbeat();
                if (this.ConnectionDelegate != null)
                {
                    this.ConnectionDelegate(this, false);
                }
                if (this._reconnectTimer != null)
                {
                    // Any pending reconnect timer is stopped before a new one is made, so at most
                    // one runs.
                    this._reconnectTimer.Stop();
                }
                if (!_paused)
                {
                    Logging.Info("WEBSOCKET Attempting reconnect in " + ReconnectPeriodMs + "ms.");
                    _reconnectTimer = new Timer(ReconnectPeriodMs);
                    _reconnectTimer.Elapsed += (Reconnect);
                    _reconnectTimer.Enabled = true;
                }
            });
        }

        private void Heartbeat(object sender, System.Timers.ElapsedEventArgs e)
        {
            ApplicationController.Instance.Dispatcher.InvokeAsync(() =>
            {
                if (IsOpenOrOpening(_socket))
                {
                    Logging.Info("WEBSOCKET Heartbeat " + _url);
                    // Replacing the timer on each tick keeps 30 seconds between heartbeats.
                    StartHeartbeat(); // This resets the timer
                    // An empty text message serves as the heartbeat, sent on a background task for
                    // the same reason as in Send.
                    var socket = _socket;
                    Task.Run(() => { socket.Send(""); });
                }
            });
        }

        private void StartHeartbeat()
        {
            Check.MainThread();
            // Stopping first ensures only one heartbeat timer exists.
            StopHeartbeat();
            _heartbeatTimer = new Timer(HeartbeatPeriodMs);
            _heartbeatTimer.Elapsed += (Heartbeat);
            _heartbeatTimer.Enabled = true;
        }

        private void StopHeartbeat()
        {
            Check.MainThread();
            if (_heartbeatTimer != null)
            {
                _heartbeatTimer.Stop();
                _heartbeatTimer = null;
            }
        }

        private void Reconnect(object sender, System.Timers.ElapsedEventArgs e)
        {
            ApplicationController.Instance.Dispatcher.InvokeAsync(() =>
            {
                if (_reconnectTimer != null)
                {
                    this._reconnectTimer.Stop();
                    this._reconnectTimer = null;
                }
                // Disconnect may have run while the tick waited for the dispatcher, so pause and
                // socket state are checked again.
                if (!_paused)
                {
                    if (!IsOpenOrOpening(_socket))
                    {
                        this.DoConnect();
                    }
                }
            });
        }


        public void Connect()
        {
            // Cleared before connecting because OpenSocket requires the controller not be paused.
            _paused = false;
            this.DoConnect();
        }

        private void DoConnect()
        {
            Check.MainThread();
            if (this._reconnectTimer != null)
            {
                this._reconnectTimer.Stop();
                this._reconnectTimer = null;
            }
            // An open or opening socket is kept, so repeated calls do not start duplicate
            // connections.
            if (!IsOpenOrOpening(_socket))
            {
                this.DoDisconnect();
                Logging.Info("WEBSOCKET Connecting to " + _url);
                this.OpenSocket();
            }
        }

        public void Disconnect()
        {
            // Set before closing so the resulting close event does not schedule a reconnect.
            _paused = true;
            this.DoDisconnect();
        }

        private void DoDisconnect()
        {
            Check.MainThread();
            if (IsOpenOrOpening(_socket))
            {
                Logging.Info("WEBSOCKET Disconnecting from " + _url);
                _socket.Close();
            }
            // Cleared even if the socket was already closed, so OnClosed treats any later close as
            // current and the next connect starts fresh.
            _socket = null;
        }
    }
}
