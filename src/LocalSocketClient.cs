/*
 * Connects over TCP to a server on localhost, with the port read from the registry, and turns each
 * public call into a request/response exchange over that one stream. Send tags every request with
 * a serial number, parks a ReponseController under it and blocks; the background EventProc thread
 * reads each incoming model and either wakes the matching waiter or raises one of three events on
 * a new task. Event subscriptions are counted so that the server gets one register request for the
 * first handler and one unregister request when the last handler leaves. Disconnect closes the
 * stream, joins the reader and wakes every pending waiter, so their calls fail instead of hanging.
 * Small event-argument classes and tables of property names and numeric codes follow.
 */
namespace CaoSQLExternalTriggerDispatcher.LocalSocket
{
	using LocalSocket.Models;
	using Microsoft.Win32;
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Net.Sockets;
	using System.Runtime.InteropServices;
	using System.Threading;
	using System.Threading.Tasks;

	public class LocalSocketClient : IDisposable, ILocalSocketClient
	{
		/// <summary>
		/// One pending request: a wait handle plus a slot that the reader thread fills before
		/// signalling. The lock on the instance stops Dispose from freeing the handle while
		/// SetEvent or WaitOne is using it; once disposed, SetEvent does nothing and WaitOne
		/// returns true at once.
		/// </summary>
		private class ReponseController : IDisposable
		{
			private ManualResetEvent Event
			{
				get;
				set;
			}

			public BaseResponseModel Model
			{
				get;
				set;
			}

			public ReponseController()
			{
				this.Event = new ManualResetEvent(false);
			}

			public void SetEvent()
			{
				lock (this)
				{
					if (this.Event != null)
					{
						this.Event.Set();
					}
				}
			}

			/// <summary>
			/// Takes the handle under the lock but waits outside it, so a SetEvent from another
			/// thread, which needs the lock, is never blocked by this wait.
			/// </summary>
			public bool WaitOne(int timeout)
			{
				ManualResetEvent manualResetEvent = null;
				lock (this)
				{
					manualResetEvent = this.Event;
				}

				if (manualResetEvent == null)
				{
					return true;
				}

				return manualResetEvent.WaitOne(timeout);
			}

			public void Dispose()
			{
				lock (this)
				{
					if (this.Event != null)
					{
						this.Event.Dispose();
						this.Event = null;
					}
				}

				GC.SuppressFinalize(this);
			}

			/// <summary>
			/// Runs only when Dispose was skipped; it frees the handle without the lock.
			/// </summary>
			~ReponseController()
			{
				if (this.Event != null)
				{
					this.Event.Dispose();
					this.Event = null;
				}
			}
		}

		public event EventHandler ConnectionClosed;
		/// <summary>
		/// Used when the registry key or value is absent or cannot be converted to an int.
		/// </summary>
		public static readonly int DEFAULT_SERVER_PORT = 5191;
		private const string SERVER_PORT_VALUE_NAME = "LocalServerPort";
		private const string KEY_CAO_SQL = @"Software\CaoSQL";
		/// <summary>
		/// Volatile because IsOpen is read by Send and RegisterEvent without taking lock(this),
		/// which guards all writes.
		/// </summary>
		private volatile bool _isOpen = false;
		private TcpClient _client = null;
		private NetworkStream _stream = null;
		/// <summary>
		/// Next request id. It is read and incremented only under the _responseMap lock, so
		/// concurrent calls never share an id.
		/// </summary>
		private int _serialNumber = 0;
		private bool _disposed = false;
		/// <summary>
		/// Whether the server has been told to push events on the current connection; guarded by
		/// _eventLocker and cleared by Disconnect so that the next Open registers again.
		/// </summary>
		private bool _eventRegisted = false;

		/// <summary>
		/// Pending requests by serial number, guarded by locking the dictionary itself. Send adds
		/// and removes entries, EventProc fills them and Disconnect wakes them all.
		/// </summary>
		private Dictionary<int, ReponseController> _responseMap = new Dictionary<int, ReponseController>();
		private Thread _msgThread = null;
		private object _eventLocker = new object();
		/// <summary>
		/// Number of handlers attached across OnMessage, OnChangeItem and OnChangeState together.
		/// </summary>
		private int _eventRef = 0;

		/// <summary>
		/// Reads LocalServerPort under Software\CaoSQL in HKEY_CLASSES_ROOT. A missing key makes
		/// OpenSubKey return null, so GetValue throws inside the try and the default stays; a
		/// missing or non-numeric value ends the same way. A string value "6000" becomes 6000.
		/// </summary>
		internal static int GetServerPort()
		{
			var port = DEFAULT_SERVER_PORT;
			using (var key = Registry.ClassesRoot.OpenSubKey(KEY_CAO_SQL, false))
			{
				try
				{
					port = Convert.ToInt32(key.GetValue(SERVER_PORT_VALUE_NAME, DEFAULT_SERVER_PORT));
				}
				catch
				{ }
			}

			return port;
		}

		/// <summary>
		/// For a link dropped on the server side this runs on the pool thread that EventProc
		/// queues, not on the caller's thread.
		/// </summary>
		protected virtual void OnConnectionClosed(EventArgs e)
		{
			if (this.ConnectionClosed != null)
			{
				this.ConnectionClosed.Invoke(this, e);
			}
		}

		public bool IsOpen { get { return this._isOpen; } }
		public LocalSocketClient(int timeout)
			: this(true, timeout)
		{ }

		/// <summary>
		/// With autoOpen the constructor connects at once, so it throws if no server is listening
		/// on the port.
		/// </summary>
		public LocalSocketClient(bool autoOpen = true, int timeout = 5000)
		{
			this.Timeout = timeout;
			if (autoOpen)
			{
				this.Open();
			}
		}

		/// <summary>
		/// Does nothing while already open. A failed connect releases the half-made stream and
		/// socket and rethrows, leaving the client closed so Open can be tried again. RegisterEvent
		/// runs after the lock, so handlers that were attached before a reconnect get the server to
		/// push events again.
		/// </summary>
		public void Open()
		{
			lock (this)
			{
				if (this._disposed)
				{
					throw new ObjectDisposedException("LocalSocketClient");
				}

				if (!IsOpen)
				{
					try
					{
						this._client = new TcpClient();
						this._client.Connect("localhost", GetServerPort());
						this._stream = this._client.GetStream();
						this._isOpen = true;
					}
					catch
					{
						if (this._stream != null)
						{
							try
							{
								this._stream.Dispose();
							}
							catch
							{ }
							this._stream = null;
						}
						if (this._client != null)
						{
							this._client.Close();
						}
						this._client = null;
						this._isOpen = false;
						throw;
					}

					// Started only after _stream is set, because EventProc reads the stream into a
					// local once, when it begins. It is a background thread, so it does not keep
					// the process alive.
					this._msgThread = new Thread(EventProc);
					this._msgThread.IsBackground = true;
					this._msgThread.Start();
				}
			}

			RegisterEvent();
		}

		public int Timeout { get; private set; }

		/// <summary>
		/// Null whenever the client is closed.
		/// </summary>
		public EndPoint LocalEndPoint
		{
			get
			{
				if (this._client != null)
				{
					return this._client.Client.LocalEndPoint;
				}
				return null;
			}
		}

		~LocalSocketClient()
		{
			Disconnect();
		}

		/// <summary>
		/// Shared path of every request. The serial number, the map entry and the write all happen
		/// under one lock, so the reader cannot get a response before its controller is registered
		/// and writes from several threads never interleave. The finally block removes the entry on
		/// every exit, so a reply that comes after a timeout finds no entry and is dropped by
		/// EventProc.
		/// </summary>
		private RES Send<REQ, RES>(REQ graph, int? timeout)
			where REQ : BaseRequestModel
			where RES : BaseResponseModel
		{
			BaseResponseModel resModel = null;
			using (var controller = new ReponseController())
			{
				int? key = null;

				try
				{
					lock (this._responseMap)
					{
						if (!this.IsOpen)
						{
							throw new ConnectionClosedException();
						}

						key = this._serialNumber;
						graph.CommunicationSerialNumber = this._serialNumber;
						this._serialNumber++;
						this._responseMap[graph.CommunicationSerialNumber] = controller;
						graph.SendModel(this._stream);
					}

					// With no per-call timeout the instance Timeout applies, 5000 ms by default.
					if (!controller.WaitOne(timeout ?? this.Timeout))
					{
						throw new TimeoutException();
					}

					// Being woken with no model means Disconnect signalled the waiter, not that a
					// reply came.
					if (controller.Model == null)
					{
						throw new ConnectionClosedException();
					}
					resModel = controller.Model;
				}
				finally
				{
					lock (this._responseMap)
					{
						if (key != null)
						{
							_responseMap.Remove((int)key);
						}
					}
				}
			}

			// Server errors become DataTransfarException, with the inner exception built from the
			// HRESULT; Marshal.GetExceptionForHR gives null for a success code. A
			// ConnectionErrorModel also closes the link before throwing.
			if (resModel is ErrorModel)
			{
				if (resModel is ConnectionErrorModel)
				{
					Disconnect();
				}
				throw new DataTransfarException(((ErrorModel)resModel).ErrorMsg, Marshal.GetExceptionForHR(((ErrorModel)resModel).HResult));
			}

			// A reply of the wrong type or with another serial number is rejected rather than
			// cast.
			if (!(resModel is RES))
			{
				throw new InvalidCastException();
			}

			if (resModel.CommunicationSerialNumber != graph.CommunicationSerialNumber)
			{
				throw new InvalidOperationException();
			}

			return (RES)resModel;
		}

		public GetValueResponseModel GetValue(GetValueRequestModel req, int? timeout = null)
		{
			return Send<GetValueRequestModel, GetValueResponseModel>(req, timeout);
		}

		public PutValueResponseModel PutValue(PutValueRequestModel req, int? timeout = null)
		{
			return Send<PutValueRequestModel, PutValueResponseModel>(req, timeout);
		}
		public PutValueExResponseModel PutValueEx(PutValueExRequestModel req, int? timeout = null)
		{
			return Send<PutValueExRequestModel, PutValueExResponseModel>(req, timeout);
		}

		/// <summary>
		/// Returns a copy of the list, or null when the server sent none.
		/// </summary>
		public string[] GetControllerNames(int? timeout = null)
		{
			var result = Send<GetControllerNamesRequestModel, GetControllerNamesResponseModel>(new GetControllerNamesRequestModel(), timeout);
			if (result.ControllerNames != null)
			{
				return result.ControllerNames.ToArray();
			}
			return null;
		}

		public string[] GetItemNames(string controllerName, int? timeout = null)
		{
			var result = Send<GetItemNamesRequestModel, GetItemNamesResponseModel>(new GetItemNamesRequestModel{ ControllerName = controllerName }, timeout);
			if (result.ItemNames != null)
			{
				return result.ItemNames.ToArray();
			}
			return null;
		}

		public Object Execute(string controllerName, string command, Object args, int? timeout = null)
		{
			return Send<ExecuteRequestModel, ExecuteResponseModel>(new ExecuteRequestModel { ControllerName = controllerName, Command = command, Args = args }, timeout).Result;
		}

		public Object ExecuteEx(string controllerName, string command, Object args, int? timeout = null)
		{
			return Send<ExecuteExRequestModel, ExecuteExResponseModel>(new ExecuteExRequestModel { ControllerName = controllerName, Command = command, Args = args }, timeout).Result;
		}

		/// <summary>
		/// Same request as Execute, with an empty controller name and no arguments.
		/// </summary>
		public object ExecuteEngine(string command, int? timeout = null)
		{
			return Send<ExecuteRequestModel, ExecuteResponseModel>(new ExecuteRequestModel { ControllerName = string.Empty, Command = command, Args = null }, timeout).Result;
		}

		public string GetProjectName(int? timeout = null)
		{
			return Send<GetProjectNameRequestModel, GetProjectNameResponseModel>(new GetProjectNameRequestModel(), timeout).ProjectName;
		}

		/// <summary>
		/// The result must be an object[] whose first element is a string[] of column names and
		/// whose later elements are object[] rows. For {["A","B"], [1,2], [3,4]} this gives two
		/// object columns A and B and two rows; a header alone gives an empty table, and a null or
		/// empty result gives null.
		/// </summary>
		public System.Data.DataTable HistoryExecute(string command, int? timeout = null)
		{
			var result = Send<HistoryExecuteRequestModel, HistoryExecuteResponseModel>(new HistoryExecuteRequestModel { Command = command }, timeout).Result as object[];
			if (result == null || result.Length == 0)
			{
				return null;
			}

			var index = 0;
			var columns = (string[])result[index];
			var dataTable = new System.Data.DataTable();
			for (int i = 0; i < columns.Length; i++)
			{
				dataTable.Columns.Add(columns[i], typeof(object));
			}

			index++;
			for (; index < result.Length; index++)
			{
				dataTable.Rows.Add((object[])result[index]);
			}

			return dataTable;
		}

		public string HistoryGetConnectionString(int index = 1, int? timeout = null)
		{
			return Send<HistoryGetConnectionStringRequestModel, HistoryGetConnectionStringResponseModel>(new HistoryGetConnectionStringRequestModel { Index = index }, timeout).ConnectionString;
		}

		public bool HistoryIsEnable(int? timeout = null)
		{
			return Send<HistoryIsEnableRequestModel, HistoryIsEnableResponseModel>(new HistoryIsEnableRequestModel(), timeout).IsEnabled;
		}

		public int HistoryGetMaxCount(int index = 1, int? timeout = null)
		{
			return Send<HistoryGetMaxCountRequestModel, HistoryGetMaxCountResponseModel>(new HistoryGetMaxCountRequestModel { Index = index }, timeout).Count;
		}

		public  string HistoryGetTableName(int index = 1, int? timeout = null)
		{
			return Send<HistoryGetTableNameRequestModel, HistoryGetTableNameResponseModel>(new HistoryGetTableNameRequestModel { Index = index }, timeout).TableName;
		}

		/// <summary>
		/// Controller-wide commands pass an empty item name; the server answers with a plain
		/// acknowledgement.
		/// </summary>
		private void CommandExecute(string controller, string item, CommandType type, int? timeout)
		{
			var model = new CommandExecuteRequestModel { ControllerName = controller, ItemName = item, Command = type, Args = null };
			this.Send<CommandExecuteRequestModel, AckModel>(model, timeout);
		}

		public void ControllerSnapshot(string controllerName, int? timeout = null)
		{
			CommandExecute(controllerName, string.Empty, CommandType.Snapshot, timeout);

		}

		public void ControllerStart(string controllerName, int? timeout = null)
		{
			CommandExecute(controllerName, string.Empty, CommandType.Start, timeout);
		}

		public void ControllerStop(string controllerName, int? timeout = null)
		{
			CommandExecute(controllerName, string.Empty, CommandType.Stop, timeout);
		}

		public void ItemSnapshot(string controllerName, string itemName, int? timeout = null)
		{
			CommandExecute(controllerName, itemName, CommandType.Snapshot, timeout);
		}

		public void AddItem(string controllerName, AddItemModel model, int? timeout = null)
		{
			var mdl = new AddItemRequestModel { ControllerName = controllerName, Args = model.GetParameter() };
			this.Send<AddItemRequestModel, AckModel>(mdl, timeout);
		}

		/// <summary>
		/// The index is typed object so that both RemoveItem overloads, by number and by name, send
		/// the same request.
		/// </summary>
		private void RemoveItemImpl(string controllerName, object index, int? timeout = null)
		{
			var model = new RemoveItemRequestModel { ControllerName = controllerName, Index = index };
			this.Send<RemoveItemRequestModel, AckModel>(model, timeout);
		}

		public void RemoveItem(string controllerName, int index)
		{
			RemoveItemImpl(controllerName, index);
		}

		public void RemoveItem(string controllerName, string index)
		{
			RemoveItemImpl(controllerName, index);
		}

		public void SetApplicationName(string appname, int? timeout = null)
		{
			this.Send<SetApplicationNameRequestModel, AckModel>(new SetApplicationNameRequestModel { ApplicationName = appname }, timeout);
		}

		/// <summary>
		/// Sends the register request at most once per connection, and only while open with at
		/// least one handler counted. The lock is re-entrant, so the call from AddEventRef, which
		/// already holds it, goes straight through.
		/// </summary>
		private void RegisterEvent()
		{
			lock (this._eventLocker)
			{
				if (_eventRef > 0 && this.IsOpen && !this._eventRegisted)
				{
					this.Send<RegistEventRequestModel, AckModel>(new RegistEventRequestModel(), null);
					_eventRegisted = true;
				}
			}
		}

		private void AddEventRef()
		{
			lock (this._eventLocker)
			{
				this._eventRef++;
				try
				{
					RegisterEvent();
				}
				catch
				{
					// The handler is not attached when registering fails, so it is not counted.
					this._eventRef--;
					throw;
				}
			}
		}

		/// <summary>
		/// Returns 0 early when nothing is counted, so an extra remove cannot push the count below
		/// zero. The unregister request goes out only when the last handler leaves while connected;
		/// if it throws, the count has already dropped.
		/// </summary>
		private int ReleaseEventRef()
		{
			lock (this._eventLocker)
			{
				if (this._eventRef == 0)
				{
					return 0;
				}

				this._eventRef--;
				if (this._eventRef == 0 && this.IsOpen)
				{
					this.Send<UnregistEventRequestModel, AckModel>(new UnregistEventRequestModel(), null);
					this._eventRegisted = false;
				}

				return this._eventRef;
			}
		}
		private event OnMessageEventHandler OnMessageImpl;
		/// <summary>
		/// Counts before attaching, so a failed registration throws before the handler is added.
		/// Remove detaches first and then releases the count.
		/// </summary>
		public event OnMessageEventHandler OnMessage
		{
			add
			{
				this.AddEventRef();
				this.OnMessageImpl += value;
			}
			remove
			{
				this.OnMessageImpl -= value;
				this.ReleaseEventRef();
			}
		}

		private event OnChangeItemEventHandler OnChangeItemImpl;
		public event OnChangeItemEventHandler OnChangeItem
		{
			add
			{
				this.AddEventRef();
				this.OnChangeItemImpl += value;
			}
			remove
			{
				this.OnChangeItemImpl -= value;
				this.ReleaseEventRef();
			}
		}

		private event OnChangeStateEventHandler OnChangeStateImpl;
		public event OnChangeStateEventHandler OnChangeState
		{
			add
			{
				this.AddEventRef();
				this.OnChangeStateImpl += value;
			}
			remove
			{
				this.OnChangeStateImpl -= value;
				this.ReleaseEventRef();
			}
		}

		/// <summary>
		/// Runs until the stream fails or an unexpected model arrives. obj is declared inside the
		/// loop, so each queued task keeps its own message. Handlers run on new tasks, so a slow
		/// handler does not hold up replies to waiting Send calls.
		/// </summary>
		private void EventProc()
		{
			var stream = this._stream;
			try
			{
				while (true)
				{
					var obj = BaseModel.ReceiveModel(stream);
					if (obj is ConnectionErrorModel)
					{
						throw new DataTransfarException(((ErrorModel)obj).ErrorMsg, null);
					}
					else
					if (obj is KeepAliveModel)
					{
					}
					else
					if (obj is CaoSQLMessageEventModel)
					{
						new Task(() =>
						{
							if (this.OnMessageImpl != null)
							{
								OnMessageImpl(this, new OnMessageEventArgs((CaoSQLMessageEventModel)obj));
							}
						}).Start();
					}
					else
					if (obj is ChangeItemEventModel)
					{
						new Task(() =>
						{
							if (this.OnChangeItemImpl != null)
							{
								this.OnChangeItemImpl(this, new OnChangeItemEventArgs((ChangeItemEventModel)obj));
							}
						}).Start();
					}
					else
					if (obj is ChangeStateEventModel)
					{
						new Task(() =>
						{
							if (this.OnChangeStateImpl != null)
							{
								this.OnChangeStateImpl(this, new OnChangeStateEventArgs((ChangeStateEventModel)obj));
							}
						}).Start();
					}
					else
					if (obj is ConnectionErrorModel)
					{
						throw new InvalidOperationException(((ConnectionErrorModel)obj).ErrorMsg);
					}
					else
					if (obj is BaseResponseModel)
					{
						// A reply whose serial is no longer in the map was already given up by
						// Send and is ignored.
						var resModel = (BaseResponseModel)obj;
						lock (this._responseMap)
						{
							if (this._responseMap.ContainsKey(resModel.CommunicationSerialNumber))
							{
								this._responseMap[resModel.CommunicationSerialNumber].Model = resModel;
								this._responseMap[resModel.CommunicationSerialNumber].SetEvent();
							}
						}
					}
					else
					{
						throw new InvalidOperationException();
					}
				}
			}
			catch (IOException e)
			{
				// Socket errors that mean the link was closed or reset end the thread quietly; any
				// other failure is written to Trace. The finally block still runs in both cases.
				var exception = e.InnerException as SocketException;
				if (exception != null)
				{
					if (exception.SocketErrorCode == SocketError.Interrupted ||
						exception.SocketErrorCode == SocketError.ConnectionAborted ||
						exception.SocketErrorCode == SocketError.ConnectionRefused ||
						exception.SocketErrorCode == SocketError.ConnectionReset)
					{
						return;
					}
				}
				Trace.WriteLine(e);
			}
			catch (Exception e)
			{
				Trace.WriteLine(e);
			}
			finally
			{
				// Disconnect runs on a pool thread because it joins _msgThread; calling it here on
				// the message thread itself would make the thread wait for its own exit. A pool
				// thread can still be had while the process exits, when no new thread can. It closes
				// only the link this thread read, not one that an Open after Disconnect has made.
				ThreadPool.QueueUserWorkItem(s => Disconnect(stream));
			}
		}

		public void Dispose()
		{
			Disconnect();
			GC.SuppressFinalize(this);
			this._disposed = true;
		}

		public void Disconnect()
		{
			Disconnect(null);
		}

		/// <summary>
		/// Given a stream, it closes the link only while that stream is still the open one.
		/// </summary>
		private void Disconnect(NetworkStream onlyStream)
		{
			// The method line has no number, so this sits on its first statement. Closing the
			// stream first makes the reader's blocking read fail, so the Join further down can
			// return. A second call finds _client null and returns without raising
			// ConnectionClosed again. Failures are written to Trace and never thrown to the
			// caller.
			try
			{
				lock (this)
				{
					// A queued call from a reader whose stream has since been replaced by a new
					// Open leaves the new link alone.
					if (this._client == null || (onlyStream != null && onlyStream != this._stream))
					{
						return;
					}

					try
					{
						this._stream.Dispose();
					}
					catch
					{ }

					try
					{
						this._client.Close();
					}
					catch
					{ }

					this._stream = null;
					this._client = null;
					this._isOpen = false;
					// Called on a pool thread when the reader itself triggers the close, so it
					// never waits for its own thread.
					if (this._msgThread != null)
					{
						this._msgThread.Join();
					}
					this._msgThread = null;

					lock (this._responseMap)
					{
						// Each waiter wakes with Model still null, so its Send throws
						// ConnectionClosedException at once instead of waiting out its timeout.
						foreach (var res in this._responseMap)
						{
							res.Value.SetEvent();
						}
					}
				}

				lock (this._eventLocker)
				{
					_eventRegisted = false;
				}

				// Raised after lock(this) is released.
				OnConnectionClosed(new EventArgs());
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex);
			}
		}
	}

	/// <summary>
	/// Thrown for error replies and for connection errors that the reader receives; the inner
	/// exception may be null.
	/// </summary>
	public class DataTransfarException : Exception
	{
		public DataTransfarException(string msg, Exception innerEx)
			: base(msg, innerEx)
		{ }
	}

	public class OnMessageEventArgs : EventArgs
	{
		public CaoSQLMessageEventModel Message { get; private set; }
		internal OnMessageEventArgs(CaoSQLMessageEventModel msg)
		{
			Message = msg;
		}
	}

	/// <summary>
	/// Copies only the controller and item names out of the model.
	/// </summary>
	public class OnChangeItemEventArgs : EventArgs
	{
		public string ControllerName { get; private set; }
		public string ItemName { get; private set; }
		internal OnChangeItemEventArgs(ChangeItemEventModel model)
		{
			ControllerName = model.ControllerName;
			ItemName = model.ItemName;
		}
	}

	/// <summary>
	/// Copies the controller name and its numeric state out of the model.
	/// </summary>
	public class OnChangeStateEventArgs : EventArgs
	{
		public string ControllerName { get; private set; }
		public int State { get; private set; }
		internal OnChangeStateEventArgs(ChangeStateEventModel model)
		{
			ControllerName = model.ControllerName;
			State = model.State;
		}
	}

	/// <summary>
	/// Property name strings, each equal to its field name, with SettingData0 to SettingData20 for
	/// controllers.
	/// </summary>
	public static class ControllerProperties
	{
		public static readonly string Index = "Index";
		public static readonly string Name = "Name";
		public static readonly string Description = "Description";
		public static readonly string State = "State";
		public static readonly string Count = "Count";
		public static readonly string ScanTimes0 = "ScanTimes0";
		public static readonly string ScanTimes1 = "ScanTimes1";
		public static readonly string ScanTimes2 = "ScanTimes2";
		public static readonly string Tag = "Tag";
		public static readonly string SettingData0 = "SettingData0";
		public static readonly string SettingData1 = "SettingData1";
		public static readonly string SettingData2 = "SettingData2";
		public static readonly string SettingData3 = "SettingData3";
		public static readonly string SettingData4 = "SettingData4";
		public static readonly string SettingData5 = "SettingData5";
		public static readonly string SettingData6 = "SettingData6";
		public static readonly string SettingData7 = "SettingData7";
		public static readonly string SettingData8 = "SettingData8";
		public static readonly string SettingData9 = "SettingData9";
		public static readonly string SettingData10 = "SettingData10";
		public static readonly string SettingData11 = "SettingData11";
		public static readonly string SettingData12 = "SettingData12";
		public static readonly string SettingData13 = "SettingData13";
		public static readonly string SettingData14 = "SettingData14";
		public static readonly string SettingData15 = "SettingData15";
		public static readonly string SettingData16 = "SettingData16";
		public static readonly string SettingData17 = "SettingData17";
		public static readonly string SettingData18 = "SettingData18";
		public static readonly string SettingData19 = "SettingData19";
		public static readonly string SettingData20 = "SettingData20";
		public static readonly string TriggerInitState = "TriggerInitState";
		public static readonly string TriggerErrorActions = "TriggerErrorActions";
		public static readonly string ExternalFunctionsStatus = "ExternalFunctionsStatus";
	}

	/// <summary>
	/// The item counterpart, with SettingData0 to SettingData34.
	/// </summary>
	public static class ItemProperties
	{
		public static readonly string Index = "Index";
		public static readonly string Name = "Name";
		public static readonly string Description = "Description";
		public static readonly string Attribute = "Attribute";
		public static readonly string LinkItem = "LinkItem";
		public static readonly string Activation = "Activation";
		public static readonly string LinkActivation = "LinkActivation";
		public static readonly string State = "State";
		public static readonly string Value = "Value";
		public static readonly string PrevValue = "PrevValue";
		public static readonly string DateTime = "DateTime";
		public static readonly string Microsecond = "Microsecond";
		public static readonly string Tag = "Tag";
		public static readonly string ID = "ID";
		public static readonly string SettingData0 = "SettingData0";
		public static readonly string SettingData1 = "SettingData1";
		public static readonly string SettingData2 = "SettingData2";
		public static readonly string SettingData3 = "SettingData3";
		public static readonly string SettingData4 = "SettingData4";
		public static readonly string SettingData5 = "SettingData5";
		public static readonly string SettingData6 = "SettingData6";
		public static readonly string SettingData7 = "SettingData7";
		public static readonly string SettingData8 = "SettingData8";
		public static readonly string SettingData9 = "SettingData9";
		public static readonly string SettingData10 = "SettingData10";
		public static readonly string SettingData11 = "SettingData11";
		public static readonly string SettingData12 = "SettingData12";
		public static readonly string SettingData13 = "SettingData13";
		public static readonly string SettingData14 = "SettingData14";
		public static readonly string SettingData15 = "SettingData15";
		public static readonly string SettingData16 = "SettingData16";
		public static readonly string SettingData17 = "SettingData17";
		public static readonly string SettingData18 = "SettingData18";
		public static readonly string SettingData19 = "SettingData19";
		public static readonly string SettingData20 = "SettingData20";
		public static readonly string SettingData21 = "SettingData21";
		public static readonly string SettingData22 = "SettingData22";
		public static readonly string SettingData23 = "SettingData23";
		public static readonly string SettingData24 = "SettingData24";
		public static readonly string SettingData25 = "SettingData25";
		public static readonly string SettingData26 = "SettingData26";
		public static readonly string SettingData27 = "SettingData27";
		public static readonly string SettingData28 = "SettingData28";
		public static readonly string SettingData29 = "SettingData29";
		public static readonly string SettingData30 = "SettingData30";
		public static readonly string SettingData31 = "SettingData31";
		public static readonly string SettingData32 = "SettingData32";
		public static readonly string SettingData33 = "SettingData33";
		public static readonly string SettingData34 = "SettingData34";
	}

	/// <summary>
	/// Numeric controller states, 0 to 6.
	/// </summary>
	public static class CaoSQLCtrlState
	{
		public static readonly int Uninit = 0;
		public static readonly int Active = 1;
		public static readonly int Deactive = 2;
		public static readonly int Error = 3;
		public static readonly int Terminated = 4;
		public static readonly int ConnectTimeoutWaiting = 5;
		public static readonly int SamplingThreadWaiting = 6;
	}

	/// <summary>
	/// Numeric item result states, 0 to 2.
	/// </summary>
	public static class CaoSQLItemState
	{
		public static readonly int Succeeded = 0;
		public static readonly int Failed = 1;
		public static readonly int Undefined = 2;

	}

	/// <summary>
	/// Numeric item access modes, 0 to 2.
	/// </summary>
	public static class CaoSQLItemAttribute
	{
		public static readonly int ReadWrite = 0;
		public static readonly int ReadOnly = 1;
		public static readonly int WriteOnly = 2;
	}
}
