// A short example of the library: run it with mono while the local service (here the stand-in of
// stubs/LocalService) is running.
namespace Example
{
    using System;
    using System.Data;
    using System.Linq;
    using System.Threading;
    using CaoSQLExternalTriggerDispatcher.LocalSocket;
    using CaoSQLExternalTriggerDispatcher.LocalSocket.Models;

    /// <summary>
    /// Runs a fixed sequence of requests against the local service through one client, then one
    /// more through a client handed out by a cache, and prints each result or failure.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // Declared outside the try so that the using block below can own it; if construction
            // throws, the message is printed and Main ends before any step runs.
            LocalSocketClient client;
            try
            {
                client = new LocalSocketClient();
            }
            catch (Exception e)
            {
                Console.WriteLine("cannot connect to the local service: {0}", e.Message);
                return;
            }

            // The client is disposed only after all the steps and the pause for events have
            // finished.
            using (client)
            {
                client.SetApplicationName("Example");
                // The handlers are attached before the first request, so events caused by the
                // steps below can be printed as they arrive.
                client.OnChangeItem += (s, e) => Console.WriteLine("  event OnChangeItem: {0}/{1}", e.ControllerName, e.ItemName);
                client.OnChangeState += (s, e) => Console.WriteLine("  event OnChangeState: {0} is in state {1}", e.ControllerName, e.State);
                client.OnMessage += (s, e) => Console.WriteLine("  event OnMessage: {0} from {1} to {2}", e.Message.Description, e.Message.Source, e.Message.Destination);

                Step("project", () => client.GetProjectName());
                // Shared by the lambdas below: the controllers step sets it to the first name. If
                // that step fails, for example because First throws on an empty list, it stays
                // null and each later step that uses it is reported as failed.
                string controller = null;
                Step("controllers", () =>
                {
                    var names = client.GetControllerNames();
                    controller = names.First();
                    return string.Join(", ", names);
                });
                Step("add items", () =>
                {
                    // Only Counter asks for change events and history, so writes to Label add no
                    // history rows and raise no item events.
                    client.AddItem(controller, new AddItemModel { ItemName = "Counter", InitializationExistance = true, InitializeValue = "0",
                        InitializeType = VariantType.VT_I4, RaiseOnChangeEvent = true, UseHistory = true });
                    client.AddItem(controller, new AddItemModel { ItemName = "Label", InitializationExistance = true, InitializeValue = "start",
                        InitializeType = VariantType.VT_BSTR });
                    return string.Join(", ", client.GetItemNames(controller));
                });
                Step("put values", () =>
                {
                    var request = new PutValueRequestModel();
                    request.ItemList.Add(new PutValueRequestItemModel(controller, "Counter", ItemProperties.Value, (object)42));
                    request.ItemList.Add(new PutValueRequestItemModel(controller, "Label", ItemProperties.Value, "hello"));
                    // Each written item is reported on its own, so one refused item does not hide
                    // the others.
                    return string.Join(", ", client.PutValue(request).ItemList.Select(i => i.ItemName + (i.IsSuccess ? " written" : " refused")));
                });
                Step("get values", () =>
                {
                    var request = new GetValueRequestModel();
                    request.ItemList.Add(new GetValueRequestItemModel(controller, "Counter", ItemProperties.Value));
                    request.ItemList.Add(new GetValueRequestItemModel(controller, "Label", ItemProperties.Value));
                    // Label is read twice: its current value and its PrevValue property.
                    request.ItemList.Add(new GetValueRequestItemModel(controller, "Label", ItemProperties.PrevValue));
                    return string.Join(", ", client.GetValue(request).ItemList.Select(i => i.ItemName + "." + i.Property + " = " + i.Value));
                });
                Step("start controller", () =>
                {
                    client.ControllerStart(controller);
                    return "done";
                });
                // The cast to object[] throws if Execute returns another type; Step then prints
                // the failure and the run goes on.
                Step("execute", () => string.Join(", ", (object[])client.Execute(controller, "Greet", "world")));
                Step("history", () =>
                {
                    // The table name is fetched from the service first and then placed into the
                    // query text.
                    var table = client.HistoryExecute("SELECT * FROM " + client.HistoryGetTableName());
                    return string.Join(" | ", table.Rows.Cast<DataRow>().Select(row => string.Join(", ", row.ItemArray)));
                });
                Step("remove items", () =>
                {
                    client.RemoveItem(controller, "Counter");
                    client.RemoveItem(controller, "Label");
                    return "left: " + string.Join(", ", client.GetItemNames(controller));
                });
                // The events are raised on other threads; give them a moment to print.
                Thread.Sleep(500);
            }

            // The pooled client is disposed before the cache, because nested using blocks end in
            // reverse order.
            using (var cache = new LocalSocketClientCache())
            using (var pooled = cache.GetCachedClient())
            {
                Step("project through the cache", () => pooled.GetProjectName());
            }
        }

        /// <summary>
        /// Runs one request and prints its result under the given label. Any exception is caught
        /// and printed, so a failing step never stops the steps after it.
        /// </summary>
        private static void Step(string what, Func<object> call)
        {
            try
            {
                Console.WriteLine("{0}: {1}", what, call());
            }
            catch (Exception e)
            {
                Console.WriteLine("{0} failed: {1}", what, e.Message);
            }
        }
    }
}
