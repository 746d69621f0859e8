/*
 * Integration tests that drive ActivationClient and UpdateClient over HTTP against
 * StandInServer.Program, which StandInServerFixture starts on a free loopback port once for the
 * test class and closes afterwards. Activation, session, registration and Pulse calls are all
 * expected to be refused: InvalidLicenseKey statuses, false from calls that report only success,
 * and null user lists. The update tests expect the off-maintenance route to offer the newest
 * listed release, and the last test expects a disposed client to work again after
 * ReinitializeClient.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace TELTATRO.ActivationCommonKit.Tests
{
    //Summary:
    //      Starts the stand-in server (stubs/StandInServer) on a free loopback port.
    public class StandInServerFixture : IDisposable
    {
        /// <summary>
        /// FreePort runs as the field initializer, so the address exists before the constructor
        /// starts the listener on it.
        /// </summary>
        public readonly string Path = string.Format("http://127.0.0.1:{0}/", FreePort());
        private HttpListener mListener;

        public StandInServerFixture()
        {
            mListener = StandInServer.Program.Start(Path);
        }

        /// <summary>
        /// Port 0 makes the system pick an unused loopback port; the listener is stopped straight
        /// away so the port is free for the caller.
        /// </summary>
        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Closing the listener makes the server's pending GetContextAsync throw, which ends its
        /// accept loop.
        /// </summary>
        public void Dispose()
        {
            mListener.Close();
        }
    }

    /// <summary>
    /// IClassFixture shares one server among all tests of this class.
    /// </summary>
    public class ClientTests : IClassFixture<StandInServerFixture>
    {
        private static readonly string smKey = ActivationCodeTests.smPerpetualKey;
        private static readonly UpdateVersion smVersion = new UpdateVersion() { Major = 7, Minor = 0 };
        private ActivationClient mClient;

        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets a client of its own.
        /// </summary>
        public ClientTests(StandInServerFixture server)
        {
            mClient = new ActivationClient(server.Path);
        }

        [Fact]
        public async Task ActivationIsRefused()
        {
            Assert.Equal(ActivationStatusCode.InvalidLicenseKey, (await Activate()).Status);
            Assert.Equal(ActivationStatusCode.InvalidLicenseKey, (await mClient.ValidateActivation(smKey, "MIM", smVersion, "machine-1", "host", "corp", "ada@example.org", "Ada", "Lovelace", null)).Status);
            Assert.Equal(CanProductActivateResponseTypes.InvalidLicenseKey, await mClient.CanActivateProduct(smKey, "MIM", 7, 0));
            // The release route answers 403, which the client reports as false.
            Assert.False(await mClient.ReleaseProductActivation(smKey, "MIM", "machine-1", "corp", 7, 0));
        }

        [Fact]
        public async Task FloatingSessionIsRefused()
        {
            SessionResponse session = await mClient.RequestSession(smKey, "MIM", 7, 0, "machine-1");
            Assert.Equal(SessionRequestCode.InvalidLicenseKey, session.Code);
            // The server sends only a refusal code, and the test expects SessionID -1 then; that
            // ID is passed on to the session calls that follow.
            Assert.Equal(-1, session.SessionID);
            // Ping, validate and release all get 403 from the server, so each must give false.
            Assert.False(await mClient.SessionPing(smKey, "MIM", 7, 0, "machine-1", session.SessionID));
            Assert.False(await mClient.ValidateActiveSession(smKey, "MIM", 7, 0, "machine-1", session.SessionID));
            Assert.False(await mClient.ReleaseSession(smKey, "MIM", 7, 0, "machine-1", session.SessionID));
        }

        [Fact]
        public async Task RegistrationIsRefused()
        {
            Assert.False(await mClient.RegisterUser(smKey, "MIM", 7, 0, "Ms", "Ada", "Lovelace", "A", "ada@example.org", "1 Main St", null, "London", null, "N1", "UK", "Analytical", "555"));
        }

        [Fact]
        public async Task PulseIsRefused()
        {
            Assert.Equal(ActivationStatusCode.InvalidLicenseKey, (await mClient.IsPulseKeyValid(smKey)).Status);
            // The server answers 403 for this route, and the client is expected to give null.
            Assert.Null(await mClient.GetPulseUsers(smKey, "PLC"));
            // A port freed by FreePort has no listener, so the connection fails; GetPulseUsers is
            // expected to give null rather than throw.
            ActivationClient unanswered = new ActivationClient(string.Format("http://127.0.0.1:{0}/", StandInServerFixture.FreePort()));
            Assert.Null(await unanswered.GetPulseUsers(smKey, "PLC"));
        }

        [Fact]
        public async Task UpdatesOfferTheNewestListedRelease()
        {
            // Reuses the activation client's base address, so both clients reach the same server.
            UpdateClient client = new UpdateClient(mClient.Path);
            UpdateProductResponse update = await client.UpdateProductOffMaintenance("APP", UpdateChannelTypes.Live, UpdateArchitectureType.x64, smVersion);
            Assert.Equal(UpdateProductResponseCode.OK, update.ResponseCode);
            // Name, minor version and download path come from the newest APP entry in
            // releases.json that is newer than 7.0 for Live and x64.
            Assert.Equal("APP 7.2", update.Name);
            Assert.Equal(2, update.Version.Minor);
            Assert.Equal("downloads/APP-7.2.0.0-x64.zip", update.DownloadPath);
            // The server answers LicenseKeyNotFound for a key that passes VerifyLicenseKey and
            // LicenseKeyInvalid otherwise.
            Assert.Equal(UpdateProductResponseCode.LicenseKeyNotFound, (await client.UpdateProduct(smKey, "MIM", UpdateChannelTypes.Live, UpdateArchitectureType.x64, smVersion)).ResponseCode);
            // The server answers 403 for this route, which the client reports as false.
            Assert.False(await client.AreUpdatesAvailable(smKey, "MIM", UpdateChannelTypes.Live, UpdateArchitectureType.x64, smVersion));
        }

        [Fact]
        public async Task ClientWorksAfterDisposeAndReinitialize()
        {
            // Disposing affects only this test's own client, so the other tests still get a live
            // one.
            mClient.Dispose();
            mClient.ReinitializeClient(null);
            Assert.Equal(ActivationStatusCode.InvalidLicenseKey, (await Activate()).Status);
        }

        private Task<AppActivation> Activate()
        {
            // Uses the current request version, as a real caller would.
            return mClient.ActivateProduct(smKey, "MIM", smVersion, "machine-1", "host", "corp", "ada@example.org", "Ada", "Lovelace", null, ActivationCode.CurrentActivationRequestVersion);
        }
    }
}
