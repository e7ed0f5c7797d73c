using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Renmeza.Torridon.Terminal;
using Xunit;

namespace Tests
{
    /// <summary>
    /// An array controller stand-in with a module on port 1 and nothing on port 2.
    /// </summary>
    public class ControllerStandIn : StandIn
    {
        public ControllerStandIn() : base("127.0.0.2", "--serial 2000-09-001 --module \"1=2000-01-101,QTL2000-01,Power Module\"") { }
    }

    /// <summary>
    /// xUnit creates one ControllerStandIn before the first test in this class and disposes it
    /// after the last, so every case talks to the same process.
    /// </summary>
    public class TerminalCommsTests : IClassFixture<ControllerStandIn>
    {
        /// <summary>
        /// Each call builds new comms objects, and each yielded array is one theory case.
        /// </summary>
        public static IEnumerable<object[]> LanComms(string Address)
        {
            yield return new object[] { new TCPComms(Address, -1, 2000) };
            yield return new object[] { new TelnetComms(Address, 23, 2000) };
            yield return new object[] { new RestComms(Address, 2000, new OpenParameters()) };
        }

        public static IEnumerable<object[]> Reachable() { return LanComms("127.0.0.2"); }

        public static IEnumerable<object[]> Unreachable()
        {
            foreach (object[] comms in LanComms("127.0.0.9")) { yield return comms; }
            yield return new object[] { new UsartComms("/dev/no-such-port", false, 200) };
        }

        [Theory, MemberData(nameof(Reachable))]
        public void LanCommsRunCommandsOnTheModule(ITerminalComms Comms)
        {
            Assert.True(Comms.OpenPort());
            Assert.Equal(new[] { "2000-09-001" }, Comms.RunCommand("*SERIAL?").TerminalResponse);
            Assert.True(Comms.CheckComms());
            // An unknown command still gets a reply, whose first line begins with FAIL.
            Assert.StartsWith("FAIL", Comms.RunCommand("no such command").TerminalResponse[0]);
            Comms.Close();
            Assert.False(Comms.IsPortOpen);
        }

        [Theory, MemberData(nameof(Unreachable))]
        public void OpenPortFailsWithAnErrorAndCommandsReportNotConnected(ITerminalComms Comms)
        {
            // After a failed open, the last error holds text, and RunCommand reports NOT CONNECTED
            // instead of trying to send.
            Assert.False(Comms.OpenPort());
            Assert.NotEmpty(Comms.GetLastError());
            SynchronousResponseReader response = Comms.RunCommand("hello?");
            Assert.False(response.Success);
            Assert.Equal("NOT CONNECTED", response.Error);
        }

        [Fact]
        public void ReplyNotCompleteInTimeIsATimeoutAndClosesTheConnection()
        {
            // This listener accepts on 5026 but never reads or writes, so any command sent to it
            // gets no reply; the finally stops it even when an assert fails.
            TcpListener silent = new TcpListener(IPAddress.Parse("127.0.0.2"), 5026);
            silent.Start();
            try
            {
                TCPComms comms = new TCPComms("127.0.0.2", 5026, 300);
                Assert.True(comms.OpenPort());
                Assert.Equal("TIMEOUT", comms.RunCommand("hello?").Error);
                // A timed-out reply also closes the connection.
                Assert.False(comms.IsPortOpen);
            }
            finally
            {
                silent.Stop();
            }
        }

        [Fact]
        public void IntermediaryReachesTheModuleOnItsPort()
        {
            TCPComms controller = new TCPComms("127.0.0.2", -1, 2000);
            IntermediaryArrayComms module = new IntermediaryArrayComms(controller, "1");
            // Both intermediaries use the one controller connection, and it stays open until the
            // last of them is closed.
            IntermediaryArrayComms empty = new IntermediaryArrayComms(controller, "2");
            Assert.True(module.OpenPort());
            Assert.True(empty.OpenPort());

            Assert.True(module.CheckComms());
            Assert.Equal(new[] { "2000-01-101" }, module.RunCommand("*SERIAL?").TerminalResponse);
            Assert.Equal(new[] { "2000-01-101" }, module.BeginTerminalCommand("*SERIAL?", ReaderType.TerminalAscii, ReaderParseMode.Default).Response.TerminalResponse);

            // Nothing is on port 2, so the command times out with an empty response and the last
            // error reads "Port not responding".
            SynchronousResponseReader missing = empty.RunCommand("*SERIAL?");
            Assert.Equal("TIMEOUT", missing.Error);
            Assert.Empty(missing.TerminalResponse);
            Assert.Equal("Port not responding", empty.GetLastError()[0]);

            module.Close();
            Assert.True(controller.IsPortOpen);
            empty.Close();
            Assert.False(controller.IsPortOpen);
        }
    }
}
