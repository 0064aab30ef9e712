/*
 * Gives the service-dependent tests one StandInService for Project1 with controllers Ctrl1 and
 * Ctrl2. xUnit creates it once for the Service collection and disposes it after that collection's
 * tests. The static helpers redirect clients to another port through the registry, build
 * AddItemModel values, send single-entry reads and writes, and wait for events. Test classes
 * import them with using static.
 */
namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Tests
{
    using System;
    using System.Collections.Concurrent;
    using System.Net;
    using System.Net.Sockets;
    using CaoSQLExternalTriggerDispatcher.LocalSocket.Models;
    using LocalService;
    using Microsoft.Win32;
    using Xunit;

    /// <summary>
    /// The tests that talk to the stand-in service share one, so they run one at a time.
    /// </summary>
    [CollectionDefinition(Name)]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
        public const string Name = "Service";
    }

    public class ServiceFixture : IDisposable
    {
        public const string Project = "Project1";
        private readonly StandInService _service = new StandInService(Project, "Ctrl1", "Ctrl2");

        public ServiceFixture()
        {
            _service.Start();
        }

        public void Dispose()
        {
            _service.Stop();
        }

        /// <summary>
        /// Points every client opened until ResetPort at a free port of this machine, through the
        /// registry value that LocalSocketClient reads.
        /// </summary>
        public static int UseOtherPort()
        {
            // Port 0 lets the system pick a free loopback port. The listener is stopped at once so
            // the test can bind that port itself.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // CreateSubKey opens the key or creates it when absent, so the value can be written on
            // a machine that lacks it.
            using (var key = Registry.ClassesRoot.CreateSubKey(@"Software\CaoSQL"))
            {
                key.SetValue("LocalServerPort", port);
            }
            return port;
        }

        public static void ResetPort()
        {
            using (var key = Registry.ClassesRoot.CreateSubKey(@"Software\CaoSQL"))
            {
                // With false, deleting an absent value does nothing, so ResetPort can run in
                // finally even when UseOtherPort never wrote it.
                key.DeleteValue("LocalServerPort", false);
            }
        }

        public static AddItemModel Item(string name, string value, VariantType type = VariantType.VT_I4, bool raise = false, bool history = false,
            ReadWriteAttribute attribute = ReadWriteAttribute.ReadWrite)
        {
            return new AddItemModel
            {
                ItemName = name, Description = "about " + name, ReadWriteAttribute = attribute, InitializationExistance = true,
                InitializeValue = value, InitializeType = type, RaiseOnChangeEvent = raise, UseHistory = history,
            };
        }

        public static GetValueResponseItemModel Read(ILocalSocketClient client, string controller, string item, string property)
        {
            var request = new GetValueRequestModel();
            request.ItemList.Add(new GetValueRequestItemModel(controller, item, property));
            // Assert.Single fails unless exactly one entry comes back. The entry is returned
            // without checking IsSuccess, so callers test that themselves.
            return Assert.Single(client.GetValue(request).ItemList);
        }

        public static PutValueResponseItemModel Write(ILocalSocketClient client, string controller, string item, object value)
        {
            var request = new PutValueRequestModel();
            request.ItemList.Add(new PutValueRequestItemModel(controller, item, ItemProperties.Value, value));
            return Assert.Single(client.PutValue(request).ItemList);
        }

        public static T Take<T>(BlockingCollection<T> arrived)
        {
            T value;
            // TryTake waits up to 5000 ms, so an event that never arrives fails the test with a
            // message instead of hanging it.
            Assert.True(arrived.TryTake(out value, 5000), "no event arrived");
            return value;
        }
    }
}
