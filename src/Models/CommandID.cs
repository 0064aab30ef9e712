/*
 * Numbers every message kind on the local socket protocol. Requests run from 1 to 20, and each
 * response is its request plus ResponseBase (1000), for example GetValueExRequest 18 and
 * GetValueExResponse 1018. Event messages start above EventBase (2000), including KeepAlive at
 * 2004, and negative values mark errors.
 */
namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
    internal enum CommandID
    {
        ResponseBase = 1000,
        EventBase = 2000,
        /// <summary>
        /// Ack sits at 1999, just below EventBase, so it falls outside both the 1001–1020 response
        /// block and the event block.
        /// </summary>
        Ack = 1999,
        Error = -1,
        ConnectionError = -2,

        ExecuteRequest = 1,
        GetControllerNameRequest = 2,
        GetItemNameRequest = 3,
        GetProjectNameRequest = 4,
        GetValueRequest = 5,
        PutValueRequest = 6,
        /// <summary>
        /// RegistEvent, UnregistEvent, CommandExecute, AddItem, RemoveItem and SetApplicationName
        /// have no matching response value in this enum.
        /// </summary>
        RegistEventRequest = 7,
        UnregistEventRequest = 8,
        HistoryExecuteRequest = 9,
        HistoryGetConnectionStringRequest = 10,
        HistoryGetEnableRequest = 11,
        HistoryGetMaxCountRequest = 12,
        HistoryGetTablenameRequest = 13,
        CommandExecuteRequest = 14,
        AddItemRequest = 15,
        RemoveItemRequest = 16,
        SetApplicationNameRequest = 17,
        GetValueExRequest = 18,
        PutValueExRequest = 19,
        ExecuteExRequest = 20,

        ExecuteResponse = 1001,
        GetControllerNameResponse = 1002,
        GetItemNameResponse = 1003,
        GetProjectNameResponse = 1004,
        GetValueResponse = 1005,
        PutValueResponse = 1006,
        HistoryExecuteResponse = 1009,
        HistoryGetConnectionStringResponse = 1010,
        HistoryGetEnableResponse = 1011,
        HistoryGetMaxCountResponse = 1012,
        HistoryGetTablenameResponse = 1013,
        GetValueExResponse = 1018,
        PutValueExResponse = 1019,
        ExecuteExResponse = 1020,

        OnMessage = 2001,
        OnChangeItem = 2002,
        OnChangeState = 2003,
        KeepAlive = 2004,
    }
}
