/*
 * Declares the contract of a local socket client: a disposable interface whose members address
 * controllers, their items and a history store by name. It also declares a CommandType enum and
 * three event-handler delegates whose argument types come from the Models namespace. Every member
 * except the two RemoveItem overloads takes an optional timeout as its last parameter, and the
 * documented rule is that null means the client's default. Execute, ExecuteEngine and ExecuteEx
 * return plain object, so callers must cast the result themselves.
 */
using System;
using System.Data;

namespace CaoSQLExternalTriggerDispatcher.LocalSocket
{
    using CaoSQLExternalTriggerDispatcher.LocalSocket.Models;

    public enum CommandType
    {
        Snapshot = 0,
        Start = 1,
        Stop = 2,
    }

    public delegate void OnChangeItemEventHandler(object sender, OnChangeItemEventArgs e);

    public delegate void OnChangeStateEventHandler(object sender, OnChangeStateEventArgs e);

    public delegate void OnMessageEventHandler(object sender, OnMessageEventArgs e);

    public interface ILocalSocketClient : IDisposable
    {
        /// <summary>
        /// A null timeout uses the client's default timeout.
        /// </summary>
        void AddItem(string controllerName, AddItemModel model, int? timeout = null);

        void ControllerSnapshot(string controllerName, int? timeout = null);

        void ControllerStart(string controllerName, int? timeout = null);

        void ControllerStop(string controllerName, int? timeout = null);

        object Execute(string controllerName, string command, object args, int? timeout = null);

        object ExecuteEngine(string command, int? timeout = null);

        object ExecuteEx(string controllerName, string command, object args, int? timeout = null);

        string[] GetControllerNames(int? timeout = null);

        string[] GetItemNames(string controllerName, int? timeout = null);

        string GetProjectName(int? timeout = null);

        GetValueResponseModel GetValue(GetValueRequestModel req, int? timeout = null);

        DataTable HistoryExecute(string command, int? timeout = null);

        /// <summary>
        /// index defaults to 1 here and on HistoryGetMaxCount and HistoryGetTableName, so callers
        /// that omit it all target index 1.
        /// </summary>
        string HistoryGetConnectionString(int index = 1, int? timeout = null);

        int HistoryGetMaxCount(int index = 1, int? timeout = null);

        string HistoryGetTableName(int index = 1, int? timeout = null);

        bool HistoryIsEnable(int? timeout = null);

        void ItemSnapshot(string controllerName, string itemName, int? timeout = null);

        PutValueResponseModel PutValue(PutValueRequestModel req, int? timeout = null);

        PutValueExResponseModel PutValueEx(PutValueExRequestModel req, int? timeout = null);

        /// <summary>
        /// Has no timeout parameter, unlike the other members; the int and string overloads both
        /// fit the object-typed Index on RemoveItemRequestModel.
        /// </summary>
        void RemoveItem(string controllerName, int index);

        void RemoveItem(string controllerName, string index);

        void SetApplicationName(string appname, int? timeout = null);
    }
}
