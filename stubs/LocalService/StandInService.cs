// Stand-in for the local service, which cannot be had here. It keeps a project of controllers,
// their items and one history table in memory and answers the library's requests with the
// library's own models, computing each answer from what the callers sent.
namespace LocalService
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Threading.Tasks;
    using CaoSQLExternalTriggerDispatcher.LocalSocket;
    using CaoSQLExternalTriggerDispatcher.LocalSocket.Models;

    public class StandInService
    {
        private const int E_NOTIMPL = unchecked((int)0x80004001);
        private const int E_ACCESSDENIED = unchecked((int)0x80070005);
        private const int E_INVALIDARG = unchecked((int)0x80070057);
        private const int HistoryIndex = 1;
        private const int HistoryMaxCount = 100;
        private static readonly string[] HistoryColumns = { "DateTime", "ControllerName", "ItemName", "Value" };

        /// <summary>
        /// The .NET type of each VariantType, by its value.
        /// </summary>
        private static readonly Type[] VariantTypes = {
            typeof(bool), typeof(sbyte), typeof(byte), typeof(short), typeof(ushort), typeof(int), typeof(uint),
            typeof(float), typeof(double), typeof(string), typeof(DateTime), typeof(decimal), typeof(object),
        };

        private class Connection
        {
            public int Id;
            public TcpClient Client;
            public readonly object WriteLock = new object();
            public string ApplicationName = string.Empty;
            public volatile bool Registered;
        }

        /// <summary>
        /// A controller or an item: its stored properties by name, and an item's list of items.
        /// </summary>
        private class Node
        {
            public readonly Dictionary<string, object> Properties = new Dictionary<string, object>();
            public readonly List<Node> Items = new List<Node>();
            public bool UseHistory;
            public bool RaiseOnChangeEvent;
            public string Name { get { return (string)Properties[ItemProperties.Name]; } }
        }

        private readonly string _projectName;
        private readonly List<Node> _controllers = new List<Node>();
        private readonly List<object[]> _history = new List<object[]>();
        private readonly List<Connection> _connections = new List<Connection>();
        private readonly object _sync = new object();
        private TcpListener _listener;
        private Thread _acceptThread;
        private Timer _keepAlive;
        private int _connectionCount;
        private int _messageCount;

        public StandInService(string projectName, params string[] controllerNames)
        {
            _projectName = projectName;
            foreach (var name in controllerNames)
            {
                var controller = new Node();
                controller.Properties[ControllerProperties.Name] = name;
                controller.Properties[ControllerProperties.State] = CaoSQLCtrlState.Deactive;
                _controllers.Add(controller);
            }
        }

        private string TableName { get { return _projectName + "_History"; } }

        /// <summary>
        /// Listens on this machine at the port the library's clients read from the registry.
        /// </summary>
        public void Start()
        {
            _listener = new TcpListener(IPAddress.Loopback, LocalSocketClient.GetServerPort());
            _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _listener.Start();
            _acceptThread = new Thread(AcceptLoop) { IsBackground = true };
            _acceptThread.Start();
            _keepAlive = new Timer(state => Broadcast(new KeepAliveModel(), false), null, 3000, 3000);
        }

        public void Stop()
        {
            _keepAlive.Dispose();
            _listener.Stop();
            // Once the accept thread has ended, no connection is added behind the list's back.
            _acceptThread.Join();
            Connection[] connections;
            lock (_connections)
            {
                connections = _connections.ToArray();
            }
            foreach (var connection in connections)
            {
                Drop(connection);
            }
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    var connection = new Connection { Client = _listener.AcceptTcpClient(), Id = Interlocked.Increment(ref _connectionCount) };
                    lock (_connections)
                    {
                        _connections.Add(connection);
                    }
                    Console.WriteLine("#{0} connected", connection.Id);
                    new Thread(() => Serve(connection)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        private void Drop(Connection connection)
        {
            lock (_connections)
            {
                if (!_connections.Remove(connection))
                {
                    return;
                }
            }
            try
            {
                connection.Client.Client.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            { }
            connection.Client.Close();
            Console.WriteLine("#{0} dropped", connection.Id);
        }

        private void Serve(Connection connection)
        {
            try
            {
                var stream = connection.Client.GetStream();
                while (true)
                {
                    var request = BaseModel.ReceiveModel(stream);
                    BaseModel answer;
                    try
                    {
                        lock (_sync)
                        {
                            answer = Dispatch(connection, request);
                        }
                        answer.CommunicationSerialNumber = request.CommunicationSerialNumber;
                        Send(connection, answer);
                    }
                    catch (Exception e) when (!(e is IOException))
                    {
                        answer = new ErrorModel { ErrorMsg = e.Message, HResult = e.HResult, CommunicationSerialNumber = request.CommunicationSerialNumber };
                        Send(connection, answer);
                    }
                    Console.WriteLine("#{0} {1} {2} -> {3}", connection.Id, request.GetType().Name.Replace("RequestModel", ""),
                        Describe(request.GetObjectData()), answer is ErrorModel ? "error: " + ((ErrorModel)answer).ErrorMsg
                        : answer is AckModel ? "ack" : Describe(answer.GetObjectData()));
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("#{0} {1}", connection.Id, e is ConnectionClosedException ? "closed" : e.Message);
            }
            finally
            {
                Drop(connection);
            }
        }

        private static string Describe(object value)
        {
            var array = value as Array;
            if (array != null)
            {
                return "[" + string.Join(", ", array.Cast<object>().Select(Describe)) + "]";
            }
            return value == null ? "null" : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The frame is made whole before it is written, so a value the model's serializer refuses
        /// leaves nothing on the wire, and writes from other threads do not mix with it.
        /// </summary>
        private static void Send(Connection connection, BaseModel model)
        {
            var frame = new MemoryStream();
            model.SendModel(frame);
            lock (connection.WriteLock)
            {
                frame.WriteTo(connection.Client.GetStream());
            }
        }

        private void Broadcast(BaseModel model, bool registeredOnly = true)
        {
            Connection[] connections;
            lock (_connections)
            {
                connections = _connections.Where(c => c.Registered || !registeredOnly).ToArray();
            }
            foreach (var connection in connections)
            {
                try
                {
                    Send(connection, model);
                }
                catch (Exception e)
                {
                    // A broken connection is dropped by its own thread.
                    Console.WriteLine("#{0} {1} not sent: {2}", connection.Id, model.GetType().Name, e.Message);
                }
            }
        }

        private BaseModel Dispatch(Connection connection, BaseModel request)
        {
            switch (request)
            {
                case SetApplicationNameRequestModel m:
                    connection.ApplicationName = m.ApplicationName;
                    return new AckModel();
                case RegistEventRequestModel _:
                    connection.Registered = true;
                    return new AckModel();
                case UnregistEventRequestModel _:
                    connection.Registered = false;
                    return new AckModel();
                case GetProjectNameRequestModel _:
                    return new GetProjectNameResponseModel(_projectName);
                case GetControllerNamesRequestModel _:
                    return new GetControllerNamesResponseModel { ControllerNames = _controllers.Select(c => c.Name).ToArray() };
                case GetItemNamesRequestModel m:
                    return new GetItemNamesResponseModel { ItemNames = FindController(m.ControllerName).Items.Select(i => i.Name).ToArray() };
                case GetValueRequestModel m:
                    return GetValue(m);
                case PutValueRequestModel m:
                    return PutValue(m);
                case ExecuteRequestModel m:
                    return Execute(connection, m);
                case CommandExecuteRequestModel m:
                    CommandExecute(m);
                    return new AckModel();
                case AddItemRequestModel m:
                    AddItem(m);
                    return new AckModel();
                case RemoveItemRequestModel m:
                    var controller = FindController(m.ControllerName);
                    controller.Items.Remove(m.Index is int ? ItemAt(controller, (int)m.Index) : FindItem(controller, Convert.ToString(m.Index)));
                    return new AckModel();
                case HistoryIsEnableRequestModel _:
                    return new HistoryIsEnableResponseModel { IsEnabled = true };
                case HistoryGetTableNameRequestModel m:
                    CheckHistoryIndex(m.Index);
                    return new HistoryGetTableNameResponseModel { TableName = TableName };
                case HistoryGetConnectionStringRequestModel m:
                    CheckHistoryIndex(m.Index);
                    return new HistoryGetConnectionStringResponseModel { ConnectionString = "Data Source=" + _projectName + ";Table=" + TableName };
                case HistoryGetMaxCountRequestModel m:
                    CheckHistoryIndex(m.Index);
                    return new HistoryGetMaxCountResponseModel { Count = HistoryMaxCount };
                case HistoryExecuteRequestModel m:
                    // The command text is logged with the request; the answer is every kept row.
                    return new HistoryExecuteResponseModel { Result = new object[] { HistoryColumns }.Concat(_history).ToArray() };
            }
            throw new COMException(request.GetType().Name + " is not supported.", E_NOTIMPL);
        }

        private Node FindController(string name)
        {
            var controller = _controllers.Find(c => c.Name == name);
            if (controller == null)
            {
                throw new COMException("Unknown controller " + name + ".", E_INVALIDARG);
            }
            return controller;
        }

        private static Node FindItem(Node controller, string name)
        {
            var item = controller.Items.Find(i => i.Name == name);
            if (item == null)
            {
                throw new COMException("Unknown item " + name + " in " + controller.Name + ".", E_INVALIDARG);
            }
            return item;
        }

        private static Node ItemAt(Node controller, int index)
        {
            if (index < 0 || index >= controller.Items.Count)
            {
                throw new COMException("No item at " + index + " in " + controller.Name + ".", E_INVALIDARG);
            }
            return controller.Items[index];
        }

        private static void CheckHistoryIndex(int index)
        {
            if (index != HistoryIndex)
            {
                throw new COMException("Unknown history " + index + ".", E_INVALIDARG);
            }
        }

        /// <summary>
        /// An empty item name reads a controller property; Index and Count are computed from the
        /// lists. A multi-rank value is read only when the request is the Ex one.
        /// </summary>
        private object ReadProperty(string controllerName, string itemName, string property, bool multiRank)
        {
            var controller = FindController(controllerName);
            var node = string.IsNullOrEmpty(itemName) ? controller : FindItem(controller, itemName);
            var list = node == controller ? _controllers : controller.Items;
            object value;
            if (property == ControllerProperties.Index)
            {
                value = list.IndexOf(node);
            }
            else if (node == controller && property == ControllerProperties.Count)
            {
                value = controller.Items.Count;
            }
            else if (!node.Properties.TryGetValue(property, out value))
            {
                throw new COMException("Unknown property " + property + ".", E_INVALIDARG);
            }
            var array = value as Array;
            if (array != null && array.Rank > 1 && !multiRank)
            {
                throw new COMException("A multi-rank value needs GetValueEx.", E_INVALIDARG);
            }
            return value;
        }

        private GetValueResponseModel GetValue(GetValueRequestModel request)
        {
            bool multiRank = request is GetValueExRequestModel;
            var response = multiRank ? new GetValueExResponseModel() : new GetValueResponseModel();
            foreach (var item in request.ItemList)
            {
                bool success = true;
                object value = null;
                int hresult = 0;
                try
                {
                    value = ReadProperty(item.ControllerName, item.ItemName, item.Property, multiRank);
                }
                catch (COMException e)
                {
                    success = false;
                    hresult = e.HResult;
                }
                response.ItemList.Add(new GetValueResponseItemModel(item.ControllerName, item.ItemName, item.Property, success, value, hresult));
            }
            return response;
        }

        private PutValueResponseModel PutValue(PutValueRequestModel request)
        {
            var response = request is PutValueExRequestModel ? new PutValueExResponseModel() : new PutValueResponseModel();
            foreach (var item in request.ItemList)
            {
                int hresult = 0;
                try
                {
                    var controller = FindController(item.ControllerName);
                    var node = FindItem(controller, item.ItemName);
                    if (item.Property != ItemProperties.Value || (int)node.Properties[ItemProperties.Attribute] == CaoSQLItemAttribute.ReadOnly)
                    {
                        throw new COMException(item.Property + " of " + node.Name + " is read-only.", E_ACCESSDENIED);
                    }
                    if (item.IsDelay)
                    {
                        var value = item.Value;
                        Task.Delay(item.DelayTime).ContinueWith(t =>
                        {
                            lock (_sync)
                            {
                                WriteValue(controller, node, value);
                            }
                        });
                    }
                    else
                    {
                        WriteValue(controller, node, item.Value);
                    }
                }
                catch (COMException e)
                {
                    hresult = e.HResult;
                }
                response.ItemList.Add(new PutValueResponseItemModel(item.ControllerName, item.ItemName, item.Property, hresult == 0, hresult));
            }
            return response;
        }

        private void WriteValue(Node controller, Node item, object value)
        {
            var now = DateTime.Now;
            item.Properties[ItemProperties.PrevValue] = item.Properties[ItemProperties.Value];
            item.Properties[ItemProperties.Value] = value;
            item.Properties[ItemProperties.DateTime] = now;
            if (item.UseHistory)
            {
                _history.Add(new object[] { now, controller.Name, item.Name, value });
                if (_history.Count > HistoryMaxCount)
                {
                    _history.RemoveAt(0);
                }
            }
            if (item.RaiseOnChangeEvent)
            {
                Broadcast(new ChangeItemEventModel(controller.Name, item.Name));
            }
        }

        /// <summary>
        /// An empty controller name is the engine. The result is the command and its arguments.
        /// </summary>
        private BaseModel Execute(Connection connection, ExecuteRequestModel request)
        {
            if (request.ControllerName != string.Empty)
            {
                FindController(request.ControllerName);
            }
            int number = ++_messageCount;
            Broadcast(new CaoSQLMessageEventModel(request.ControllerName, DateTime.Now, request.Command, connection.ApplicationName,
                number, number, request.ControllerName, request.Args));
            var result = new object[] { request.Command, request.Args };
            return request is ExecuteExRequestModel ? new ExecuteExResponseModel { Result = result } : new ExecuteResponseModel { Result = result };
        }

        private void CommandExecute(CommandExecuteRequestModel request)
        {
            var controller = FindController(request.ControllerName);
            switch (request.Command)
            {
                case CommandType.Start:
                case CommandType.Stop:
                    int state = request.Command == CommandType.Start ? CaoSQLCtrlState.Active : CaoSQLCtrlState.Deactive;
                    controller.Properties[ControllerProperties.State] = state;
                    Broadcast(new ChangeStateEventModel(controller.Name, state));
                    break;
                case CommandType.Snapshot:
                    var items = string.IsNullOrEmpty(request.ItemName) ? controller.Items : new List<Node> { FindItem(controller, request.ItemName) };
                    foreach (var item in items)
                    {
                        Broadcast(new ChangeItemEventModel(controller.Name, item.Name));
                    }
                    break;
                default:
                    throw new COMException("Unknown command " + request.Command + ".", E_INVALIDARG);
            }
        }

        /// <summary>
        /// Reads the parameters by their positions in AddItemModel.GetParameter.
        /// </summary>
        private void AddItem(AddItemRequestModel request)
        {
            var controller = FindController(request.ControllerName);
            var p = (object[])request.Args;
            var name = (string)p[0];
            if (controller.Items.Exists(i => i.Name == name))
            {
                throw new COMException("Item " + name + " already exists in " + controller.Name + ".", E_INVALIDARG);
            }
            var item = new Node { UseHistory = (bool)p[13], RaiseOnChangeEvent = (bool)p[14] };
            item.Properties[ItemProperties.Name] = name;
            item.Properties[ItemProperties.Description] = p[6];
            item.Properties[ItemProperties.Attribute] = p[7];
            item.Properties[ItemProperties.Value] = (bool)p[9] ? Convert.ChangeType(p[10], VariantTypes[(int)p[11]], CultureInfo.InvariantCulture) : null;
            item.Properties[ItemProperties.PrevValue] = null;
            item.Properties[ItemProperties.DateTime] = DateTime.Now;
            controller.Items.Add(item);
        }
    }
}
