/*
 * Plain stand-in (not rebuilt) for the native sync engine's message and object types that the
 * bridge helpers in Module1*.cs reach by byte offset: the API request messages, the
 * bridge messages to and from the web app, the handler, HTTP and rollout messages, and the
 * syncer's objects. Each is an empty unmanaged value type, so that pointers to it are legal, and
 * each enum field the helpers store or read as an int is an enum with no members; the native
 * engine is absent here.
 */

// The engine's HTTP request, held by shared pointers in Module1.cs.
internal struct HttpRequest { }

namespace proto.api
{
    internal struct DeviceVersion { }
    internal struct InviteRequest { }
    internal struct ImportServiceAddressBookRequest { }
    internal struct AddContactsRequest { }
    internal struct SavePayloadsRequest { }
    internal struct PartialRequest { }
    internal struct ObjectRequest { }
    internal struct ChecksumRequest { }
    internal struct AccountRequest { }
    internal struct BacklogRequest { }
    internal struct RestoreVersionRequest { }
    internal struct SearchRequest { }
    internal struct AccessRequest { }
    internal struct MoveFolderRequest { }
    internal struct RecoverThreadRequest { }
    internal struct WipeoutThreadRequest { }
    internal struct SyncerResponse { }
}

namespace proto.bridge
{
    internal struct ToJs { }
    internal enum ToJs_Op { }
    internal struct ToJs_UpdateFromNetwork { }
    internal struct ToJs_UpdateUnsavedChanges { }
    internal struct ToJs_UpdateFromHandler { }
    internal struct ToJs_InvokeKeyboardShortcut { }
    internal struct ToJs_UpdateLinkedAccountData { }
    internal struct FromJs { }
    internal enum FromJs_Op { }
    internal struct FromJs_LocalHistoryStateChange { }
    internal struct FromJs_OpenLink { }
    internal struct FromJs_SendTransientSections { }
    internal struct FromJs_SetActiveDocumentEditor { }
    internal struct FromJs_SetForegroundObject { }
    internal struct FromJs_SendPresence { }
    internal struct FromJs_ExportToFile { }
    internal struct FromJs_ImportFile { }
    internal struct FromJs_OpenObjectInNewWindow { }
    internal struct FromJs_PrintDocument { }
    internal struct FromJs_DownloadFile { }
    internal struct FromJs_SwitchAccount { }
    internal struct FromJs_AlwaysShowSidebarChange { }
    internal struct FromJsResponse { }
    internal struct FromJsResponse_ExportToFile { }
    internal struct FromJsResponse_ImportFile { }
    internal struct FromJsResponse_PrintDocument { }
    internal enum ExportFileType { }
    internal struct InitOptions { }
    internal struct InitOptions_Environment { }
    internal enum InitOptions_Environment_Type { }
    internal struct UrlPrefixes { }
    internal struct LoadData_Request { }
    internal struct LoadData_Request_BulkLoad { }
    internal enum LoadData_Request_BulkLoad_Type { }
    internal struct LoadData_Response { }
}

namespace proto.handlers
{
    internal struct GetElementFrame_Request { }
    internal struct GetElementFrame_Response { }
    internal struct CallHandler_Request { }
    internal struct CallHandler_Response { }
    internal enum Handler { }
}

namespace proto.http
{
    internal struct Host { }
}

namespace proto.rollouts
{
    internal struct RolloutState { }
}

namespace syncer
{
    internal struct API { }
    internal struct WindowsAPI { }
    internal struct User { }
    internal struct User_CompanyData { }
    internal struct TransientSections { }
    internal struct Payload { }
    internal struct ChangesData { }
    internal struct Changes { }
    internal struct UnsavedChanges { }
    internal struct Notification { }
    internal struct Notification_Message { }
    internal enum Notification_Type { }
    internal struct LogMessage { }
    internal enum LogMessage_Level { }
    internal struct Application { }
    internal struct Handlers { }
    internal struct Delegate { }
    internal struct Database { }
    internal struct Presence { }
    internal struct LocalIndexes { }
    internal struct Message { }
    internal struct Message_File { }
    internal struct Document { }
    internal struct Session { }
    internal enum Device_Type { }
    internal struct LinkedAccountData { }
}
