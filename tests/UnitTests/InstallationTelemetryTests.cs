/*
 * Tests InstallationTelemetryController, TelemetryNetworkController and
 * TelemetrySettingsReadController against the machine registry and a loopback HTTP server. They
 * cover parsing details from command-line arguments, building user agents and request paths,
 * keeping the installation id in the registry, choosing the source environment from settings, and
 * sending with fallback. xUnit disposes each test instance, and Dispose removes the product key
 * tree, so each test starts with no id or settings.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Controllers.Network;
using Intel.DSA.CommonCore.Controllers.Telemetry;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Helpers;
using Microsoft.Win32;
using Xunit;

namespace UnitTests
{
    public class InstallationTelemetryTests : IDisposable
    {
        private readonly TestLogging _logging = new TestLogging();
        private readonly RegistryController _registry = new RegistryController();

        public void Dispose()
        {
            // Passing false keeps a test that never created the key from throwing here.
            Registry.LocalMachine.DeleteSubKeyTree(CommonConstants.IDSA_REGISTRY_KEY, false);
        }

        [Fact]
        public async Task EventIsSentWithUserAgentToTheRequestUri()
        {
            var controller = new InstallationTelemetryController(_logging);
            // A program name that matches no enum member leaves InvokedProgramName null, while the
            // environment and the initiator parse into their enums.
            var details = controller.GetDetailsFromArgs(new[] { "DsaSourceEnvironment=Dev", "DsaRequestInitiator=User", "DsaInvokedProgramName=Nobody" });
            string id = controller.GetOrGenerateInstallationId();
            var userAgent = InstallationTelemetryController.CreateUserAgent(TelemetryProgramName.DSAInstaller, "1.2.3.4", id,
                details.InvokedProgramName, details.RequestInitiator, "1.0");

            Assert.Equal(SourceEnvironment.Dev, details.SourceEnvironment);
            Assert.Equal(TelemetryRequestInitiator.User, details.RequestInitiator);
            Assert.Null(details.InvokedProgramName);
            // The comment slots are invoked program, lowercase initiator, version and installation
            // id, separated by slashes; the null program leaves the first slot empty.
            Assert.Equal($"(/user/1.0/{id})", userAgent.Comment);
            // The path is resource and action in lowercase, then version, result and detail, under
            // a host chosen by the environment; the detail 1/0 keeps its slash.
            Assert.Equal(new Uri("https://telemetry-dev.example/v2/install/success/1.2.3.4/0/1/0"),
                controller.GetRequest(TelemetryResource.Install, TelemetryAction.Success, details.SourceEnvironment, "1.2.3.4", "0", "1/0"));

            using (var server = new LoopbackServer(200))
            {
                var network = new TelemetryNetworkController(_logging);
                // Creating the network controller leaves the global certificate callback unset,
                // and DynamicProxy hands back the credentials it is given.
                Assert.Null(ServicePointManager.ServerCertificateValidationCallback);
                Assert.Same(CredentialCache.DefaultCredentials, new DynamicProxy { Credentials = CredentialCache.DefaultCredentials }.Credentials);
                Assert.True(network.SetUserAgent(userAgent));
                Assert.True(await network.SendGetRequest(server.Uri));
                Assert.Equal(new[] { $"DSAInstaller/1.2.3.4 (/user/1.0/{id})" }, server.UserAgents);
            }
        }

        [Fact]
        public void ArgumentsRoundTripThroughCommandLineArgs()
        {
            var controller = new InstallationTelemetryController(_logging);
            var details = new Intel.DSA.CommonCore.Models.Telemetry.InstallationTelemetryDetails(
                SourceEnvironment.Staging, TelemetryInvokedProgramName.Installer, TelemetryRequestInitiator.Msiexec);
            details.CallingProcessIdFilters.Add(12);

            // Splitting on single spaces leaves an empty entry at the double space shown below,
            // which parsing has to tolerate for the round trip to work.
            var parsed = controller.GetDetailsFromArgs(details.CommandLineArgs.Split(' '));

            Assert.Equal("DsaSourceEnvironment=Staging DsaInvokedProgramName=Installer DsaRequestInitiator=Msiexec  callingProcessId=12", details.CommandLineArgs);
            Assert.Equal(details.SourceEnvironment, parsed.SourceEnvironment);
            Assert.Equal(details.InvokedProgramName, parsed.InvokedProgramName);
            Assert.Equal(details.RequestInitiator, parsed.RequestInitiator);
        }

        /// <summary>
        /// A null part is left out rather than sent as an empty segment, a null environment gives
        /// the same host as Production, and the detail is appended only after a result.
        /// </summary>
        [Theory]
        [InlineData(null, null, null, null, "https://telemetry.example/v2/uninstall/error")]
        [InlineData(SourceEnvironment.Qa, "2.0", null, "detail", "https://telemetry-qa.example/v2/uninstall/error/2.0")]
        [InlineData(SourceEnvironment.Staging, null, "1603", "4/2", "https://telemetry-preprod.example/v2/uninstall/error/1603/4/2")]
        [InlineData(SourceEnvironment.Production, "2.0", "1603", null, "https://telemetry.example/v2/uninstall/error/2.0/1603")]
        public void RequestPathLeavesOutMissingParts(SourceEnvironment? environment, string version, string result, string detail, string expected)
        {
            var controller = new InstallationTelemetryController(_logging);

            Assert.Equal(new Uri(expected), controller.GetRequest(TelemetryResource.Uninstall, TelemetryAction.Error, environment, version, result, detail));
        }

        [Fact]
        public void UserAgentCommentKeepsEmptySlots()
        {
            // Empty slots keep their separators, giving three slashes before the id, but with no
            // version or id the comment ends after the initiator, and the program name is
            // lowercased.
            Assert.Equal("(///id)", InstallationTelemetryController.CreateUserAgent(TelemetryProgramName.DSAInstaller, "1", "id").Comment);
            Assert.Equal("(installer/msiexec)", InstallationTelemetryController.CreateUserAgent(TelemetryProgramName.DSAInstaller, "1", null,
                TelemetryInvokedProgramName.Installer, TelemetryRequestInitiator.Msiexec).Comment);
        }

        [Fact]
        public void InstallationIdIsKeptAndCheckedInTheRegistry()
        {
            var controller = new InstallationTelemetryController(_logging);

            // With no id stored, reading throws; GetOrGenerateInstallationId then stores a new id
            // and keeps returning it.
            Assert.ThrowsAny<Exception>(() => controller.GetInstallationId());
            string generated = controller.GetOrGenerateInstallationId();
            Assert.Equal(generated, controller.GetInstallationId());
            Assert.Equal(generated, controller.GetOrGenerateInstallationId());

            string upper = Guid.NewGuid().ToString("D").ToUpperInvariant();
            Assert.True(controller.SetInstallationId(upper));
            Assert.Equal(upper.ToLowerInvariant(), controller.GetInstallationId());

            // A braced GUID written directly is rejected when read, and
            // GetOrGenerateInstallationId replaces it with a new id.
            _registry.SetStringValue(RegistryHive.LocalMachine, CommonConstants.IDSA_REGISTRY_KEY, CommonConstants.INSTALLATION_ID_REGISTRY_NAME, Guid.NewGuid().ToString("B"));
            Assert.ThrowsAny<Exception>(() => controller.GetInstallationId());
            Assert.NotEqual(upper.ToLowerInvariant(), controller.GetOrGenerateInstallationId());

            Registry.LocalMachine.DeleteSubKeyTree(CommonConstants.IDSA_REGISTRY_KEY, false);
            Assert.True(controller.SetInstallationId(generated));
            Assert.Equal(generated, controller.GetInstallationId());
        }

        /// <summary>
        /// The source environment setting counts only when the data environment setting is present;
        /// a missing, non-numeric or out-of-range value gives Production.
        /// </summary>
        [Theory]
        [InlineData(true, "3", SourceEnvironment.Staging)]
        [InlineData(false, "3", SourceEnvironment.Production)]
        [InlineData(true, null, SourceEnvironment.Production)]
        [InlineData(true, "qa", SourceEnvironment.Production)]
        [InlineData(true, "42", SourceEnvironment.Production)]
        public void SourceEnvironmentIsReadFromSettings(bool dataEnvironment, string sourceEnvironment, SourceEnvironment expected)
        {
            // The key is created even in rows that write nothing, so the reader meets an existing
            // but empty settings key.
            _registry.CreateKeyIfNotExist(RegistryHive.LocalMachine, CommonConstants.IDSA_SETTINGS_KEY);
            if (dataEnvironment)
            {
                _registry.SetStringValue(RegistryHive.LocalMachine, CommonConstants.IDSA_SETTINGS_KEY, TelemetrySettingsReadController.DATA_ENVIRONMENT_SETTING_NAME, "1");
            }
            if (sourceEnvironment != null)
            {
                _registry.SetStringValue(RegistryHive.LocalMachine, CommonConstants.IDSA_SETTINGS_KEY, TelemetrySettingsReadController.SOURCE_ENVIRONMENT_SETTING_NAME, sourceEnvironment);
            }

            Assert.Equal(expected, new TelemetrySettingsReadController(_logging, _registry).GetSourceEnvironment());
        }

        /// <summary>
        /// Rows list the server's answers in order: 503 and 502 move on until 200, three 500s use
        /// up every attempt, and a 404 stops after one request without counting as sent.
        /// </summary>
        [Theory]
        [InlineData(new[] { 503, 502, 200 }, true, 3)]
        [InlineData(new[] { 500, 500, 500 }, false, 3)]
        [InlineData(new[] { 404, 200 }, false, 1)]
        public async Task ProxyLikeFailuresMoveToTheNextClient(int[] statuses, bool sent, int requests)
        {
            using (var server = new LoopbackServer(statuses))
            {
                var network = new TelemetryNetworkController(_logging);
                network.SetUserAgent(InstallationTelemetryController.CreateUserAgent(TelemetryProgramName.DSAInstaller, "1", "id"));

                Assert.Equal(sent, await network.SendGetRequest(server.Uri));
                Assert.Equal(requests, server.UserAgents.Count);
            }
        }

        [Fact]
        public async Task NothingIsSentWithoutUserAgent()
        {
            using (var server = new LoopbackServer(200))
            {
                // Without SetUserAgent, sending returns false and no request reaches the server.
                Assert.False(await new TelemetryNetworkController(_logging).SendGetRequest(server.Uri));
                Assert.Empty(server.UserAgents);
            }
        }

        /// <summary>
        /// HTTP server on 127.0.0.1 that answers with the given status codes in turn and keeps
        /// each request's user agent.
        /// </summary>
        private sealed class LoopbackServer : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            private readonly Queue<int> _statuses;

            public LoopbackServer(params int[] statuses)
            {
                _statuses = new Queue<int>(statuses);
                // Port 0 lets the system pick a free port, which is released here and then used
                // for the HttpListener prefix.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Uri = new Uri($"http://127.0.0.1:{port}/install/success");
                _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                _listener.Start();
                // Serve runs in the background and stops accepting requests once the last queued
                // status has been used.
                Task.Run(Serve);
            }

            public Uri Uri { get; }

            public List<string> UserAgents { get; } = new List<string>();

            public void Dispose() => _listener.Close();

            private async Task Serve()
            {
                while (_statuses.Count > 0)
                {
                    HttpListenerContext context = await _listener.GetContextAsync();
                    // The lock is taken because Serve adds entries on a background thread while
                    // the test reads the list.
                    lock (UserAgents)
                    {
                        UserAgents.Add(context.Request.UserAgent);
                    }
                    context.Response.StatusCode = _statuses.Dequeue();
                    context.Response.Close();
                }
            }
        }
    }
}
