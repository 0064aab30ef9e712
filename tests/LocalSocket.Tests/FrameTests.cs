/*
 * Round-trips models through BaseModel's wire frame with no socket or service: each test writes
 * with SendModel into a MemoryStream, rewinds it and reads it back with BaseModel.ReceiveModel.
 * RoundTrip is the shared path. The other tests check multi-rank arrays inside Args, a send the
 * serializer refuses, and frames whose first or last byte has been altered.
 */
namespace CaoSQLExternalTriggerDispatcher.LocalSocket.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using CaoSQLExternalTriggerDispatcher.LocalSocket.Models;
    using Xunit;

    /// <summary>
    /// Models go through SendModel and BaseModel.ReceiveModel on a MemoryStream, so the real frame
    /// and serializer carry them.
    /// </summary>
    public class FrameTests
    {
        private static T RoundTrip<T>(BaseModel model) where T : BaseModel
        {
            var stream = new MemoryStream();
            model.SendModel(stream);
            stream.Position = 0;
            var received = Assert.IsType<T>(BaseModel.ReceiveModel(stream));
            // The reader must consume exactly the bytes the writer produced. Leftover or missing
            // bytes would shift the start of the next frame on a real link.
            Assert.Equal(stream.Length, stream.Position);
            return received;
        }

        [Fact]
        public void ExModelCarriesMultiRankArray()
        {
            var args = new int[2, 3] { { 1, 2, 3 }, { 4, 5, 6 } };
            var sent = new ExecuteExRequestModel { ControllerName = "Ctrl1", Command = "Cmd", Args = new object[] { args, new string[2, 1, 2] } };
            var received = RoundTrip<ExecuteExRequestModel>(sent);
            var values = (object[])received.Args;
            Assert.Equal(args, Assert.IsType<int[,]>(values[0]));
            // Only the shape of the empty string[2,1,2] is compared: GetLength over ranks 0, 1 and
            // 2 must give 2, 1, 2.
            Assert.Equal(new[] { 2, 1, 2 }, new[] { 0, 1, 2 }.Select(((Array)values[1]).GetLength));
        }

        [Fact]
        public void SerializerRefusesWhatItCannotCarry()
        {
            // The plain ExecuteRequestModel refuses a multi-rank Args with NotSupportedException,
            // while ExecuteExRequestModel above carries one.
            var multiRank = new ExecuteRequestModel { Command = "Cmd", Args = new int[2, 2] };
            Assert.Throws<NotSupportedException>(() => multiRank.SendModel(new MemoryStream()));
        }

        [Fact]
        public void ReceiveModelRejectsBrokenFrames()
        {
            var frame = new MemoryStream();
            new GetProjectNameResponseModel("Project").SendModel(frame);
            byte[] bytes = frame.ToArray();

            // An empty stream means a closed link and throws ConnectionClosedException. A first
            // byte of 2 instead of SOH, or a zeroed last byte, throws ArgumentException instead.
            Assert.Throws<ConnectionClosedException>(() => BaseModel.ReceiveModel(new MemoryStream()));
            bytes[0] = 2;
            Assert.Throws<ArgumentException>(() => BaseModel.ReceiveModel(new MemoryStream(bytes)));
            bytes[0] = BaseModel.SOH;
            bytes[bytes.Length - 1] = 0;
            Assert.Throws<ArgumentException>(() => BaseModel.ReceiveModel(new MemoryStream(bytes)));
        }
    }
}
