/*
 * Checks three rules the jobs rely on. The client takes its port from the LocalServerPort registry
 * value, it notices when the other side closes the link, and it drops a late answer rather than
 * taking it for a newer request. Tests move clients to a fresh port with UseOtherPort and call
 * ResetPort in finally. This keeps the shared service on the default port reachable for the other
 * tests.
 */
namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Tests
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using System.Threading.Tasks;
    using CaoSQLExternalTriggerDispatcher.LocalSocket.Models;
    using LocalService;
    using Xunit;
    using static ServiceFixture;

    /// <summary>
    /// The rules the jobs rest on: where the client connects, a link that closes under it, and an
    /// answer that does not come in time.
    /// </summary>
    [Collection(ServiceCollection.Name)]
    public class RuleTests
    {
        [Fact]
        public void ConnectsToThePortTheRegistryNames()
        {
            try
            {
                UseOtherPort();
                // Nothing listens on the new port yet, and the constructor connects at once, so it
                // throws a SocketException or a subclass.
                Assert.ThrowsAny<SocketException>(() => new LocalSocketClient());
                var other = new StandInService("Project2", "CtrlX");
                other.Start();
                try
                {
                    using (var client = new LocalSocketClient())
                    {
                        Assert.Equal("Project2", client.GetProjectName());
                    }
                }
                finally
                {
                    other.Stop();
                }
            }
            finally
            {
                ResetPort();
            }
            // With the registry value deleted, clients reach the shared Project1 service again.
            using (var client = new LocalSocketClient())
            {
                Assert.Equal(Project, client.GetProjectName());
            }
        }

        [Fact]
        public void ClientNoticesTheLinkClosing()
        {
            var other = new StandInService("Project2", "CtrlX");
            try
            {
                UseOtherPort();
                other.Start();
                using (var client = new LocalSocketClient())
                {
                    var closed = new ManualResetEventSlim();
                    client.ConnectionClosed += (s, e) => closed.Set();
                    other.Stop();
                    // Stopping the service must raise ConnectionClosed within 5000 ms with no
                    // request from the client, and IsOpen then reads false.
                    Assert.True(closed.Wait(5000));
                    Assert.False(client.IsOpen);
                    Assert.Throws<ConnectionClosedException>(() => client.GetProjectName());
                }
            }
            finally
            {
                ResetPort();
            }
        }

        [Fact]
        public void NoAnswerInTimeThrowsAndTheLinkStaysUsable()
        {
            // A peer that answers the first request only after the client gave up on it.
            var peer = new TcpListener(IPAddress.Loopback, UseOtherPort());
            peer.Start();
            try
            {
                var answering = Task.Run(() =>
                {
                    using (var link = peer.AcceptTcpClient())
                    {
                        var stream = link.GetStream();
                        for (int i = 0; i < 2; i++)
                        {
                            var request = BaseModel.ReceiveModel(stream);
                            // Only the first request is held 500 ms, past the client's limit of
                            // 100. Both answers copy the request's CommunicationSerialNumber, so
                            // the late Answer0 can be told apart from Answer1.
                            if (i == 0)
                            {
                                Thread.Sleep(500);
                            }
                            new GetProjectNameResponseModel("Answer" + i) { CommunicationSerialNumber = request.CommunicationSerialNumber }.SendModel(stream);
                        }
                    }
                });
                using (var client = new LocalSocketClient())
                {
                    Assert.Throws<TimeoutException>(() => client.GetProjectName(100));
                    // The late answer to the first request is dropped, not taken for the second.
                    Assert.Equal("Answer1", client.GetProjectName());
                }
                // Waiting on the task rethrows any exception the peer hit, such as a second
                // request that never came.
                answering.Wait();
            }
            finally
            {
                peer.Stop();
                ResetPort();
            }
        }
    }
}
