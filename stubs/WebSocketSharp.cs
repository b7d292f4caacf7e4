/*
 * Replaces the websocket-sharp library (namespace WebSocketSharp): a SMALL WORKING REPLACEMENT
 * over System.Net.WebSockets.ClientWebSocket (on .NET Framework that class needs Windows 8 or
 * later; Mono has its own). It holds only what the project's files use. Origin and CustomHeaders
 * go with the handshake, SetProxy sets the proxy, and Connect, Send and Close are synchronous, as
 * in the library. Once open, a background loop receives messages, joining fragments, and raises
 * OnMessage with the whole message's bytes. OnOpen is raised when the connection opens; a failed
 * connect, receive or send raises OnError and then closes; OnClose is raised once, whichever way
 * the connection ends. ClientWebSocket has no TLS setting of its own on .NET Framework (it follows
 * ServicePointManager.SecurityProtocol), so SslConfiguration.EnabledSslProtocols is only kept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.WebSockets;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace WebSocketSharp
{
    public enum WebSocketState
    {
        Connecting,
        Open,
        Closing,
        Closed
    }

    public class MessageEventArgs : EventArgs
    {
        internal MessageEventArgs(byte[] rawData)
        {
            RawData = rawData;
        }

        public byte[] RawData { get; }
    }

    public class ErrorEventArgs : EventArgs
    {
        internal ErrorEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }

    public class ClientSslConfiguration
    {
        public SslProtocols EnabledSslProtocols { get; set; }
    }

    public class WebSocket
    {
        private const int CloseTimeoutMs = 5000;

        private readonly Uri _uri;
        private readonly ClientWebSocket _client = new ClientWebSocket();
        private readonly object _sendLock = new object();
        private volatile WebSocketState _state = WebSocketState.Connecting;
        private int _closeRaised;

        public WebSocket(string url)
        {
            _uri = new Uri(url);
            SslConfiguration = new ClientSslConfiguration();
        }

        public string Origin { get; set; }
        public ClientSslConfiguration SslConfiguration { get; }
        public IEnumerable<KeyValuePair<string, string>> CustomHeaders { get; set; }
        public WebSocketState ReadyState => _state;

        public event EventHandler OnOpen;
        public event EventHandler<MessageEventArgs> OnMessage;
        public event EventHandler<ErrorEventArgs> OnError;
        public event EventHandler OnClose;

        public void SetProxy(string url, string username, string password)
        {
            var proxy = new WebProxy(url);
            if (!string.IsNullOrEmpty(username))
            {
                proxy.Credentials = new NetworkCredential(username, password);
            }
            _client.Options.Proxy = proxy;
        }

        public void Connect()
        {
            try
            {
                if (Origin != null)
                {
                    _client.Options.SetRequestHeader("Origin", Origin);
                }
                if (CustomHeaders != null)
                {
                    foreach (var header in CustomHeaders)
                    {
                        _client.Options.SetRequestHeader(header.Key, header.Value);
                    }
                }
                // Run off the caller's thread so no synchronization context is waited on.
                Task.Run(() => _client.ConnectAsync(_uri, CancellationToken.None)).GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                Fail(e);
                return;
            }
            _state = WebSocketState.Open;
            OnOpen?.Invoke(this, EventArgs.Empty);
            Task.Run(ReceiveLoop);
        }

        public void Send(byte[] data)
        {
            Send(data, WebSocketMessageType.Binary);
        }

        public void Send(string data)
        {
            Send(Encoding.UTF8.GetBytes(data), WebSocketMessageType.Text);
        }

        public void Close()
        {
            if (_state != WebSocketState.Open)
            {
                return;
            }
            _state = WebSocketState.Closing;
            try
            {
                lock (_sendLock)
                {
                    var closing = Task.Run(() => _client.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None));
                    if (!closing.Wait(CloseTimeoutMs))
                    {
                        _client.Abort();
                    }
                }
            }
            catch (Exception)
            {
                _client.Abort();
            }
            RaiseClose();
        }

        private void Send(byte[] data, WebSocketMessageType type)
        {
            if (_state != WebSocketState.Open)
            {
                OnError?.Invoke(this, new ErrorEventArgs(new InvalidOperationException("The connection is not open.")));
                return;
            }
            try
            {
                // ClientWebSocket takes one send at a time.
                lock (_sendLock)
                {
                    Task.Run(() => _client.SendAsync(new ArraySegment<byte>(data), type, true, CancellationToken.None)).GetAwaiter().GetResult();
                }
            }
            catch (Exception e)
            {
                Fail(e);
            }
        }

        private async Task ReceiveLoop()
        {
            var buffer = new byte[8192];
            var message = new MemoryStream();
            try
            {
                while (_client.State == System.Net.WebSockets.WebSocketState.Open)
                {
                    WebSocketReceiveResult result = await _client.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        if (_client.State == System.Net.WebSockets.WebSocketState.CloseReceived)
                        {
                            _state = WebSocketState.Closing;
                            await _client.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                        }
                        break;
                    }
                    message.Write(buffer, 0, result.Count);
                    if (result.EndOfMessage)
                    {
                        OnMessage?.Invoke(this, new MessageEventArgs(message.ToArray()));
                        message.SetLength(0);
                    }
                }
            }
            catch (Exception e)
            {
                Fail(e);
                return;
            }
            RaiseClose();
        }

        /// <summary>
        /// Reports a failure and ends the connection; failures while closing are not reported.
        /// </summary>
        private void Fail(Exception e)
        {
            if (_state == WebSocketState.Connecting || _state == WebSocketState.Open)
            {
                _state = WebSocketState.Closing;
                OnError?.Invoke(this, new ErrorEventArgs(e));
            }
            _client.Abort();
            RaiseClose();
        }

        private void RaiseClose()
        {
            if (Interlocked.Exchange(ref _closeRaised, 1) != 0)
            {
                return;
            }
            _state = WebSocketState.Closed;
            _client.Dispose();
            OnClose?.Invoke(this, EventArgs.Empty);
        }
    }
}
