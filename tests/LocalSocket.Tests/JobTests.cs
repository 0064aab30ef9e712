/*
 * Exercises the public jobs of LocalSocketClient and LocalSocketClientCache against the
 * StandInService that ServiceFixture starts, using its static helpers Item, Read, Write and Take.
 * Tests that add items remove them at their end, so the next test in the collection finds Ctrl1
 * and Ctrl2 as before. Most tests also check a request that the library or service rejects. A
 * rejection shows as DataTransfarException, as a failed IsSuccess with a nonzero HResult, or as a
 * timeout.
 */
namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Tests
{
    using System;
    using System.Collections.Concurrent;
    using System.Data;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using CaoSQLExternalTriggerDispatcher.LocalSocket.Models;
    using Xunit;
    using static ServiceFixture;

    /// <summary>
    /// One test a job of the library, through LocalSocketClient and LocalSocketClientCache against
    /// the stand-in service, with the mistakes each job's code or the service checks.
    /// </summary>
    [Collection(ServiceCollection.Name)]
    public class JobTests
    {
        [Fact]
        public void ConnectsAndCloses()
        {
            // The parameterless constructor connects at once. The (false, 1000) form below stays
            // closed until Open is called.
            using (var client = new LocalSocketClient())
            {
                Assert.True(client.IsOpen);
                // The reader thread must not keep the process alive when a program ends without Dispose.
                var reader = typeof(LocalSocketClient).GetField("_msgThread", BindingFlags.NonPublic | BindingFlags.Instance);
                // The field is looked up by name. Renaming _msgThread in LocalSocketClient makes
                // reader null and this line throw.
                Assert.True(((Thread)reader.GetValue(client)).IsBackground);
                Assert.NotNull(client.LocalEndPoint);
                int closed = 0;
                // closed counts ConnectionClosed raises: one for the Disconnect inside the lock
                // and one for the final Disconnect.
                client.ConnectionClosed += (s, e) => closed++;
                // Held across both calls, the client's own lock lets the closed link's reader reach
                // Disconnect only once the new link is open.
                lock (client)
                {
                    client.Disconnect();
                    Assert.False(client.IsOpen);
                    client.Open();
                }
                // Long enough for the closed link's reader to have ended without touching the new link.
                Thread.Sleep(500);
                Assert.Equal(Project, client.GetProjectName());
                // Still one after the sleep, so the reader of the first link raised nothing more
                // when it ended.
                Assert.Equal(1, closed);
                client.Disconnect();
                Assert.Equal(2, closed);
                // After Disconnect a request throws ConnectionClosedException; the client does not
                // reconnect by itself.
                Assert.Throws<ConnectionClosedException>(() => client.GetProjectName());
            }

            var later = new LocalSocketClient(false, 1000);
            Assert.False(later.IsOpen);
            later.Open();
            Assert.True(later.IsOpen);
            later.Dispose();
            Assert.False(later.IsOpen);
            // A disconnected client can be reopened, but Open after Dispose throws
            // ObjectDisposedException.
            Assert.Throws<ObjectDisposedException>(() => later.Open());
        }

        [Fact]
        public void ReadsItemAndControllerProperties()
        {
            using (var client = new LocalSocketClient())
            {
                client.AddItem("Ctrl1", Item("Read1", "12"));
                var request = new GetValueRequestModel();
                // Seven targets go in one request. The first four exist: item value, item
                // description, controller name and controller count. The last three name an
                // unknown item, an unknown property and an unknown controller.
                foreach (var target in new[] {
                    new[] { "Ctrl1", "Read1", ItemProperties.Value }, new[] { "Ctrl1", "Read1", ItemProperties.Description },
                    new[] { "Ctrl2", "", ControllerProperties.Name }, new[] { "Ctrl1", "", ControllerProperties.Count },
                    new[] { "Ctrl1", "NoSuch", ItemProperties.Value }, new[] { "Ctrl1", "Read1", "NoSuch" }, new[] { "NoSuch", "", "Name" } })
                {
                    request.ItemList.Add(new GetValueRequestItemModel(target[0], target[1], target[2]));
                }
                var items = client.GetValue(request).ItemList;
                // Values come back typed: "12" added as VT_I4 reads as int 12, and Description is
                // the "about " text that Item builds. Count is compared with GetItemNames because
                // the number of Ctrl1's items is not fixed here.
                Assert.Equal(new object[] { 12, "about Read1", "Ctrl2", client.GetItemNames("Ctrl1").Length }, items.Take(4).Select(i => i.Value));
                Assert.All(items.Take(4), i => Assert.True(i.IsSuccess));
                // A bad target fails only its own entry, with a nonzero HResult. The good entries
                // of the same request still succeed, and no exception is thrown for the request.
                Assert.All(items.Skip(4), i => Assert.False(i.IsSuccess));
                Assert.All(items.Skip(4), i => Assert.NotEqual(0, i.HResult));
                // Response entries echo ItemName, so a caller can match answers to targets.
                Assert.Equal("Read1", items[0].ItemName);
                client.RemoveItem("Ctrl1", "Read1");
            }
        }

        [Fact]
        public void WritesValues()
        {
            using (var client = new LocalSocketClient())
            {
                client.AddItem("Ctrl1", Item("Write1", "1"));
                // Fixed1 is ReadOnly, so the second entry of the request must fail without
                // stopping the first.
                client.AddItem("Ctrl1", Item("Fixed1", "5", attribute: ReadWriteAttribute.ReadOnly));
                var request = new PutValueRequestModel();
                request.ItemList.Add(new PutValueRequestItemModel("Ctrl1", "Write1", ItemProperties.Value, (object)2));
                request.ItemList.Add(new PutValueRequestItemModel("Ctrl1", "Fixed1", ItemProperties.Value, (object)6));
                var result = client.PutValue(request).ItemList;
                Assert.True(result[0].IsSuccess);
                Assert.False(result[1].IsSuccess);
                Assert.Equal(2, Read(client, "Ctrl1", "Write1", ItemProperties.Value).Value);
                // PrevValue holds the value before the last write: 1 from the initial value,
                // replaced by 2.
                Assert.Equal(1, Read(client, "Ctrl1", "Write1", ItemProperties.PrevValue).Value);
                Assert.Equal(5, Read(client, "Ctrl1", "Fixed1", ItemProperties.Value).Value);

                var delayed = new PutValueRequestModel();
                // The value reads 2 right after PutValue returns and 3 after sleeping 1000, so
                // this form applies the write later rather than before returning.
                delayed.ItemList.Add(new PutValueRequestItemModel("Ctrl1", "Write1", 3, 500));
                Assert.True(client.PutValue(delayed).ItemList[0].IsSuccess);
                Assert.Equal(2, Read(client, "Ctrl1", "Write1", ItemProperties.Value).Value);
                Thread.Sleep(1000);
                Assert.Equal(3, Read(client, "Ctrl1", "Write1", ItemProperties.Value).Value);

                var grid = new int[,] { { 1, 2 }, { 3, 4 } };
                var ex = new PutValueExRequestModel();
                ex.ItemList.Add(new PutValueRequestItemModel("Ctrl1", "Write1", ItemProperties.Value, grid));
                // The two-rank grid goes through PutValueEx. Afterwards PrevValue is 3 and the
                // plain GetValue of the item fails. Only the Ex read below returns the int[,]
                // intact.
                Assert.True(client.PutValueEx(ex).ItemList[0].IsSuccess);
                Assert.Equal(3, Read(client, "Ctrl1", "Write1", ItemProperties.PrevValue).Value);
                Assert.False(Read(client, "Ctrl1", "Write1", ItemProperties.Value).IsSuccess);
                var readEx = new GetValueExRequestModel();
                readEx.ItemList.Add(new GetValueRequestItemModel("Ctrl1", "Write1", ItemProperties.Value));
                readEx.ItemList.Add(new GetValueRequestItemModel("Ctrl1", "Fixed1", ItemProperties.Value));
                // Passing a GetValueExRequestModel to GetValue yields a GetValueExResponseModel.
                // The scalar Fixed1 still reads as 5 in the same Ex response.
                var values = Assert.IsType<GetValueExResponseModel>(client.GetValue(readEx)).ItemList;
                Assert.Equal(grid, Assert.IsType<int[,]>(values[0].Value));
                Assert.Equal(5, values[1].Value);
                client.RemoveItem("Ctrl1", "Write1");
                client.RemoveItem("Ctrl1", "Fixed1");
            }
        }

        [Fact]
        public void BrowsesTheProject()
        {
            using (var client = new LocalSocketClient())
            {
                Assert.Equal(Project, client.GetProjectName());
                // The names must be exactly Ctrl1 and Ctrl2 in this order, the controllers
                // ServiceFixture gives StandInService.
                Assert.Equal(new[] { "Ctrl1", "Ctrl2" }, client.GetControllerNames());
                client.AddItem("Ctrl2", Item("Browse1", "0"));
                Assert.Contains("Browse1", client.GetItemNames("Ctrl2"));
                // An unknown controller throws DataTransfarException rather than giving an empty
                // array.
                Assert.Throws<DataTransfarException>(() => client.GetItemNames("NoSuch"));
                client.RemoveItem("Ctrl2", "Browse1");
            }
        }

        [Fact]
        public void ExecutesCommands()
        {
            using (var client = new LocalSocketClient())
            {
                // Execute returns what the service answers. Here that is an object[] with the
                // command as its first element and the arguments passed as its second.
                var result = (object[])client.Execute("Ctrl1", "Move", new object[] { 1, "fast" });
                Assert.Equal("Move", result[0]);
                Assert.Equal(new object[] { 1, "fast" }, result[1]);
                var grid = new double[,] { { 1.5, 2 }, { 3, 4 }, { 5, 6 } };
                // ExecuteEx carries the double[,] both ways, with 1.5 kept exact. The serializer
                // refuses multi-rank arrays in the non-Ex request.
                Assert.Equal(grid, ((object[])client.ExecuteEx("Ctrl1", "Grid", grid))[1]);
                // ExecuteEngine names no controller, and the answer has null where arguments would
                // be.
                Assert.Equal(new object[] { "Reset", null }, client.ExecuteEngine("Reset"));
                // An unknown controller throws DataTransfarException from both Execute and
                // ExecuteEx, even with null arguments.
                Assert.Throws<DataTransfarException>(() => client.Execute("NoSuch", "Move", null));
                Assert.Throws<DataTransfarException>(() => client.ExecuteEx("NoSuch", "Move", null));
            }
        }

        [Fact]
        public void ReadsHistory()
        {
            using (var client = new LocalSocketClient())
            {
                Assert.True(client.HistoryIsEnable());
                var table = client.HistoryGetTableName();
                Assert.Contains(Project, table);
                // The table name contains the project name, and the connection string contains the
                // table name.
                Assert.Contains(table, client.HistoryGetConnectionString());
                Assert.True(client.HistoryGetMaxCount() > 0);
                client.AddItem("Ctrl1", Item("Logged1", "0", history: true));
                Write(client, "Ctrl1", "Logged1", 7);
                // HistoryExecute runs SQL text and returns a DataTable with DateTime,
                // ControllerName, ItemName and Value columns. Its last row is the write of 7 made
                // just above to the history-enabled item.
                var rows = client.HistoryExecute("SELECT * FROM " + table);
                Assert.Equal(new[] { "DateTime", "ControllerName", "ItemName", "Value" }, rows.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                var last = rows.Rows[rows.Rows.Count - 1];
                Assert.Equal(new object[] { "Ctrl1", "Logged1", 7 }, last.ItemArray.Skip(1));
                Assert.IsType<DateTime>(last["DateTime"]);
                // Each history getter also takes an int argument. The values 2 and 0 used here are
                // refused with DataTransfarException, while the parameterless forms above succeed.
                Assert.Throws<DataTransfarException>(() => client.HistoryGetTableName(2));
                Assert.Throws<DataTransfarException>(() => client.HistoryGetConnectionString(0));
                Assert.Throws<DataTransfarException>(() => client.HistoryGetMaxCount(2));
                client.RemoveItem("Ctrl1", "Logged1");
            }
        }

        [Fact]
        public void ControlsControllersAndItems()
        {
            using (var client = new LocalSocketClient())
            {
                client.ControllerStart("Ctrl2");
                // State is read as a controller property. It reads Active after ControllerStart
                // and Deactive after ControllerStop.
                Assert.Equal(CaoSQLCtrlState.Active, Read(client, "Ctrl2", "", ControllerProperties.State).Value);
                client.ControllerStop("Ctrl2");
                Assert.Equal(CaoSQLCtrlState.Deactive, Read(client, "Ctrl2", "", ControllerProperties.State).Value);
                client.AddItem("Ctrl2", Item("Snap1", "0"));
                // Snapshots of existing targets return without error; only unknown names throw, as
                // checked below.
                client.ControllerSnapshot("Ctrl2");
                client.ItemSnapshot("Ctrl2", "Snap1");
                Assert.Throws<DataTransfarException>(() => client.ControllerStart("NoSuch"));
                Assert.Throws<DataTransfarException>(() => client.ControllerSnapshot("NoSuch"));
                Assert.Throws<DataTransfarException>(() => client.ItemSnapshot("Ctrl2", "NoSuch"));
                client.RemoveItem("Ctrl2", "Snap1");
            }
        }

        [Fact]
        public void ConfiguresItems()
        {
            using (var client = new LocalSocketClient())
            {
                client.AddItem("Ctrl2", Item("Conf1", "1.5", VariantType.VT_R8));
                client.AddItem("Ctrl2", Item("Conf2", "text", VariantType.VT_BSTR));
                // InitializeType decides the type read back: "1.5" as VT_R8 reads as double 1.5,
                // and "text" as VT_BSTR reads as a string.
                Assert.Equal(1.5, Read(client, "Ctrl2", "Conf1", ItemProperties.Value).Value);
                Assert.Equal("text", Read(client, "Ctrl2", "Conf2", ItemProperties.Value).Value);
                // A duplicate item name on the same controller and an unknown controller are both
                // refused.
                Assert.Throws<DataTransfarException>(() => client.AddItem("Ctrl2", Item("Conf1", "1")));
                Assert.Throws<DataTransfarException>(() => client.AddItem("NoSuch", Item("Conf3", "1")));

                // RemoveItem also takes a position in the GetItemNames order, so Conf1 goes by
                // index and Conf2 by name.
                client.RemoveItem("Ctrl2", Array.IndexOf(client.GetItemNames("Ctrl2"), "Conf1"));
                client.RemoveItem("Ctrl2", "Conf2");
                Assert.DoesNotContain(client.GetItemNames("Ctrl2"), n => n.StartsWith("Conf"));
                // Removing a name already gone, or index 999 past the list, throws
                // DataTransfarException.
                Assert.Throws<DataTransfarException>(() => client.RemoveItem("Ctrl2", "Conf2"));
                Assert.Throws<DataTransfarException>(() => client.RemoveItem("Ctrl2", 999));
            }
        }

        [Fact]
        public void NamesTheApplication()
        {
            using (var client = new LocalSocketClient())
            {
                var messages = new BlockingCollection<CaoSQLMessageEventModel>();
                client.OnMessage += (s, e) => messages.Add(e.Message);
                // The name set here comes back as the message's Destination after the Execute of
                // Hello. Source is the controller, Description the command and Value the argument.
                client.SetApplicationName("Tester");
                client.Execute("Ctrl1", "Hello", 5);
                // The message may arrive after Execute returns, so Take waits for it instead of
                // reading it at once.
                var message = Take(messages);
                Assert.Equal(new object[] { "Tester", "Ctrl1", "Hello", 5 }, new[] { message.Destination, message.Source, message.Description, message.Value });
            }
        }

        [Fact]
        public void ReceivesEventsWhileHandlersAreAttached()
        {
            // Two clients on separate connections: events caused by actor must reach handlers
            // attached on listener.
            using (var listener = new LocalSocketClient())
            using (var actor = new LocalSocketClient())
            {
                var items = new BlockingCollection<string>();
                var states = new BlockingCollection<string>();
                OnChangeItemEventHandler onItem = (s, e) => items.Add(e.ControllerName + "/" + e.ItemName);
                OnChangeStateEventHandler onState = (s, e) => states.Add(e.ControllerName + "/" + e.State);
                listener.OnChangeItem += onItem;
                listener.OnChangeState += onState;
                // raise: true sets RaiseOnChangeEvent, so writes to Event1 raise OnChangeItem.
                actor.AddItem("Ctrl2", Item("Event1", "0", raise: true));
                Write(actor, "Ctrl2", "Event1", 1);
                Assert.Equal("Ctrl2/Event1", Take(items));
                actor.ItemSnapshot("Ctrl2", "Event1");
                // An item snapshot raises OnChangeItem as well.
                Assert.Equal("Ctrl2/Event1", Take(items));
                actor.ControllerStart("Ctrl2");
                Assert.Equal("Ctrl2/" + CaoSQLCtrlState.Active, Take(states));

                // The handlers are kept in variables so the same delegates can be detached. After
                // that, changes must not reach the collections.
                listener.OnChangeItem -= onItem;
                listener.OnChangeState -= onState;
                Write(actor, "Ctrl2", "Event1", 2);
                actor.ControllerStop("Ctrl2");
                // Long enough for a keep-alive frame, which the client passes over.
                Thread.Sleep(3500);
                Assert.Empty(items);
                Assert.Empty(states);
                // The listener's link still answers after the unhandled events and the wait.
                Assert.Equal(Project, listener.GetProjectName());
                actor.RemoveItem("Ctrl2", "Event1");
            }
        }

        [Fact]
        public void PoolsConnections()
        {
            // The cache holds one client, so while first is held, a second GetCachedClient(300)
            // throws TimeoutException.
            var cache = new LocalSocketClientCache(1);
            // The cache's thread must not keep the process alive when a program ends without Dispose.
            var thread = typeof(LocalSocketClientCache).GetField("_clientCreateThread", BindingFlags.NonPublic | BindingFlags.Instance);
            // The field is looked up by name; renaming _clientCreateThread makes thread null and
            // this line throw.
            Assert.True(((Thread)thread.GetValue(cache)).IsBackground);
            var first = cache.GetCachedClient();
            Assert.Equal(Project, first.GetProjectName());
            Assert.Throws<TimeoutException>(() => cache.GetCachedClient(300));
            first.Dispose();
            // The repeated Dispose must not return the client a second time. The timeout inside
            // the using block proves the pool still holds only one.
            first.Dispose();
            using (var again = cache.GetCachedClient())
            {
                Assert.Equal(new[] { "Ctrl1", "Ctrl2" }, again.GetControllerNames());
                // The second Dispose of the first wrapper gave nothing back twice.
                Assert.Throws<TimeoutException>(() => cache.GetCachedClient(300));
            }
            cache.Dispose();
            // After the cache is disposed, GetCachedClient throws InvalidOperationException
            // instead of waiting.
            Assert.Throws<InvalidOperationException>(() => cache.GetCachedClient());
        }
    }
}
