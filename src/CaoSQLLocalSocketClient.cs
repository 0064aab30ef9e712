/*
 * Keeps a bounded pool of local socket connections and carries the framed message models that
 * travel over them. A background thread in the cache obtains one connection at a time, holding an
 * idle one or opening a new one while the pool is under its limit. It hands that connection to the
 * first waiting caller, and the caller gets it back wrapped so that disposing the wrapper returns
 * it to the pool. Closed connections leave the pool through the ConnectionClosed event, which
 * frees a slot for a new one. The models write and read one message per frame, and the concrete
 * model type is chosen by the numeric command id carried in the frame header.
 */
namespace CaoSQLExternalTriggerDispatcher.LocalSocket {
    using CaoSQLExternalTriggerDispatcher.LocalSocket.Models;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Net.Sockets;
    using System.Threading;

    /// <summary>
    /// Shares up to a fixed number of LocalSocketClient connections among callers. GetCachedClient
    /// queues a request, and the background ClientCreateThread fills it. _syncRoot guards the pool
    /// lists, _waitingQueue guards the request list, and _disposedSyncRoot guards the disposed
    /// flag.
    /// </summary>
    public class LocalSocketClientCache : IDisposable {
        /// <summary>
        /// One pending GetCachedClient request: the creator thread stores a connection in Client
        /// and then sets WaitEvent to wake the caller.
        /// </summary>
        private class WaitingInfo : IDisposable {
            public ManualResetEvent WaitEvent { get; private set; }
            /// <summary>
            /// Written only by the creator thread while it holds the _waitingQueue lock, and null
            /// until a connection is assigned; a request that is still null after the wait ends in
            /// a TimeoutException.
            /// </summary>
            public LocalSocketClient Client { get; set; }
            public WaitingInfo()
            {
                WaitEvent = new ManualResetEvent(false);
            }
            public void Dispose()
            {
                WaitEvent.Dispose();
            }
        }
        /// <summary>
        /// Wrapper handed to callers: each interface member forwards straight to the leased
        /// connection, and disposing the wrapper gives that connection back to the cache instead of
        /// closing it.
        /// </summary>
        private class CachedClient : ILocalSocketClient, IDisposable {
            private LocalSocketClient _client;
            private LocalSocketClientCache _cache;
            public CachedClient(LocalSocketClient client, LocalSocketClientCache cache)
            {
                _client = client;
                _cache = cache;
            }
            /// <summary>
            /// If a wrapper is dropped without Dispose, the finalizer still returns the connection
            /// to the pool.
            /// </summary>
            ~CachedClient()
            {
                Dispose();
            }
            /// <summary>
            /// Returns the connection only on the first call; setting _client to null makes any
            /// later Dispose do nothing. It also means a member called after Dispose throws a
            /// NullReferenceException on the null _client.
            /// </summary>
            public void Dispose()
            {
                if (_client != null) {
                    _cache.ReturnClient(_client);
                    _client = null;
                    _cache = null;
                    GC.SuppressFinalize(this);
                }
            }
            /// <summary>
            /// Every forwarding member below passes its arguments unchanged to the leased
            /// connection, so timeouts and failures come from LocalSocketClient itself.
            /// </summary>
            public void AddItem(string controllerName, AddItemModel model, int? timeout = null)
            {
                _client.AddItem(controllerName, model, timeout);
            }
            public void ControllerSnapshot(string controllerName, int? timeout = null)
            {
                _client.ControllerSnapshot(controllerName, timeout);
            }
            public void ControllerStart(string controllerName, int? timeout = null)
            {
                _client.ControllerStart(controllerName, timeout);
            }
            public void ControllerStop(string controllerName, int? timeout = null)
            {
                _client.ControllerStop(controllerName, timeout);
            }
            public object Execute(string controllerName, string command, object args, int? timeout = null)
            {
                return _client.Execute(controllerName, command, args, timeout);
            }
            public object ExecuteEngine(string command, int? timeout = null)
            {
                return _client.ExecuteEngine(command, timeout);
            }
            public object ExecuteEx(string controllerName, string command, object args, int? timeout = null)
            {
                return _client.ExecuteEx(controllerName, command, args, timeout);
            }
            public string[] GetControllerNames(int? timeout = null)
            {
                return _client.GetControllerNames(timeout);
            }
            public string[] GetItemNames(string controllerName, int? timeout = null)
            {
                return _client.GetItemNames(controllerName, timeout);
            }
            public string GetProjectName(int? timeout = null)
            {
                return _client.GetProjectName(timeout);
            }
            public Models.GetValueResponseModel GetValue(GetValueRequestModel req, int? timeout = null)
            {
                return _client.GetValue(req, timeout);
            }
            public DataTable HistoryExecute(string command, int? timeout = null)
            {
                return _client.HistoryExecute(command, timeout);
            }
            public string HistoryGetConnectionString(int index = 1, int? timeout = null)
            {
                return _client.HistoryGetConnectionString(index, timeout);
            }
            public int HistoryGetMaxCount(int index = 1, int? timeout = null)
            {
                return _client.HistoryGetMaxCount(index, timeout);
            }
            public string HistoryGetTableName(int index = 1, int? timeout = null)
            {
                return _client.HistoryGetTableName(index, timeout);
            }
            public bool HistoryIsEnable(int? timeout = null)
            {
                return _client.HistoryIsEnable(timeout);
            }
            public void ItemSnapshot(string controllerName, string itemName, int? timeout = null)
            {
                _client.ItemSnapshot(controllerName, itemName, timeout);
            }
            public Models.PutValueResponseModel PutValue(PutValueRequestModel req, int? timeout = null)
            {
                return _client.PutValue(req, timeout);
            }
            public Models.PutValueExResponseModel PutValueEx(PutValueExRequestModel req, int? timeout = null)
            {
                return _client.PutValueEx(req, timeout);
            }
            public void RemoveItem(string controllerName, int index)
            {
                _client.RemoveItem(controllerName, index);
            }
            public void RemoveItem(string controllerName, string index)
            {
                _client.RemoveItem(controllerName, index);
            }
            public void SetApplicationName(string appname, int? timeout = null)
            {
                _client.SetApplicationName(appname, timeout);
            }
        }

        /// <summary>
        /// Upper bound on the connections in _createdClientSet, fixed at construction and at least
        /// 1.
        /// </summary>
        readonly int _maxClientCount;
        Thread _clientCreateThread;

        /// <summary>
        /// Set only by Dispose: it ends the creator thread's waits and makes GetUsableClient return
        /// null.
        /// </summary>
        readonly ManualResetEvent _stopEvent = new ManualResetEvent(false);
        /// <summary>
        /// Set while _waitingQueue holds at least one request. It is the creator thread's signal to
        /// hand over the connection it is holding.
        /// </summary>
        readonly ManualResetEvent _waitingEvent = new ManualResetEvent(false);
        /// <summary>
        /// Signalled while another connection may be opened. It starts set, is reset when the pool
        /// reaches _maxClientCount, and is set again by ReleaseClient.
        /// </summary>
        readonly ManualResetEvent _clientCreatableEvent = new ManualResetEvent(true);
        /// <summary>
        /// Pending requests in arrival order. The creator thread fills the first one whose Client
        /// is still null.
        /// </summary>
        readonly List<WaitingInfo> _waitingQueue = new List<WaitingInfo>();
        /// <summary>
        /// Signalled while _usableList is non-empty, so GetUsableClient can wake for an idle
        /// connection instead of opening a new one.
        /// </summary>
        readonly ManualResetEvent _leasableEvent = new ManualResetEvent(false);

        /// <summary>
        /// Read and written under _disposedSyncRoot; once true, GetCachedClient refuses new
        /// requests.
        /// </summary>
        bool _disposed = false;
        readonly object _disposedSyncRoot = new object();

        /// <summary>
        /// Every connection the pool currently owns, whether leased, idle or held by the creator
        /// thread. Only members of this set can be returned to _usableList.
        /// </summary>
        readonly HashSet<LocalSocketClient> _createdClientSet = new HashSet<LocalSocketClient>();
        /// <summary>
        /// Idle connections, taken from the front by PickupUseableClient and appended at the end by
        /// ReturnClient.
        /// </summary>
        readonly List<LocalSocketClient> _usableList = new List<LocalSocketClient>();
        readonly object _syncRoot = new object();

        /// <summary>
        /// A maxClientCount of 0 or below is raised to 1. For example, new
        /// LocalSocketClientCache(-3) allows one connection. The creator thread starts at once, so
        /// a connection is requested before any caller asks for one.
        /// </summary>
        public LocalSocketClientCache(int maxClientCount = 5)
        {
            if (maxClientCount <= 0) {
                maxClientCount = 1;
            }
            _maxClientCount = maxClientCount;

            // The thread is a background thread, so it does not keep the process alive if Dispose
            // is never called.
            _clientCreateThread = new Thread(ClientCreateThread);
            _clientCreateThread.IsBackground = true;
            _clientCreateThread.Start();
        }
        /// <summary>
        /// Only the first call does the teardown, because the thread field is null afterwards.
        /// </summary>
        public void Dispose()
        {
            // Set before stopping the thread, so that requests arriving during teardown are
            // refused.
            lock (_disposedSyncRoot) {
                _disposed = true;
            }
            if (_clientCreateThread != null) {
                _stopEvent.Set();
                // Waits for the creator thread to leave its loop, so that it no longer uses the
                // events disposed below. On its way out it has woken all queued callers, who then
                // throw TimeoutException.
                _clientCreateThread.Join();
                _clientCreateThread = null;
                lock (_syncRoot) {
                    foreach (LocalSocketClient cli in _createdClientSet) {
                        // The handler is detached first, so that closing the connection here does
                        // not re-enter ReleaseClient while the set is being enumerated.
                        cli.ConnectionClosed -= ConnectionClosedHandler;
                        try {
                            cli.Dispose();
                        } catch {
                        }
                    }
                    // Emptied so that a wrapper disposed later gives nothing back to the disposed
                    // cache and does not touch the leasable event.
                    _createdClientSet.Clear();
                }
                // The events are disposed last, after no thread waits on them any more.
                _stopEvent.Dispose();
                _waitingEvent.Dispose();
                _clientCreatableEvent.Dispose();
                _leasableEvent.Dispose();
            }
        }
        /// <summary>
        /// Loop of the creator thread: obtain a connection and hold it until one of three things
        /// happens. On stop it leaves the loop; on close it drops the connection; when a caller is
        /// waiting and the connection is still open, it hands the connection to that caller. A
        /// connection that closed while held is discarded at the top of the next pass, after a
        /// one-second pause, before a new one is fetched.
        /// </summary>
        private void ClientCreateThread()
        {
            using (ManualResetEvent clientClosedEvent = new ManualResetEvent(false)) {
                // Local handler that wakes the WaitAny below when the held connection closes. It
                // is attached to one connection at a time.
                EventHandler eh = (sender, e) => {
                    clientClosedEvent.Set();
                };
                LocalSocketClient client = null;
                while (true) {
                    // A non-null client here is one kept from the last pass because no request was
                    // free to take it.
                    if (client == null) {
                        client = GetUsableClient();
                    }
                    if (client != null) {
                        // The handler is attached before IsOpen is checked. A close that happens
                        // in between is then either seen by IsOpen or signalled through
                        // clientClosedEvent, so it cannot be missed.
                        client.ConnectionClosed += eh;
                        if (!client.IsOpen) {
                            client.ConnectionClosed -= eh;
                            client = null;
                        }
                    }
                    if (client == null) {
                        // With no usable connection, the thread retries once per second until stop
                        // is signalled.
                        if (_stopEvent.WaitOne(1000)) {
                            break;
                        }
                        continue;
                    }

                    WaitHandle[] handles = { _stopEvent, clientClosedEvent, _waitingEvent, };
                    // WaitAny reports the lowest signalled index, so stop (0) wins over a close
                    // (1), and a close wins over a waiting caller (2).
                    int r = WaitHandle.WaitAny(handles);
                    client.ConnectionClosed -= eh;
                    // Reset so that a close of this connection does not wake the wait held for the
                    // next connection.
                    clientClosedEvent.Reset();
                    if (r == 0) {
                        break;
                    }
                    // A connection that closed is not handed out. It stays in client and is
                    // discarded at the top of the next pass.
                    if (client.IsOpen) {
                        lock (_waitingQueue) {
                            // Requests that already hold a Client are skipped, so each request
                            // receives at most one connection.
                            foreach (WaitingInfo info in _waitingQueue) {
                                if (info.Client == null) {
                                    info.Client = client;
                                    client = null;
                                    info.WaitEvent.Set();
                                    break;
                                }
                            }
                        }
                    }
                }
                // A connection still held at shutdown goes back to the idle list, so Dispose finds
                // it in the set and closes it.
                if (client != null) {
                    client.ConnectionClosed -= eh;
                    ReturnClient(client);
                }
                // Wakes every queued caller; those left without a Client throw TimeoutException
                // instead of waiting out their full timeout.
                lock (_waitingQueue) {
                    foreach (WaitingInfo info in _waitingQueue) {
                        info.WaitEvent.Set();
                    }
                }
            }
        }
        /// <summary>
        /// Puts a connection back on the idle list only if the pool still owns it. A connection
        /// that was released after closing, or one returned after Dispose cleared the set, is
        /// ignored.
        /// </summary>
        private void ReturnClient(LocalSocketClient client)
        {
            lock (_syncRoot) {
                if (_createdClientSet.Contains(client)) {
                    _usableList.Add(client);
                    _leasableEvent.Set();
                }
            }
        }
        /// <summary>
        /// Removes a closed connection from the pool and frees its slot. The connection is disposed
        /// outside the lock, and any exception from that dispose is ignored.
        /// </summary>
        private void ReleaseClient(LocalSocketClient client)
        {
            lock (_syncRoot) {
                client.ConnectionClosed -= ConnectionClosedHandler;
                _usableList.Remove(client);
                _createdClientSet.Remove(client);
                // Keeps _leasableEvent in step with the list, so a waiter is not woken for an
                // empty list.
                if (_usableList.Count == 0) {
                    _leasableEvent.Reset();
                }
                // One slot is now free, so GetUsableClient may open a new connection even if the
                // pool was at its limit.
                _clientCreatableEvent.Set();
            }
            try {
                client.Dispose();
            } catch {
            }
        }
        /// <summary>
        /// Subscribed to every pool connection, so a closed connection leaves the pool whether it
        /// is idle, leased or held by the creator thread.
        /// </summary>
        private void ConnectionClosedHandler(object sender, EventArgs e)
        {
            ReleaseClient((LocalSocketClient)sender);
        }
        /// <summary>
        /// Takes the oldest idle connection, or returns null when none is idle. It resets
        /// _leasableEvent when it takes the last one.
        /// </summary>
        private LocalSocketClient PickupUseableClient()
        {
            LocalSocketClient client = null;
            lock (_syncRoot) {
                if (_usableList.Count > 0) {
                    client = _usableList[0];
                    _usableList.RemoveAt(0);
                    if (_usableList.Count == 0) {
                        _leasableEvent.Reset();
                    }
                }
            }
            return client;
        }
        /// <summary>
        /// Reuses an idle connection if one exists. Otherwise it blocks until stop, a free slot or
        /// an idle connection, and after that prefers an idle one over opening a new connection. It
        /// returns null on stop or when opening fails, and the creator thread then retries a second
        /// later.
        /// </summary>
        private LocalSocketClient GetUsableClient()
        {
            LocalSocketClient client = PickupUseableClient();
            if (client != null) {
                return client;
            }
            // WaitAny can wake on the free-slot event even while an idle connection is also
            // available, so the list is checked again before opening anything.
            WaitHandle[] handles = { _stopEvent, _clientCreatableEvent, _leasableEvent, };
            if (WaitHandle.WaitAny(handles) == 0) {
                return null;
            }
            client = PickupUseableClient();
            if (client != null) {
                return client;
            }
            try {
                client = new LocalSocketClient(false, 5000);
                // The close handler is attached before Open, so a close during or right after
                // opening still releases the connection.
                client.ConnectionClosed += ConnectionClosedHandler;
                client.Open();
                lock (_syncRoot) {
                    // A connection that closed before this point has already been through
                    // ReleaseClient, so it is not counted against the limit.
                    if (client.IsOpen) {
                        _createdClientSet.Add(client);
                    }
                    // Example with a limit of 2: when the second connection is added the count
                    // reaches 2, the event is reset, and the next GetUsableClient blocks until a
                    // close frees a slot or a connection is returned.
                    if (_createdClientSet.Count == _maxClientCount) {
                        _clientCreatableEvent.Reset();
                    }
                }
                return client;
            } catch (Exception) {
                client.ConnectionClosed -= ConnectionClosedHandler;
                client.Dispose();
            }
            return null;
        }
        /// <summary>
        /// Queues a request and waits up to timeout milliseconds for the creator thread to fill it.
        /// The default is 5000 ms. It throws InvalidOperationException after Dispose and
        /// TimeoutException if no connection arrives in time.
        /// </summary>
        public ILocalSocketClient GetCachedClient(int timeout = 5000)
        {
            lock (_disposedSyncRoot) {
                if (_disposed) {
                    throw new InvalidOperationException();
                }
            }

            // The using block disposes the request's wait event on every path, including the
            // timeout throw.
            using (WaitingInfo info = new WaitingInfo()) {
                lock (_waitingQueue) {
                    _waitingQueue.Add(info);
                    _waitingEvent.Set();
                }
                // The result of the wait is not used: the Client field alone decides the outcome,
                // checked below.
                info.WaitEvent.WaitOne(timeout);
                // The request leaves the queue before Client is checked, and both happen under the
                // same lock the creator thread uses to assign it. A connection assigned just after
                // the timeout is therefore still returned, not lost.
                lock (_waitingQueue) {
                    _waitingQueue.Remove(info);
                    if (_waitingQueue.Count == 0) {
                        _waitingEvent.Reset();
                    }
                }
                if (info.Client == null) {
                    throw new TimeoutException();
                }
                // The caller owns this wrapper, and disposing it is what puts the connection back
                // into the pool.
                return new CachedClient(info.Client, this);
            }
        }
        private void Client_ConnectionClosed(object sender, EventArgs e)
        {
            lock (_syncRoot) {
                LocalSocketClient client = (LocalSocketClient)sender;
                ReleaseClient(client);
                try {
                    client.Dispose();
                } catch {
                }
            }
        }
    }
}

namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using ORiN2.CAO.Provider.Utility;

    /// <summary>
    /// Gives each concrete model its wire command id; BaseModel.Init reads it by reflection.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    internal class CommandIDAttribute : Attribute
    {
        public int CommandID { get; private set; }
        public CommandIDAttribute(CommandID id)
        {
            // The enum is stored as an int so that it can key the command table directly.
            this.CommandID = (int)id;
        }
    }

    /// <summary>
    /// Base of every wire message. A frame is one SOH byte, a 4-byte command id, a 4-byte serial
    /// number, the serialized payload and one EOT byte. Each subclass maps its properties to and
    /// from the payload object.
    /// </summary>
    public abstract class BaseModel
    {
        /// <summary>
        /// Payload serializer used unless a model overrides CreateSerializer.
        /// </summary>
        protected class DefaultSerializer : ISerializer {
            public void Serialize(Stream st, object obj)
            {
                VariantDeserializer.Serialize(st, obj);
            }
            public object Deserialize(Stream st)
            {
                return VariantDeserializer.Deserialize(st);
            }
            public bool IsMultiRankSuport()
            {
                return false;
            }
        }
        /// <summary>
        /// Payload serializer chosen by models that override CreateSerializer, such as the
        /// ExecuteEx models. It reports that it supports multi-rank arrays.
        /// </summary>
        protected class MultiRankArraySerializer : ISerializer {
            public void Serialize(Stream st, object obj)
            {
                VariantDeserializerEx.Serialize(st, obj);
            }
            public object Deserialize(Stream st)
            {
                return VariantDeserializerEx.Deserialize(st);
            }
            public bool IsMultiRankSuport()
            {
                return true;
            }
        }
        protected interface ISerializer {
            void Serialize(Stream st, object obj);
            object Deserialize(Stream st);
            bool IsMultiRankSuport();
        }
        /// <summary>
        /// Map from command id to concrete model type, filled once by Init and used by ReceiveModel
        /// to create the right model for an incoming frame.
        /// </summary>
        private static Dictionary<int, Type> _commandList = null;

        /// <summary>
        /// A frame must begin with SOH and end with EOT, or ReceiveModel rejects it with a protocol
        /// error.
        /// </summary>
        internal const byte SOH = 1; // Start Of Header
        internal const byte EOT = 4; // End Of Transmission

        /// <summary>
        /// Fixed per instance in the constructor, and the same serializer is used for sending and
        /// receiving that model.
        /// </summary>
        private ISerializer _serializer;

        /// <summary>
        /// Written into every frame header and restored on receipt, so that a response can be
        /// matched to its request.
        /// </summary>
        internal int CommunicationSerialNumber { get; set; }

        /// <summary>
        /// Payload to send. Its shape must match what the paired SetObjectData reads on the other
        /// side.
        /// </summary>
        internal abstract object GetObjectData();
        internal abstract void SetObjectData(object objData);

        /// <summary>
        /// Returns the id from the type's own CommandID attribute. Inherited attributes are not
        /// looked up, so every concrete subclass needs its own attribute, or ArgumentException is
        /// thrown.
        /// </summary>
        private static int GetCommandId(Type t)
        {
            Object[] attrs = t.GetCustomAttributes(typeof(CommandIDAttribute), false);
            if (attrs == null) {
                throw new ArgumentException();
            }
            foreach (Object attr in attrs) {
                if (attr is CommandIDAttribute) {
                    return ((CommandIDAttribute)attr).CommandID;
                }
            }
            throw new ArgumentException();
        }

        private static int GetCommandId(BaseModel model)
        {
            return BaseModel.GetCommandId(model.GetType());
        }

        /// <summary>
        /// Builds the command table on first use by scanning the executing assembly for every
        /// non-abstract BaseModel subclass. Two types with the same id cause an ArgumentException.
        /// </summary>
        private static void Init()
        {
            // The null check sits inside the lock, so concurrent first calls build the table only
            // once.
            lock (typeof(BaseModel)) {
                if (_commandList != null) {
                    return;
                }
                _commandList = new Dictionary<int, Type>();
                Type[] types = Assembly.GetExecutingAssembly().GetTypes();
                foreach (Type t in types) {
                    if (!t.IsAbstract && t.IsSubclassOf(typeof(BaseModel))) {
                        int id = BaseModel.GetCommandId(t);
                        if (_commandList.ContainsKey(id)) {
                            throw new ArgumentException();
                        }
                        _commandList[id] = t;
                    }
                }
            }
        }
        /// <summary>
        /// Called from the base constructor, before any subclass constructor body runs, so an
        /// override must not depend on subclass fields.
        /// </summary>
        protected virtual ISerializer CreateSerializer()
        {
            return new DefaultSerializer();
        }
        /// <summary>
        /// Every model construction, including the one ReceiveModel makes through Activator, makes
        /// sure the command table exists.
        /// </summary>
        public BaseModel()
        {
            Init();
            _serializer = this.CreateSerializer();
        }
        private void Serialize(Stream st, object obj)
        {
            _serializer.Serialize(st, obj);
        }
        private object Deserialize(Stream st)
        {
            return _serializer.Deserialize(st);
        }
        /// <summary>
        /// Writes one whole frame and then flushes. The header is 1 + 4 + 4 = 9 bytes ahead of the
        /// payload, plus one trailing EOT byte.
        /// </summary>
        public void SendModel(Stream st)
        {
            st.Write(new byte[] { BaseModel.SOH }, 0, 1);
            // BitConverter uses the machine's byte order, and ReceiveModel reads the id back with
            // the same BitConverter.
            st.Write(BitConverter.GetBytes(BaseModel.GetCommandId(this)), 0, 4);
            st.Write(BitConverter.GetBytes(CommunicationSerialNumber), 0, 4);
            this.Serialize(st, GetObjectData());
            st.Write(new byte[] { BaseModel.EOT }, 0, 1);
            st.Flush();
        }
        /// <summary>
        /// Loops until exactly len bytes have arrived, because a single Stream.Read may return
        /// fewer. If the stream ends first, it throws IndexOutOfRangeException.
        /// </summary>
        private static byte[] Read(Stream st, int len)
        {
            byte[] buf = new byte[len];
            int count = 0;
            while (count < len) {
                int len2 = st.Read(buf, count, len - count);
                if (len2 == 0) {
                    throw new IndexOutOfRangeException();
                }
                count += len2;
            }
            return buf;
        }
        /// <summary>
        /// Reads one frame and returns the model registered for its command id, filled from the
        /// payload.
        /// </summary>
        public static BaseModel ReceiveModel(Stream st)
        {
            Init();
            // The wait for the SOH byte uses the stream's current timeout. A result of -1 means
            // the stream has ended and is reported as ConnectionClosedException; any other byte is
            // a protocol error.
            int ch = st.ReadByte();
            if (ch != BaseModel.SOH) {
                if (ch < 0) {
                    throw new ConnectionClosedException();
                } else {
                    throw new ArgumentException("Protocol error.");
                }
            }
            // Once a frame has started, the rest of it must arrive within 5000 ms per read; the
            // caller's timeout is restored at the end.
            int prevTimeout = 0;
            if (st.CanTimeout) {
                prevTimeout = st.ReadTimeout;
                st.ReadTimeout = 5000;
            }
            int commandId = BitConverter.ToInt32(Read(st, 4), 0);
            // An id with no registered type makes the dictionary lookup throw KeyNotFoundException
            // before the null check is reached.
            BaseModel model = Activator.CreateInstance(_commandList[commandId]) as BaseModel;
            if (model == null) {
                throw new ArgumentException("invalid command.");
            }
            model.CommunicationSerialNumber = BitConverter.ToInt32(Read(st, 4), 0);
            // The fresh model's own serializer decodes the payload, so the Ex models read
            // multi-rank arrays.
            model.SetObjectData(model.Deserialize(st));
            // The EOT check runs after the payload has been decoded, so a payload of the wrong
            // length shows up here as a protocol error.
            if (st.ReadByte() != BaseModel.EOT) {
                throw new ArgumentException("Protocol error.");
            }
            if (st.CanTimeout) {
                st.ReadTimeout = prevTimeout;
            }
            return model;
        }
    }
    /// <summary>
    /// Settings for a new item, sent as a flat array through GetParameter. Enum-typed properties
    /// are stored as int fields so that the array carries plain integers.
    /// </summary>
    public class AddItemModel
    {
        private string _itemName;
        private bool _caoVariableEnabled;
        private string _caoVariableName;
        private string _caoVariableOption;
        private int _caoVariableParentType;
        private string _caoVariableParentName;
        private string _description;
        private int _readWriteAttribute;
        private string _linkItemSetting;
        private bool _initializationExistance;
        private string _initializeValue;
        private int _initializeType;
        private bool _useEmpty;
        private bool _useHistory;
        private bool _raiseOnChangeEvent;
        private int _forceChange;
        private bool _deadband;
        private double _deadbandMin;
        private double _deadbandMax;
        private bool _minmax;
        private double _minmaxMin;
        private double _minmaxMax;
        private bool _chatteringEnabled;
        private int _chatteringValue;
        private bool _maskingEnabled;
        private int _maskingValue;
        private bool _bCDConversionEnabled;
        private int _calculationOperator1;
        private string _calculationValue1;
        private bool _convertWriteDataTypeEnabled;
        private int _convertWriteDataType;
        private bool _convertReadDataTypeEnabled;
        private int _convertReadDataType;
        private bool _comparationInArrayEnabled;
        private bool _extractLinking;
        private bool _deactivate;
        private int _itemType;
        private int _linkPropType;
        private int _calculationOperator2;
        private string _calculationValue2;

        public string ItemName
        {
            get {
                return _itemName;
            }
            set {
                _itemName = value;
            }
        }

        public bool CaoVariableEnabled
        {
            get {
                return _caoVariableEnabled;
            }
            set {
                _caoVariableEnabled = value;
            }
        }

        public string CaoVariableName
        {
            get {
                return _caoVariableName;
            }
            set {
                _caoVariableName = value;
            }
        }

        public string CaoVariableOption
        {
            get {
                return _caoVariableOption;
            }
            set {
                _caoVariableOption = value;
            }
        }

        /// <summary>
        /// Each enum property below stores the value cast to int, and its getter casts the stored
        /// int back to the enum.
        /// </summary>
        public CaoVariableParentType CaoVariableParentType
        {
            get {
                return (CaoVariableParentType)_caoVariableParentType;
            }
            set {
                _caoVariableParentType = (int)value;
            }
        }

        public string CaoVariableParentName
        {
            get {
                return _caoVariableParentName;
            }
            set {
                _caoVariableParentName = value;
            }
        }

        public string Description
        {
            get {
                return _description;
            }
            set {
                _description = value;
            }
        }

        public ReadWriteAttribute ReadWriteAttribute
        {
            get {
                return (ReadWriteAttribute)_readWriteAttribute;
            }
            set {
                _readWriteAttribute = (int)value;
            }
        }

        public string LinkItemSetting
        {
            get {
                return _linkItemSetting;
            }
            set {
                _linkItemSetting = value;
            }
        }

        public bool InitializationExistance
        {
            get {
                return _initializationExistance;
            }
            set {
                _initializationExistance = value;
            }
        }

        public string InitializeValue
        {
            get {
                return _initializeValue;
            }
            set {
                _initializeValue = value;
            }
        }

        public VariantType InitializeType
        {
            get {
                return (VariantType)_initializeType;
            }
            set {
                _initializeType = (int)value;
            }
        }

        public bool UseEmpty
        {
            get {
                return _useEmpty;
            }
            set {
                _useEmpty = value;
            }
        }

        public bool UseHistory
        {
            get {
                return _useHistory;
            }
            set {
                _useHistory = value;
            }
        }

        public bool RaiseOnChangeEvent
        {
            get {
                return _raiseOnChangeEvent;
            }
            set {
                _raiseOnChangeEvent = value;
            }
        }

        public ForceChangeType ForceChange
        {
            get {
                return (ForceChangeType)_forceChange;
            }
            set {
                _forceChange = (int)value;
            }
        }

        public bool Deadband
        {
            get {
                return _deadband;
            }
            set {
                _deadband = value;
            }
        }

        public double DeadbandMin
        {
            get {
                return _deadbandMin;
            }
            set {
                _deadbandMin = value;
            }
        }

        public double DeadbandMax
        {
            get {
                return _deadbandMax;
            }
            set {
                _deadbandMax = value;
            }
        }

        public bool Minmax
        {
            get {
                return _minmax;
            }
            set {
                _minmax = value;
            }
        }

        public double MinmaxMin
        {
            get {
                return _minmaxMin;
            }
            set {
                _minmaxMin = value;
            }
        }

        public double MinmaxMax
        {
            get {
                return _minmaxMax;
            }
            set {
                _minmaxMax = value;
            }
        }

        public bool ChatteringEnabled
        {
            get {
                return _chatteringEnabled;
            }
            set {
                _chatteringEnabled = value;
            }
        }

        public int ChatteringValue
        {
            get {
                return _chatteringValue;
            }
            set {
                _chatteringValue = value;
            }
        }

        public bool MaskingEnabled
        {
            get {
                return _maskingEnabled;
            }
            set {
                _maskingEnabled = value;
            }
        }

        public int MaskingValue
        {
            get {
                return _maskingValue;
            }
            set {
                _maskingValue = value;
            }
        }

        public bool BCDConversionEnabled
        {
            get {
                return _bCDConversionEnabled;
            }
            set {
                _bCDConversionEnabled = value;
            }
        }

        public Operator CalculationOperator1
        {
            get {
                return (Operator)_calculationOperator1;
            }
            set {
                _calculationOperator1 = (int)value;
            }
        }

        public string CalculationValue1
        {
            get {
                return _calculationValue1;
            }
            set {
                _calculationValue1 = value;
            }
        }

        public bool ConvertWriteDataTypeEnabled
        {
            get {
                return _convertWriteDataTypeEnabled;
            }
            set {
                _convertWriteDataTypeEnabled = value;
            }
        }

        public VariantType ConvertWriteDataType
        {
            get {
                return (VariantType)_convertWriteDataType;
            }
            set {
                _convertWriteDataType = (int)value;
            }
        }

        public bool ConvertReadDataTypeEnabled
        {
            get {
                return _convertReadDataTypeEnabled;
            }
            set {
                _convertReadDataTypeEnabled = value;
            }
        }

        public VariantType ConvertReadDataType
        {
            get {
                return (VariantType)_convertReadDataType;
            }
            set {
                _convertReadDataType = (int)value;
            }
        }

        public bool ComparationInArrayEnabled
        {
            get {
                return _comparationInArrayEnabled;
            }
            set {
                _comparationInArrayEnabled = value;
            }
        }

        public bool ExtractLinking
        {
            get {
                return _extractLinking;
            }
            set {
                _extractLinking = value;
            }
        }

        public bool Deactivate
        {
            get {
                return _deactivate;
            }
            set {
                _deactivate = value;
            }
        }

        public ItemType ItemType
        {
            get {
                return (ItemType)_itemType;
            }
            set {
                _itemType = (int)value;
            }
        }

        public LinkPropType LinkPropType
        {
            get {
                return (LinkPropType)_linkPropType;
            }
            set {
                _linkPropType = (int)value;
            }
        }

        public Operator CalculationOperator2
        {
            get {
                return (Operator)_calculationOperator2;
            }
            set {
                _calculationOperator2 = (int)value;
            }
        }

        public string CalculationValue2
        {
            get {
                return _calculationValue2;
            }
            set {
                _calculationValue2 = value;
            }
        }

        /// <summary>
        /// Packs all 40 settings by position, and the receiver relies on these indices. The
        /// read-conversion pair sits at indices 29–30, before the write-conversion pair at 31–32,
        /// even though the fields are declared the other way round.
        /// </summary>
        internal object[] GetParameter()
        {
            return new object[] {
                _itemName,
                _caoVariableEnabled,
                _caoVariableName,
                _caoVariableOption,
                _caoVariableParentType,
                _caoVariableParentName,
                _description,
                _readWriteAttribute,
                _linkItemSetting,
                _initializationExistance,
                _initializeValue,
                _initializeType,
                _useEmpty,
                _useHistory,
                _raiseOnChangeEvent,
                _forceChange,
                _deadband,
                _deadbandMin,
                _deadbandMax,
                _minmax,
                _minmaxMin,
                _minmaxMax,
                _chatteringEnabled,
                _chatteringValue,
                _maskingEnabled,
                _maskingValue,
                _bCDConversionEnabled,
                _calculationOperator1,
                _calculationValue1,
                _convertReadDataTypeEnabled,
                _convertReadDataType,
                _convertWriteDataTypeEnabled,
                _convertWriteDataType,
                _comparationInArrayEnabled,
                _extractLinking,
                _deactivate,
                _itemType,
                _linkPropType,
                _calculationOperator2,
                _calculationValue2,
            };
        }
    }
    /// <summary>
    /// Request carrying a controller name and an argument object, sent as a two-element array.
    /// </summary>
    [CommandID(CommandID.AddItemRequest)]
    class AddItemRequestModel : BaseRequestModel
    {
        public string ControllerName
        {
            get; set;
        }

        public object Args
        {
            get; set;
        }

        internal override object GetObjectData()
        {
            return new object[] {
                ControllerName,
                Args
            };
        }

        internal override void SetObjectData(object objData)
        {
            // The direct casts throw InvalidCastException if the payload is not an object array
            // with a string first.
            object[] p = (object[])objData;
            this.ControllerName = (string)p[0];
            this.Args = p[1];
        }
    }
    /// <summary>
    /// Response with an empty payload; the frame header alone confirms the request.
    /// </summary>
    [CommandID(CommandID.Ack)]
    class AckModel : BaseResponseModel
    {
        internal override object GetObjectData()
        {
            return null;
        }

        internal override void SetObjectData(object objData)
        {
        }
    }
    /// <summary>
    /// Raised by ReceiveModel when the stream has ended before a frame starts.
    /// </summary>
    public class ConnectionClosedException : Exception
    {
        public ConnectionClosedException()
        {
        }
    }
    public abstract class BaseRequestModel : BaseModel {
        protected BaseRequestModel() { }
    }
    public abstract class BaseResponseModel : BaseModel {
        protected BaseResponseModel() { }
    }
    /// <summary>
    /// Marks the models the service sends of its own accord: events and keep-alive frames.
    /// </summary>
    public interface IEventSource {
    }
    /// <summary>
    /// Message event, sent as an 8-element array in the order of the constructor parameters.
    /// </summary>
    [CommandID(CommandID.OnMessage)]
    public class CaoSQLMessageEventModel : BaseResponseModel, IEventSource {
        public string ControllerName { get; set; }
        public object DateTime { get; set; }
        public string Description { get; set; }
        public string Destination { get; set; }
        public int Number { get; set; }
        public int SerialNumber { get; set; }
        public string Source { get; set; }
        public object Value { get; set; }

        public CaoSQLMessageEventModel() { }

        public CaoSQLMessageEventModel(string controllerName, object datetime, string desc, string dest, int number, int serialNumber, string src, object value)
        {
            this.ControllerName = controllerName;
            this.DateTime = datetime;
            this.Description = desc;
            this.Destination = dest;
            this.Number = number;
            this.SerialNumber = serialNumber;
            this.Source = src;
            this.Value = value;
        }

        internal override object GetObjectData()
        {
            return new object[] {
                this.ControllerName,
                this.DateTime,
                this.Description,
                this.Destination,
                this.Number,
                this.SerialNumber,
                this.Source,
                this.Value,
            };
        }

        internal override void SetObjectData(object objData)
        {
            // Strings and integers go through Convert, so any convertible value is accepted.
            // DateTime and Value keep whatever object the deserializer produced.
            object[] datas = objData as object[];
            this.ControllerName = System.Convert.ToString(datas[0]);
            this.DateTime = datas[1];
            this.Description = System.Convert.ToString(datas[2]);
            this.Destination = System.Convert.ToString(datas[3]);
            this.Number = System.Convert.ToInt32(datas[4]);
            this.SerialNumber = System.Convert.ToInt32(datas[5]);
            this.Source = System.Convert.ToString(datas[6]);
            this.Value = datas[7];
        }
    }
    /// <summary>
    /// Item-change event with a two-string payload.
    /// </summary>
    [CommandID(CommandID.OnChangeItem)]
    class ChangeItemEventModel : BaseResponseModel, IEventSource
    {
        public string ControllerName { get; set; }
        public string ItemName { get; set; }

        public ChangeItemEventModel()
        {
        }

        public ChangeItemEventModel(string ctrlName, string itemName)
        {
            this.ControllerName = ctrlName;
            this.ItemName = itemName;
        }

        internal override object GetObjectData()
        {
            // Sent as a string array rather than an object array, so the receiving side must get
            // back a string array.
            return new string[] {
                this.ControllerName,
                this.ItemName
            };
        }

        internal override void SetObjectData(object objData)
        {
            // If the payload is not a string array, strs is null and the index access throws
            // NullReferenceException.
            string[] strs = objData as string[];
            this.ControllerName = strs[0];
            this.ItemName = strs[1];
        }
    }
    /// <summary>
    /// State-change event carrying a controller name and a numeric state.
    /// </summary>
    [CommandID(CommandID.OnChangeState)]
    class ChangeStateEventModel : BaseResponseModel, IEventSource
    {
        public string ControllerName { get; set; }
        public int State { get; set; }

        public ChangeStateEventModel()
        {
        }

        public ChangeStateEventModel(string ctrlName, int state)
        {
            this.ControllerName = ctrlName;
            this.State = state;
        }

        internal override object GetObjectData()
        {
            return new object[] {
                this.ControllerName,
                this.State
            };
        }

        internal override void SetObjectData(object objData)
        {
            object[] datas = objData as object[];
            this.ControllerName = System.Convert.ToString(datas[0]);
            this.State = System.Convert.ToInt32(datas[1]);
        }
    }
    /// <summary>
    /// Request for a command on a controller item, sent as a four-element array with the command as
    /// an int at index 2.
    /// </summary>
    [CommandID(CommandID.CommandExecuteRequest)]
    class CommandExecuteRequestModel : BaseRequestModel
    {
        public string ControllerName
        {
            get; set;
        }

        public string ItemName
        {
            get; set;
        }

        public CommandType Command
        {
            get; set;
        }

        public object Args
        {
            get; set;
        }

        internal override object GetObjectData()
        {
            return new object[] {
                ControllerName,
                ItemName,
                (int)Command,
                Args,
            };
        }

        internal override void SetObjectData(object objData)
        {
            object[] p = (object[])objData;
            this.ControllerName = (string)p[0];
            this.ItemName = (string)p[1];
            // Unboxing to the enum works only when index 2 holds a boxed int, which GetObjectData
            // sends. Any other numeric type throws InvalidCastException.
            this.Command = (CommandType)p[2];
            this.Args = p[3];
        }
    }
    /// <summary>
    /// Uses the same payload as ErrorModel, but has its own command id, so a receiver can tell a
    /// connection error from other errors.
    /// </summary>
    [CommandID(CommandID.ConnectionError)]
    class ConnectionErrorModel : ErrorModel {
    }
    /// <summary>
    /// Error response carrying a message and an HRESULT value, sent as a two-element array.
    /// </summary>
    [CommandID(CommandID.Error)]
    class ErrorModel : BaseResponseModel
    {
        public string ErrorMsg
        {
            get; set;
        }

        public int HResult
        {
            get; set;
        }

        internal override object GetObjectData()
        {
            return new object[] {
                this.ErrorMsg,
                this.HResult
            };
        }

        internal override void SetObjectData(object objData)
        {
            object[] p = (object[])objData;
            // Convert lets the HRESULT arrive as any numeric type that fits in an int.
            this.ErrorMsg = System.Convert.ToString(p[0]);
            this.HResult = System.Convert.ToInt32(p[1]);
        }
    }
    /// <summary>
    /// Differs from ExecuteRequestModel only in its command id and in using the multi-rank array
    /// serializer for its payload.
    /// </summary>
    [CommandID(CommandID.ExecuteExRequest)]
    internal class ExecuteExRequestModel : ExecuteRequestModel {
        protected override ISerializer CreateSerializer()
        {
            return new MultiRankArraySerializer();
        }
    }
    /// <summary>
    /// Response counterpart of ExecuteExRequestModel; it also swaps in the multi-rank array
    /// serializer, so both directions encode arrays the same way.
    /// </summary>
    [CommandID(CommandID.ExecuteExResponse)]
    internal class ExecuteExResponseModel : ExecuteResponseModel {
        protected override ISerializer CreateSerializer()
        {
            return new MultiRankArraySerializer();
        }
    }
}
