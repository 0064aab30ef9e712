/*
 * Defines the message models exchanged over the local socket, and CommandIDAttribute tags each one
 * with the CommandID it carries. Each model turns itself into a plain payload through
 * GetObjectData and rebuilds itself from one through SetObjectData. Simple models use a bare value
 * or null, while Execute and RemoveItem use a fixed-order object array. GetValue and PutValue
 * models hold an ItemList whose entries each become their own object[], so their payload is an
 * array of arrays read back strictly by position. The Ex variants inherit their base layout and
 * differ only in CommandID, plus a replaced serializer on two of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Models
{
    // EXAMPLE RESPONSE: 1001, 600200;
    [CommandIDAttribute(CommandID.ExecuteResponse)]
    internal class ExecuteResponseModel : BaseResponseModel
    {
        /// <summary>
        /// Holds the response payload exactly as received, with no conversion; the example above
        /// shows a single number after the ID.
        /// </summary>
        public object Result { get; set; }

        internal override object GetObjectData()
        {
            return Result;
        }

        internal override void SetObjectData(object objData)
        {
            Result = objData;
        }
    }

    [CommandIDAttribute(CommandID.GetControllerNameRequest)]
    internal class GetControllerNamesRequestModel : BaseRequestModel
    {
        /// <summary>
        /// No arguments are sent for this request, so the payload is null and SetObjectData ignores
        /// its input.
        /// </summary>
        internal override object GetObjectData()
        {
            return null;
        }

        internal override void SetObjectData(object objData)
        {
            // NOOP
        }
    }

    // EXAMPLE RESPONSE: 1002, "Example", "Example1", ...;
    [CommandIDAttribute(CommandID.GetControllerNameResponse)]
    internal class GetControllerNamesResponseModel : BaseResponseModel
    {
        private IList<string> m_ControllerNames;

        public IList<string> ControllerNames
        {
            get { return m_ControllerNames; }
            set { m_ControllerNames = value; }
        }

        #region BaseModel

        /// <summary>
        /// Returns a fresh array copied from the list, or null when no names were set, so later
        /// edits to the payload do not touch ControllerNames.
        /// </summary>
        internal override object GetObjectData()
        {
            if (m_ControllerNames == null)
                return null;

            return m_ControllerNames.ToArray();
        }

        internal override void SetObjectData(object objData)
        {
            // The as-cast yields null for anything that is not a real string[]. An object[]
            // holding only strings still gives null, because that array's runtime type is
            // object[].
            m_ControllerNames = objData as string[];
        }

        #endregion BaseModel
    }

    [CommandIDAttribute(CommandID.GetItemNameRequest)]
    internal class GetItemNamesRequestModel : BaseRequestModel
    {
        public string ControllerName { get; set; }

        internal override object GetObjectData()
        {
            // The payload is the bare controller name, not wrapped in an array.
            return ControllerName;
        }

        internal override void SetObjectData(object objData)
        {
            // A direct cast: null is accepted, but any non-string payload throws
            // InvalidCastException.
            ControllerName = (string)objData;
        }
    }

    // EXAMPLE RESPONSE: 1003, "SampleProgram", "TaskControl", "logger", ...;
    [CommandIDAttribute(CommandID.GetItemNameResponse)]
    class GetItemNamesResponseModel : BaseResponseModel
    {
        private IList<string> m_ItemNames;

        public IList<string> ItemNames
        {
            get { return m_ItemNames; }
            set { m_ItemNames = value; }
        }

        #region BaseModel

        internal override object GetObjectData()
        {
            if (m_ItemNames == null)
                return null;

            // Same copy-or-null rule as the controller-name response.
            return m_ItemNames.ToArray();
        }

        internal override void SetObjectData(object objData)
        {
            // As with controller names, only a genuine string[] survives the as-cast; any other
            // type leaves ItemNames null.
            m_ItemNames = objData as string[];
        }

        #endregion BaseModel
    }

    [CommandIDAttribute(CommandID.GetProjectNameRequest)]
    internal class GetProjectNameRequestModel : BaseRequestModel
    {
        internal override object GetObjectData()
        {
            return null;
        }

        internal override void SetObjectData(object objData)
        {
            // NOOP
        }
    }

    [CommandIDAttribute(CommandID.GetProjectNameResponse)]
    internal class GetProjectNameResponseModel : BaseResponseModel
    {
        /// <summary>
        /// Set only through the constructor or SetObjectData.
        /// </summary>
        public string ProjectName { get; private set; }

        /// <summary>
        /// Chains to the internal constructor with null, so a fresh instance has no project name
        /// until SetObjectData runs.
        /// </summary>
        public GetProjectNameResponseModel() : this(null)
        {
            // NOOP
        }

        internal GetProjectNameResponseModel(string prjName) : base()
        {
            this.ProjectName = prjName;
        }

        #region BaseModel

        internal override object GetObjectData()
        {
            return this.ProjectName;
        }

        internal override void SetObjectData(object objData)
        {
            // The cast throws InvalidCastException for a non-string payload; null stays null.
            ProjectName = (string)objData;
        }

        #endregion BaseModel
    }

    // EXAMPLE RESPONSE: 1005, controllerName, itemName, propName, sucess(bool), value(object), hresult;
    [CommandIDAttribute(CommandID.GetValueResponse)]
    public class GetValueResponseModel : BaseResponseModel
    {
        /// <summary>
        /// Never null: created in the constructor and afterwards only cleared and refilled.
        /// </summary>
        public List<GetValueResponseItemModel> ItemList { get; private set; }

        public GetValueResponseModel() : base()
        {
            ItemList = new List<GetValueResponseItemModel>();
        }

        internal override object GetObjectData()
        {
            // Each item contributes its own six-entry object[], so two items give an outer
            // object[2] whose elements are both six-entry arrays.
            var tmpList = new List<object>();

            foreach (var item in ItemList)
            {
                tmpList.Add(item.GetObjectData());
            }

            return tmpList.ToArray();
        }

        internal override void SetObjectData(object objData)
        {
            // Clearing first means the list reflects only this payload. A payload that is not an
            // object[] makes the foreach throw NullReferenceException after the list has already
            // been cleared.
            ItemList.Clear();

            foreach (var item in (objData as object[]))
            {
                var addItem = new GetValueResponseItemModel();
                addItem.SetObjectData(item);
                ItemList.Add(addItem);
            }
        }
    }

    [CommandIDAttribute(CommandID.GetValueExResponse)]
    public class GetValueExResponseModel : GetValueResponseModel
    {
        /// <summary>
        /// Only the serializer differs from GetValueResponseModel; the ItemList layout and item
        /// parsing are inherited unchanged.
        /// </summary>
        protected override BaseModel.ISerializer CreateSerializer()
        {
            return new BaseModel.MultiRankArraySerializer();
        }
    }

    // EXAMPLE REQUEST: 5, controllerName, itemName, propName;
    [CommandIDAttribute(CommandID.GetValueRequest)]
    public class GetValueRequestModel : BaseRequestModel
    {
        /// <summary>
        /// Same never-null ItemList rule as the response model.
        /// </summary>
        public List<GetValueRequestItemModel> ItemList { get; private set; }

        public GetValueRequestModel() : base()
        {
            ItemList = new List<GetValueRequestItemModel>();
        }

        #region LibSocket.IMetadata

        internal override object GetObjectData()
        {
            var tmpList = new List<object>();

            foreach (var item in ItemList)
            {
                // Each item becomes a three-entry object[] of controller, item and property.
                tmpList.Add(item.GetObjectData());
            }

            return tmpList.ToArray();
        }

        internal override void SetObjectData(object objData)
        {
            ItemList.Clear();

            // Each inner element must itself be an object[] with at least three entries, or the
            // item's SetObjectData throws.
            foreach (var item in (objData as object[]))
            {
                var addItem = new GetValueRequestItemModel();
                addItem.SetObjectData(item);
                ItemList.Add(addItem);
            }
        }

        #endregion LibSocket.IMetadata
    }

    /// <summary>
    /// Differs from GetValueRequestModel only in its CommandID; unlike GetValueExResponseModel, it
    /// keeps the inherited serializer.
    /// </summary>
    [CommandIDAttribute(CommandID.GetValueExRequest)]
    public class GetValueExRequestModel : GetValueRequestModel
    {
        public GetValueExRequestModel() : base()
        {
            // NOOP
        }
    }

    // EXAMPLE REQUEST: c0, i0, p0, ;
    public class GetValueRequestItemModel
    {
        public GetValueRequestItemModel() : base()
        {
        }

        public GetValueRequestItemModel(string controllerName, string itemName, string prop) : this()
        {
            ControllerName = controllerName;
            ItemName = itemName;
            Property = prop;
        }

        public string ControllerName { get; set; }
        public string ItemName { get; set; }
        public string Property { get; set; }

        /// <summary>
        /// Gives the number of payload slots this class reads and writes; the response subclass
        /// uses it as the index where its own fields start.
        /// </summary>
        internal virtual int GetArgCount()
        {
            return 3;
        }

        internal virtual object[] GetObjectData()
        {
            return new object[] { ControllerName, ItemName, Property };
        }

        internal virtual void SetObjectData(object objData)
        {
            object[] objs = objData as object[];
            // Reads by fixed position: index 0 is the controller, 1 the item and 2 the property.
            // Fewer than three entries throw IndexOutOfRangeException, and a non-array input
            // throws NullReferenceException.
            ControllerName = Convert.ToString(objs[0]);
            ItemName = Convert.ToString(objs[1]);
            Property = Convert.ToString(objs[2]);
        }
    }

    // EXAMPLE RESPONSE: 1005, c0, i0, p0, true, 1, 0, ;
    public class GetValueResponseItemModel : GetValueRequestItemModel
    {
        public GetValueResponseItemModel() : base()
        {
        }

        public GetValueResponseItemModel(string controllerName, string itemName, string prop, bool isSuccess, object value, int hresult) : base(controllerName, itemName, prop)
        {
            IsSuccess = isSuccess;
            Value = value;
            HResult = hresult;
        }

        public bool IsSuccess { get; set; }
        public object Value { get; set; }
        public int HResult { get; set; }

        internal override int GetArgCount()
        {
            // Three base slots plus IsSuccess, Value and HResult gives 6.
            return base.GetArgCount() + 3;
        }

        internal override object[] GetObjectData()
        {
            var tmpList = new List<object>(base.GetObjectData());
            // Appends after the three base entries, in the same order SetObjectData reads them.
            tmpList.AddRange(new object[] {IsSuccess, Value, HResult });
            return tmpList.ToArray();
        }

        internal override void SetObjectData(object objData)
        {
            // The base call fills the first three fields from indices 0 to 2 of the same array.
            base.SetObjectData(objData);
            var objs = (objData as object[]);

            // idx starts at 3. For the example "c0, i0, p0, true, 1, 0", IsSuccess is read from
            // index 3 (true), Value from 4 (1) and HResult from 5 (0).
            var idx = base.GetArgCount();

            IsSuccess = Convert.ToBoolean(objs[idx]);
            idx++;
            // Value is stored as received, without conversion, so its runtime type is whatever the
            // payload held.
            Value = (objs[idx]);
            idx++;
            HResult = Convert.ToInt32(objs[idx]);
        }
    }

    // EXAMPLE RESPONSE: 1006, c0, i0, p0, true, 0, ;
    [CommandIDAttribute(CommandID.PutValueResponse)]
    public class PutValueResponseModel : BaseResponseModel
    {
        /// <summary>
        /// Never null, as in the GetValue models.
        /// </summary>
        public List<PutValueResponseItemModel> ItemList { get; private set; }

        public PutValueResponseModel() : base()
        {
            ItemList = new List<PutValueResponseItemModel>();
        }

        #region LibSocket.IMetadata

        internal override object GetObjectData()
        {
            var tmpList = new List<object>();

            foreach (var item in ItemList)
            {
                // Each item contributes a five-entry object[].
                tmpList.Add(item.GetObjectData());
            }

            return tmpList.ToArray();
        }

        internal override void SetObjectData(object objData)
        {
            ItemList.Clear();

            // Each inner element is parsed by PutValueResponseItemModel.SetObjectData, which needs
            // at least five entries.
            foreach (var item in (objData as object[]))
            {
                var addItem = new PutValueResponseItemModel();
                addItem.SetObjectData(item);
                ItemList.Add(addItem);
            }
        }

        #endregion LibSocket.IMetadata
    }

    /// <summary>
    /// Differs from PutValueResponseModel only in its CommandID.
    /// </summary>
    [CommandIDAttribute(CommandID.PutValueExResponse)]
    public class PutValueExResponseModel : PutValueResponseModel
    {
        public PutValueExResponseModel() : base()
        {
            // NOOP
        }
    }

    // EXAMPLE REQUEST: 6, c0, i0, p0, value, ;
    [CommandIDAttribute(CommandID.PutValueRequest)]
    public class PutValueRequestModel : BaseRequestModel
    {
        public List<PutValueRequestItemModel> ItemList { get; private set; }

        public PutValueRequestModel() : base()
        {
            ItemList = new List<PutValueRequestItemModel>();
        }

        #region LibSocket.IMetadata

        internal override object GetObjectData()
        {
            var tmpList = new List<object>();

            foreach (var item in ItemList)
            {
                // Each item contributes a six-entry object[] that includes the two delay fields.
                tmpList.Add(item.GetObjectData());
            }

            return tmpList.ToArray();
        }

        internal override void SetObjectData(object objData)
        {
            ItemList.Clear();

            foreach (var item in (objData as object[]))
            {
                var addItem = new PutValueRequestItemModel();
                addItem.SetObjectData(item);
                ItemList.Add(addItem);
            }
        }

        #endregion LibSocket.IMetadata
    }

    [CommandIDAttribute(CommandID.PutValueExRequest)]
    public class PutValueExRequestModel : PutValueRequestModel
    {
        /// <summary>
        /// Swaps the serializer for the Ex request; the ItemList layout is the same six-entry form
        /// as PutValueRequestModel.
        /// </summary>
        protected override BaseModel.ISerializer CreateSerializer()
        {
            return new BaseModel.MultiRankArraySerializer();
        }
    }

    // EXAMPLE REQUEST: c0, i0, p0, value, ;
    public class PutValueRequestItemModel
    {
        public string ControllerName { get; set; }
        public string ItemName { get; set; }
        public string Property { get; set; }
        public object Value { get; set; }
        /// <summary>
        /// IsDelay and DelayTime travel with every item, and the public constructors always set
        /// them as a pair.
        /// </summary>
        public bool IsDelay { get; set; }
        public int DelayTime { get; set; }
        public PutValueRequestItemModel()
            : base()
        {
            // NOOP
        }

        /// <summary>
        /// Private, so callers must use one of the two public forms, each of which fixes the
        /// IsDelay and DelayTime pair.
        /// </summary>
        private PutValueRequestItemModel(string controllerName, string itemName, string propertyName, object value, bool isDelay, int delayTime)
        {
            ControllerName = controllerName;
            ItemName = itemName;
            Property = propertyName;
            Value = value;
            IsDelay = isDelay;
            DelayTime = delayTime;
        }

        /// <summary>
        /// Immediate write: IsDelay is false and DelayTime is 0.
        /// </summary>
        public PutValueRequestItemModel(string controllerName, string itemName, string propertyName, object value)
            : this(controllerName, itemName, propertyName, value, false, 0)
        {
            // NOOP
        }

        /// <summary>
        /// Delayed write: Property is fixed to "Value" and IsDelay to true. The argument order puts
        /// value before delayTime, with no property parameter.
        /// </summary>
        public PutValueRequestItemModel(string controllerName, string itemName, object value, int delayTime)
            : this(controllerName, itemName, "Value", value, true, delayTime)
        {
            // NOOP
        }

        internal object GetObjectData()
        {
            // Order is 0 controller, 1 item, 2 property, 3 value, 4 IsDelay, 5 DelayTime.
            // SetObjectData reads the same indices, so both must change together.
            return new object[] { ControllerName, ItemName, Property, Value, IsDelay, DelayTime };
        }

        internal void SetObjectData(object obj)
        {
            var objs = obj as object[];
            ControllerName = Convert.ToString(objs[0]);
            ItemName = Convert.ToString(objs[1]);
            Property = Convert.ToString(objs[2]);
            // Value keeps its received type; only the other entries are converted.
            Value = (objs[3]);
            IsDelay = Convert.ToBoolean(objs[4]);
            DelayTime = Convert.ToInt32(objs[5]);
        }
    }

    // EXAMPLE RESPONSE: 1006, c0, i0, p0, true, 0, ;
    public class PutValueResponseItemModel
    {
        public string ControllerName { get; set; }
        public string ItemName { get; set; }
        /// <summary>
        /// Named PropertyName here, while the request item uses Property.
        /// </summary>
        public string PropertyName { get; set; }
        public bool IsSuccess { get; set; }
        public int HResult { get; set; }

        #region Constructor

        public PutValueResponseItemModel() : base()
        {
            // NOOP
        }

        public PutValueResponseItemModel(string controllerName, string itemName, string propName, bool success, int hresult)
        {
            this.ControllerName = controllerName;
            this.ItemName = itemName;
            this.PropertyName = propName;
            this.IsSuccess = success;
            this.HResult = hresult;
        }

        #endregion

        internal object GetObjectData()
        {
            // Five entries, in the order controller, item, property, IsSuccess, HResult. For
            // "1006, c0, i0, p0, true, 0", SetObjectData yields IsSuccess true and HResult 0.
            return new object[] { ControllerName, ItemName, PropertyName, IsSuccess, HResult };
        }

        internal void SetObjectData(object obj)
        {
            var objs = obj as object[];
            ControllerName = Convert.ToString(objs[0]);
            ItemName = Convert.ToString(objs[1]);
            PropertyName = Convert.ToString(objs[2]);
            IsSuccess = Convert.ToBoolean(objs[3]);
            HResult = Convert.ToInt32(objs[4]);
        }
    }

    /// <summary>
    /// EXAMPLE REQUEST: Execute([Controller,] Command[, Args])
    /// </summary>
    [CommandIDAttribute(CommandID.ExecuteRequest)]
    internal class ExecuteRequestModel : BaseRequestModel
    {
        public string ControllerName { get; set; }
        public string Command { get; set; }
        public object Args { get; set; }

        #region LibSocket.IMetadata

        internal override object GetObjectData()
        {
            // Three entries in fixed order. Args is placed as one element, so an array argument
            // becomes a nested array.
            return new object[] { ControllerName, Command, Args };
        }

        internal override void SetObjectData(object objData)
        {
            object[] objs = objData as object[];

            ControllerName = Convert.ToString(objs[0]);
            Command = Convert.ToString(objs[1]);
            Args = objs[2];
        }

        #endregion LibSocket.IMetadata
    }

    #region Add/Remove Item COMMAND

    [CommandIDAttribute(CommandID.RemoveItemRequest)]
    class RemoveItemRequestModel : BaseRequestModel
    {
        public string ControllerName { get; set; }
        /// <summary>
        /// Typed object so it can carry either the int or the string index accepted by the two
        /// RemoveItem overloads on ILocalSocketClient.
        /// </summary>
        public object Index { get; set; }

        internal override object GetObjectData()
        {
            return new object[] { ControllerName, Index };
        }

        internal override void SetObjectData(object objData)
        {
            // Direct casts: a non-array payload or a non-string first entry throws
            // InvalidCastException.
            object[] raws = (object[])objData;

            this.ControllerName = (string)raws[0];
            this.Index = raws[1];
        }
    }

    #endregion Add/Remove Item COMMAND

    #region EVENT COMMAND

    [CommandIDAttribute(CommandID.RegistEventRequest)]
    class RegistEventRequestModel : BaseRequestModel
    {
        /// <summary>
        /// Registration carries no arguments, so the payload is null.
        /// </summary>
        internal override object GetObjectData()
        {
            return null;
        }

        internal override void SetObjectData(object objData)
        {
            // NOOP
        }
    }

    [CommandIDAttribute(CommandID.UnregistEventRequest)]
    class UnregistEventRequestModel : BaseRequestModel
    {
        /// <summary>
        /// Unregistration likewise sends a null payload.
        /// </summary>
        internal override object GetObjectData()
        {
            return null;
        }

        internal override void SetObjectData(object objData)
        {
            // NOOP
        }
    }

    #endregion EVENT COMMAND

    #region HISTORY COMMAND

    [CommandIDAttribute(CommandID.HistoryExecuteRequest)]
    class HistoryExecuteRequestModel : BaseRequestModel
    {
        public string Command { get; set; }

        internal override object GetObjectData()
        {
            // The payload is the bare command string.
            return Command;
        }

        internal override void SetObjectData(object objData)
        {
            Command = (string)objData;
        }
    }

    [CommandIDAttribute(CommandID.HistoryExecuteResponse)]
    class HistoryExecuteResponseModel : BaseResponseModel
    {
        public object Result { get; set; }

        internal override object GetObjectData()
        {
            return Result;
        }

        internal override void SetObjectData(object objData)
        {
            // Keeps the raw payload untyped; although the interface's HistoryExecute returns a
            // DataTable, no conversion happens in this model.
            Result = objData;
        }
    }

    [CommandIDAttribute(CommandID.HistoryGetConnectionStringRequest)]
    class HistoryGetConnectionStringRequestModel : BaseRequestModel
    {
        public int Index { get; set; }

        internal override object GetObjectData()
        {
            // The index travels as a bare int.
            return Index;
        }

        internal override void SetObjectData(object objData)
        {
            // Unboxing cast: only a boxed int works. A boxed long or short throws
            // InvalidCastException, and null throws NullReferenceException.
            Index = (int)objData;
        }
    }

    [CommandIDAttribute(CommandID.HistoryGetConnectionStringResponse)]
    class HistoryGetConnectionStringResponseModel : BaseResponseModel
    {
        public string ConnectionString { get; set; }

        internal override object GetObjectData()
        {
            return ConnectionString;
        }

        internal override void SetObjectData(object objData)
        {
            // A non-string payload throws InvalidCastException; null is kept.
            ConnectionString = (string)objData;
        }
    }

    [CommandIDAttribute(CommandID.HistoryGetEnableRequest)]
    public class HistoryIsEnableRequestModel : BaseRequestModel
    {
        internal override object GetObjectData()
        {
            // No arguments are sent, so the payload is null.
            return null;
        }

        internal override void SetObjectData(object objData)
        {
            // NOOP
        }
    }

    [CommandIDAttribute(CommandID.HistoryGetEnableResponse)]
    class HistoryIsEnableResponseModel : BaseResponseModel
    {
        public bool IsEnabled { get; set; }

        internal override object GetObjectData()
        {
            return IsEnabled;
        }

        internal override void SetObjectData(object objData)
        {
            // Unboxing cast: only a boxed bool is accepted, and null throws
            // NullReferenceException.
            IsEnabled = (bool)objData;
        }
    }

    [CommandIDAttribute(CommandID.HistoryGetMaxCountRequest)]
    class HistoryGetMaxCountRequestModel : BaseRequestModel
    {
        public int Index { get; set; }

        internal override object GetObjectData()
        {
            return Index;
        }

        internal override void SetObjectData(object objData)
        {
            // Same boxed-int requirement as the connection-string request.
            Index = (int)objData;
        }
    }

    [CommandIDAttribute(CommandID.HistoryGetMaxCountResponse)]
    class HistoryGetMaxCountResponseModel : BaseResponseModel
    {
        public int Count { get; set; }

        internal override object GetObjectData()
        {
            return Count;
        }

        internal override void SetObjectData(object objData)
        {
            // Count must arrive as a boxed int; other numeric types throw InvalidCastException.
            Count = (int)objData;
        }
    }

    [CommandIDAttribute(CommandID.HistoryGetTablenameRequest)]
    class HistoryGetTableNameRequestModel : BaseRequestModel
    {
        public int Index { get; set; }

        internal override object GetObjectData()
        {
            return Index;
        }

        internal override void SetObjectData(object objData)
        {
            // Same boxed-int requirement as the other history index requests.
            Index = (int)objData;
        }
    }

    [CommandIDAttribute(CommandID.HistoryGetTablenameResponse)]
    class HistoryGetTableNameResponseModel : BaseResponseModel
    {
        public string TableName { get; set; }

        internal override object GetObjectData()
        {
            return TableName;
        }

        internal override void SetObjectData(object objData)
        {
            // A non-string table-name payload throws InvalidCastException; null is kept.
            TableName = (string)objData;
        }
    }

    #endregion HISTORY COMMAND

    [CommandIDAttribute(CommandID.SetApplicationNameRequest)]
    public class SetApplicationNameRequestModel : BaseRequestModel
    {
        public string ApplicationName { get; set; }

        internal override object GetObjectData()
        {
            // The application name is sent as a bare string.
            return ApplicationName;
        }

        internal override void SetObjectData(object objData)
        {
            ApplicationName = (string)objData;
        }
    }

    /// <summary>
    /// Uses KeepAlive, ID 2004 in the event range, and carries no payload in either direction. It
    /// derives from BaseResponseModel and also implements IEventSource.
    /// </summary>
    [CommandIDAttribute(CommandID.KeepAlive)]
    class KeepAliveModel : BaseResponseModel, IEventSource
    {
        #region IMetadata

        internal override object GetObjectData()
        {
            // NOOP
            return null;
        }

        internal override void SetObjectData(object objData)
        {
            // NOOP
        }

        #endregion
    }
}
