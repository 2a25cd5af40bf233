/*
 * Exercises IPS_JSONRPC against a freshly started IpsServer on a free port, covering synchronous
 * and asynchronous requests and the message sink, which returns only the changes newer than the
 * time stamp it last saw.
 */
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace DHTLogger.Tests
{
    public class JsonRpcTests
    {
        [Fact]
        public void RequestReturnsResultFaultOrNull()
        {
            string port;
            using (MonoProcess.StartIps(out port))
            {
                var ips = new IPS_JSONRPC();
                Assert.Equal(true, ips.IPS_Request("127.0.0.1", port, "user@user", "pw", "SetValueFloat", "57407,35.1", false));
                // A wrong password makes the server answer 401, which IPS_Request is expected to
                // report as the string "IPS Comm. Fault".
                Assert.Equal("IPS Comm. Fault", ips.IPS_Request("127.0.0.1", port, "user@user", "wrong", "SetValueFloat", "57407,35.1", false));
                // An unknown method gets a JSON-RPC error object without a result, and the request
                // then yields null.
                Assert.Null(ips.IPS_Request("127.0.0.1", port, "user@user", "pw", "NoSuchMethod", "57407", false));
            }
        }

        [Fact]
        public async Task RequestAsyncReturnsResult()
        {
            string port;
            using (MonoProcess.StartIps(out port))
                Assert.Equal(true, await new IPS_JSONRPC().IPS_RequestAsync("127.0.0.1", port, "user@user", "pw", "SetValueFloat", "57407,35.1", false));
        }

        [Fact]
        public void MessageSinkReturnsChangesSinceLastCall()
        {
            string port;
            using (MonoProcess.StartIps(out port))
            {
                var ips = new IPS_JSONRPC();
                ips.IPS_Request("127.0.0.1", port, "user@user", "pw", "SetValueFloat", "57407,35.1", false);
                ips.IPS_Request("127.0.0.1", port, "user@user", "pw", "SetValueFloat", "42514,65.2", false);

                // Being a fresh server, it stamped the two SetValueFloat changes 1 and 2, and the
                // sink returns both in call order.
                var changes = (IPS_Result[])ips.IPS_MessageSink("127.0.0.1", port, "user@user", "pw", false);
                Assert.True(ips.MSValidData);
                Assert.Equal(new[] { 57407, 42514 }, changes.Select(change => change.SenderID));
                Assert.Equal(new[] { 35.1m, 65.2m }, changes.Select(change => (decimal)change.Data));
                // The sink keeps the newest stamp it received, here 2, and sends it as the lower
                // bound on the next call.
                Assert.Equal(changes[1].TimeStamp, ips.TimeStamp);

                // No change is newer than stamp 2, so the server returns an empty array, which the
                // sink reports as null with MSValidData false.
                Assert.Null(ips.IPS_MessageSink("127.0.0.1", port, "user@user", "pw", false));
                Assert.False(ips.MSValidData);
            }
        }
    }
}
