/*
 * Keeps one user's native sync bridge running and adjusts how much it syncs as focus and network
 * change. Initialize builds the bridge and hands it callbacks that forward its events to public
 * delegates. Only after the bridge reports success does it create two socket connections, a main
 * one and a notify one, and subscribe to network changes. BecomeActive, BecomeInactive and network
 * events then move between active foreground, inactive foreground and background modes. Each mode
 * starts or stops bridge updating and connects or disconnects sockets to match. ShutDown reverses
 * all of this and must run on the main thread.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Net.NetworkInformation;
using MahApps.Metro.Controls;
using System.Windows;

namespace Desktop
{
  public class Syncer
  {
    private ApplicationBridge _bridge;
    private WebSocketController _notifyWebsocket;
    public bool Active { get; protected set; }
    /// <summary>
    /// True after EnterBackground and false after EnterForeground, even when that call returned
    /// early because the network was down, so a later network event resumes the mode that was last
    /// requested.
    /// </summary>
    private bool _background;
    /// <summary>
    /// Last result of the network availability check, set to false on network loss. The
    /// early-return checks in EnterForeground and EnterBackground depend on it, so a mode is
    /// entered again after the network comes back.
    /// </summary>
    private bool _connected;
    public WebSocketController WebSocket { get; private set; }

    public ApplicationBridge.Notification NotificationDelegate;
    public ApplicationBridge.ToJsMessage ToJsMessageDelegate;
    public ApplicationBridge.SignOut SignOutDelegate;
    public ApplicationBridge.UpdateLinkedAccount UpdateLinkedAccountDelegate;
    public ApplicationBridge.UpdateUnsavedChanges UpdateUnsavedChangesDelegate;
    public ApplicationBridge.WarnDatabaseWriteError WarnDatabaseWriteErrorDelegate;

    public string LastUnsavedChangesData { get; private set; }
    public readonly User User;

    public Syncer(User user)
    {
      User = user;
      Active = false;
      LastUnsavedChangesData = null;
    }

    public ApplicationBridge.InitStatus Initialize()
    {
      var bridge = new ApplicationBridge();

      bridge.ToJsMessageDelegate = this.ToJsMessage;
      bridge.SignOutDelegate = this.ClientShouldSignOut;
      bridge.NotificationDelegate = this.ShowNotificationBase64;
      bridge.UpdateLinkedAccountDelegate = this.UpdateLinkedAccount;
      bridge.UpdateUnsavedChangesDelegate = this.UpdateUnsavedChanges;
      bridge.WarnDatabaseWriteErrorDelegate = this.WarnDatabaseWriteError;

      var status = bridge.Initialize(Build.GetBaseDataPath(), Host.ApiBaseUrl, User.UserId, User.AuthToken, Build.GetApiUserAgent(), Environment.OSVersion.Version.ToString(), Host.WebBaseUrl, Host.CdnBaseUrl);

      // On failure the bridge is dropped and no sockets or network handler are set up.
      if (status != ApplicationBridge.InitStatus.OK)
      {
        return status;
      }

      _bridge = bridge;

      // The main socket also reports connection changes; the notify socket below only delivers
      // messages, so only the main socket's disconnects reach the bridge.
      WebSocket = new WebSocketController(User.WebSocketUrl, User.AuthToken, DeviceVersion.Instance().GetDeviceVersion());
      WebSocket.MessageDelegate = this.UpdateFromWebsocket;
      WebSocket.ConnectionDelegate = this.WebSocketConnected;

      _notifyWebsocket = new WebSocketController(User.NotifyWebSocketUrl, User.AuthToken, DeviceVersion.Instance().GetDeviceVersion());
      _notifyWebsocket.MessageDelegate = this.UpdateFromWebsocket;

      NetworkChange.NetworkAvailabilityChanged += this.NetworkAvailabilityChanged;

      InitializeIndexes();

      return ApplicationBridge.InitStatus.OK;
    }

    private async void InitializeIndexes()
    {
      // Fire-and-forget on the thread pool so index building does not block Initialize; its result
      // is not observed.
      await Task.Run(() => { BridgeInitializeIndexes(); });
    }

    public NativeBridge CreateNativeBridge(IntPtr hWnd)
    {
      return _bridge.CreateNativeBridge(hWnd);
    }

    public bool DatabaseIsEmpty()
    {
      return _bridge.DatabaseIsEmpty();
    }

    public string GetElementResourcesDirectory()
    {
      return _bridge.GetElementResourcesDirectory();
    }

    public string GetElementResourceFilePath(string elementConfigId, string version, string path)
    {
      return _bridge.GetElementResourceFilePath(elementConfigId, version, path);
    }

    public Tuple<string, string> GetElementFrame(Dictionary<string, string> args)
    {
      return _bridge.GetElementFrame(args);
    }

    public void BecomeActive()
    {
      Active = true;
      // Passing activeChanged true skips the already-in-foreground shortcut, so switching between
      // active and inactive always restarts updating with the right mode.
      EnterForeground(true, true);
    }

    public void BecomeInactive()
    {
      Active = false;
      EnterBackground(true);
    }

    public async void EnterForeground(bool updateInbox, bool activeChanged = false)
    {
      Check.MainThread();

      // Example: a repeat call while in foreground with _connected true and activeChanged false
      // returns here without restarting anything.
      if (!_background && _connected && !activeChanged)
      {
        return;
      }

      _background = false;

      _connected = NetworkInterface.GetIsNetworkAvailable();

      // Offline: stop here with _background already false, so the network-available handler later
      // calls EnterForeground again.
      if (!_connected)
      {
        return;
      }

      if (Active)
      {
        Logging.Info("SYNCER (" + User.UserId + ") Entering active foreground mode");
        // Bridge updating starts on a worker thread first, and the sockets are connected only
        // after it finishes; the awaited task resumes on the calling UI context.
        await Task.Run(() => { _bridge.StartUpdating(updateInbox); });
        if (WebSocket != null && _notifyWebsocket != null)
        {
          // EnterBackground ran meanwhile and its stop may have come before this start: background
          // mode is entered again instead of connecting the main socket.
          if (_background)
          {
            EnterBackground(true);
            return;
          }
          WebSocket.Connect();
          _notifyWebsocket.Connect();
        }
      }
      else
      {
        Logging.Info("SYNCER (" + User.UserId + ") Entering inactive foreground mode");
        // Inactive foreground keeps only the notify socket, paired with background-style updating.
        await Task.Run(() => { _bridge.StartBackgroundUpdating(); });
        if (_notifyWebsocket != null)
        {
          _notifyWebsocket.Connect();
        }
      }
    }

    public async void EnterBackground(bool activeChanged = false)
    {
      Check.MainThread();

      if (_background && _connected && !activeChanged)
      {
        return;
      }

      _background = true;

      _connected = NetworkInterface.GetIsNetworkAvailable();

      if (!_connected)
      {
        return;
      }

      Logging.Info("SYNCER (" + User.UserId + ") Entering background mode");

      // Background mode keeps notifications flowing through the notify socket while the main
      // socket is dropped and full updating stops.
      _notifyWebsocket.Connect();
      WebSocket.Disconnect();
      await Task.Run(() => { _bridge.StopUpdating(true, true); });
    }

    public void ShutDown()
    {
      Check.MainThread();

      NetworkChange.NetworkAvailabilityChanged -= this.NetworkAvailabilityChanged;

      // Delegates are cleared before disconnecting, so messages that arrive while the sockets
      // close are not passed on to a syncer being torn down.
      WebSocket.MessageDelegate = null;
      WebSocket.ConnectionDelegate = null;

      _notifyWebsocket.MessageDelegate = null;
      _notifyWebsocket.ConnectionDelegate = null;

      this.NotificationDelegate = null;
      this.ToJsMessageDelegate = null;
      this.SignOutDelegate = null;

      WebSocket.Disconnect();
      _notifyWebsocket.Disconnect();

      WebSocket = null;
      _notifyWebsocket = null;

      // Updating is stopped before Destroy, and _bridge is set to null afterwards, so the Bridge*
      // helpers and accessors cannot be used after ShutDown.
      _bridge.StopUpdating(false, false);
      _bridge.Destroy();
      _bridge = null;
    }

    public void ApplicationExiting()
    {
      _bridge.Destroy();
    }

    private void NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
    {
      // The network event can arrive off the UI thread; it is moved onto the dispatcher because
      // the handler and the mode methods call Check.MainThread.
      ApplicationController.Instance.Dispatcher.InvokeAsync(() => { NetworkAvailabilityChanged(e); });
    }

    private async void NetworkAvailabilityChanged(NetworkAvailabilityEventArgs e)
    {
      Check.MainThread();

      // The event may have been queued before ShutDown, which leaves no sockets or bridge.
      if (_bridge == null)
      {
        return;
      }

      if (e.IsAvailable)
      {
        Logging.Info("NETWORK available");

        // Because _connected was false, the mode method's early-return check does not apply, and
        // the last requested mode is entered again.
        if (_background)
        {
          EnterBackground();
        }
        else
        {
          EnterForeground(true);
        }
      }
      else
      {
        Logging.Info("NETWORK disconnected");

        _connected = false;

        _notifyWebsocket.Disconnect();
        WebSocket.Disconnect();

        // Unlike background mode, both sockets are dropped and updating stops with both flags
        // false.
        await Task.Run(() => { _bridge.StopUpdating(false, false); });
      }
    }

    public async Task<bool> UpdateInbox()
    {
      return await Task.Run(() => { return BridgeUpdateInbox(); });
    }

    private async void UpdateFromWebsocket(WebSocketController websocket, byte[] message)
    {
      // The flag tells the bridge whether the bytes came from the notify socket rather than the
      // main one.
      await Task.Run(() => { return _bridge.UpdateFromWebsocket(message, (websocket == _notifyWebsocket)); });
    }

    private async void WebSocketConnected(WebSocketController websocket, bool connected)
    {
      // Only losing the connection is reported to the bridge; a successful connect needs no action
      // here.
      if (!connected)
      {
        await Task.Run(() => { BridgeWebsocketDisconnected(); });
      }
    }

    private void ToJsMessage(string messageBase64, string userId)
    {
      // The delegate is copied to a local first, so if ShutDown clears the field between the check
      // and the call, the call does not hit a null.
      var d = this.ToJsMessageDelegate;
      if (d != null)
      {
        d(messageBase64, userId);
      }
    }

    private void ClientShouldSignOut(bool deleteDatabase)
    {
      var d = this.SignOutDelegate;
      if (d != null)
      {
        d(deleteDatabase);
      }
    }

    private void ShowNotificationBase64(string objectId64, string messageId64, string titleBase64, string textBase64, string pictureHashBase64, string recipientIdBase64, int timeoutMs)
    {
      var objectId = Strings.FromBase64Utf8(objectId64);
      var messageId = Strings.FromBase64Utf8(messageId64);
      var title = Strings.FromBase64Utf8(titleBase64);
      var text = Strings.FromBase64Utf8(textBase64);
      var pictureHash = Strings.FromBase64Utf8(pictureHashBase64);
      var recipientId = Strings.FromBase64Utf8(recipientIdBase64);
      var d = this.NotificationDelegate;
      if (d != null)
      {
        // Every field arrives as base64 UTF-8 and is decoded first; an empty message id is passed
        // on as null, other empty values stay empty strings.
        d(objectId, ((messageId.Length > 0) ? messageId : null), title, text, pictureHash, recipientId, timeoutMs);
      }
    }

    private void UpdateLinkedAccount(string messageBase64, string userId)
    {
      var d = this.UpdateLinkedAccountDelegate;
      if (d != null)
      {
        d(messageBase64, userId);
      }
    }

    private void UpdateUnsavedChanges(string messageBase64, string userId)
    {
      // Cached before forwarding, so LastUnsavedChangesData can be read later even when no
      // delegate is set.
      LastUnsavedChangesData = messageBase64;
      var d = this.UpdateUnsavedChangesDelegate;
      if (d != null)
      {
        d(messageBase64, userId);
      }
    }

    private void WarnDatabaseWriteError()
    {
      var d = this.WarnDatabaseWriteErrorDelegate;
      if (d != null)
      {
        d();
      }
    }

    public string GetLinkedAccountInitializationData(bool clear)
    {
      return _bridge.GetLinkedAccountInitializationData(clear);
    }

    public string GetCompanyName()
    {
      return _bridge.GetCompanyName();
    }

    public bool HasUnseenSignals()
    {
      return _bridge.HasUnseenSignals();
    }

    private bool BridgeInitializeIndexes()
    {
      return _bridge.InitializeIndexes();
    }

    private void BridgeStartBackgroundUpdating()
    {
      _bridge.StartBackgroundUpdating();
    }

    /// <summary>
    /// Same arguments as EnterBackground uses; the false/false form below matches network loss and
    /// ShutDown.
    /// </summary>
    private void BridgeStopUpdatingForBackground()
    {
      _bridge.StopUpdating(true, true);
    }

    private void BridgeStopUpdating()
    {
      _bridge.StopUpdating(false, false);
    }

    private bool BridgeUpdateInbox()
    {
      return _bridge.UpdateInbox();
    }

    private void BridgeWebsocketDisconnected()
    {
      _bridge.WebsocketDisconnected();
    }
  }
}
