/*
 * Drives KNmHdise as its COM client would, against an AppService host opened in this process.
 * xUnit builds a new instance for each test, so each test gets its own free port, its own host and
 * a client already pointed at it. Most tests log in first, then assert on return codes, out values
 * and COMException messages. SetReplyTimeout reaches the client's private channel by reflection to
 * shorten waits, and RestartServer reopens the host on the same port to drop live sessions.
 */
namespace KNmHdiseBD.Tests
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using AppServer;
    using Xunit;

    /// <summary>
    /// Drives KNmHdise as its COM client does, against the stand-in application server hosted in
    /// this process on a free local port.
    /// </summary>
    public class KNmHdiseTests : IDisposable
    {
        private int port;
        private ServiceHost host;
        private KNmHdise client = new KNmHdise();
        private object dataOut;
        private string error;

        public KNmHdiseTests()
        {
            // Port 0 lets the system choose a free port. The listener is stopped at once so that
            // AppService can bind the same port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            this.port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            this.host = AppService.Open(this.port);
            this.client.Set_Appserver("localhost", this.port.ToString());
        }

        public void Dispose()
        {
            // ReplyDelay is static and shared by all tests, so it is reset here; otherwise every
            // later test would wait on each EjecutarSQL call.
            AppService.ReplyDelay = TimeSpan.Zero;
            // Abort ends the host without waiting for open sessions, and some tests have already
            // aborted or replaced it.
            this.host.Abort();
        }

        [Fact]
        public void ProgramLoginReturnsTheServersAnswer()
        {
            Assert.Equal(1, this.client.ProgramLogin(new object[] { "" }, out this.dataOut, out this.error));
            Assert.Contains("no user", this.error);
            Assert.Equal(0, this.client.ProgramLogin(new object[] { "ana", "secret" }, out this.dataOut, out this.error));
            Assert.Equal(new object[] { "ana", "secret" }, this.dataOut);
        }

        [Fact]
        public void ProgramLoginWithNoServerReturnsTheFailure()
        {
            this.Login();
            // With the host gone, the assertions require ProgramLogin to report the failure
            // through its results rather than throw: code 1, dataOut 0 and a non-empty error.
            this.host.Abort();
            Assert.Equal(1, this.client.ProgramLogin(new object[] { "ana" }, out this.dataOut, out this.error));
            Assert.Equal(0, this.dataOut);
            Assert.False(string.IsNullOrEmpty(this.error));
        }

        [Fact]
        public void EjecutarSQLReturnsCountDataAndError()
        {
            this.Login();
            object[] statements = new object[] { "SELECT 1", "SELECT 2" };
            Assert.Equal(2, this.client.EjecutarSQL(statements, out this.dataOut, out this.error));
            Assert.Equal(statements, this.dataOut);
            Assert.Equal("", this.error);
        }

        [Fact]
        public void AStatementOrUpdateWhoseReplyTimesOutIsNotSentAgain()
        {
            this.Login();
            Midas.IAppServer provider = this.client;
            object ownerData = null;
            int errorCount;
            // Runs is static and counts across every test in the process, so this test measures
            // only its own increase.
            int runs = AppService.Runs;
            // The server waits 2 s and the client gives up after 1 s, so both calls below time
            // out.
            AppService.ReplyDelay = TimeSpan.FromSeconds(2);
            this.SetReplyTimeout(TimeSpan.FromSeconds(1));
            Assert.Throws<COMException>(() => this.client.EjecutarSQL(new object[] { "INSERT INTO cargos VALUES (1)" }, out this.dataOut, out this.error));
            // The timeout is set again because the client may rebuild its channel after a failed
            // call, and a new channel would have the default timeout.
            this.SetReplyTimeout(TimeSpan.FromSeconds(1));
            Assert.Throws<COMException>(() => provider.AS_ApplyUpdates("dspA", new byte[] { 1 }, -1, out errorCount, ref ownerData));
            // An increase of exactly 2 means each timed-out call reached the server once and was
            // never sent again.
            Assert.Equal(runs + 2, AppService.Runs);
        }

        [Fact]
        public void GenericSendsDBNullAsOneEmptyString()
        {
            this.Login();
            Assert.Equal(2, this.client.Generic(new object[] { "op", 7 }, out this.dataOut));
            Assert.Equal(new object[] { "op", 7 }, this.dataOut);
            // DBNull.Value reaches the server as { "" }, so the count is 1.
            Assert.Equal(1, this.client.Generic(DBNull.Value, out this.dataOut));
            Assert.Equal(new object[] { "" }, this.dataOut);
        }

        [Fact]
        public void AsignaEmpresaTakesOnlyAnArray()
        {
            this.Login();
            this.client.AsignaEmpresa(new object[] { "01", "Empresa uno" });
            // Passing a plain string instead of an array must fail with a COMException whose
            // message names InvalidCastException.
            COMException exception = Assert.Throws<COMException>(() => this.client.AsignaEmpresa("01"));
            Assert.Contains("InvalidCastException", exception.Message);
        }

        [Fact]
        public void BuscarFechaServidorReturnsTheServersClock()
        {
            this.Login();
            // A ±10 s window allows for the call's latency, because client and server share this
            // machine's clock.
            Assert.InRange(this.client.BuscarFechaServidor(), DateTime.Now.AddSeconds(-10), DateTime.Now.AddSeconds(10));
        }

        [Fact]
        public void BuscarPathProgramaArregloReturnsTheServersArray()
        {
            this.Login();
            this.client.BuscarPathProgramaArreglo(new object[] { "NOM001" }, "params", "A", "ana", out this.dataOut);
            // The server copies the program codes first, then appends the parameter, user-type and
            // user-code strings.
            Assert.Equal(new object[] { "NOM001", "params", "A", "ana" }, this.dataOut);
        }

        [Fact]
        public void GenerarRMTReturnsTheServersCount()
        {
            this.Login();
            Assert.Equal(3, this.client.GenerarRMT(new object[] { "2026", "12", "rmt" }));
        }

        [Fact]
        public void ActualizarSalidasRaisesTheServersFaultAsCOMException()
        {
            this.Login();
            this.client.ActualizarSalidas("NOM001");
            COMException exception = Assert.Throws<COMException>(() => this.client.ActualizarSalidas(""));
            Assert.Contains("No program code given", exception.Message);
        }

        [Fact]
        public void AS_GetRecordsSendsParamsAsAnArrayAndResetsThem()
        {
            this.Login();
            Midas.IAppServer provider = this.client;
            object ownerData = null;
            int recsOut;
            // Traced cases: a null CommandText arrives as "". DBNull becomes { "" }, giving { "",
            // "" }. "p" is wrapped as { "p" }, giving { "", "p" }. An array passes through, giving
            // { "", "a", "b" }. After each call, parameters is "".
            object[] sent = new object[] { DBNull.Value, "p", new object[] { "a", "b" } };
            object[][] received = new object[][] { new object[] { "", "" }, new object[] { "", "p" }, new object[] { "", "a", "b" } };
            for (int i = 0; i < sent.Length; i++)
            {
                object parameters = sent[i];
                Assert.Equal(received[i], provider.AS_GetRecords("dspA", 25, out recsOut, 0, null, ref parameters, ref ownerData));
                Assert.Equal(25, recsOut);
                Assert.Equal("", parameters);
            }
        }

        [Fact]
        public void ProviderCallsReachTheServer()
        {
            this.Login();
            Midas.IAppServer provider = this.client;
            object ownerData = "owner";
            int errorCount;
            // The server returns null, and the client hands its caller DBNull.Value instead.
            Assert.Equal(DBNull.Value, provider.AS_ApplyUpdates("dspA", new byte[] { 1, 2 }, -1, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
            Assert.Equal(new object[] { "" }, provider.AS_DataRequest("dspB", DBNull.Value));
            Assert.Equal(new object[] { "r1", "r2" }, provider.AS_RowRequest("dspB", new object[] { "r1", "r2" }, 1, ref ownerData));
            Assert.Equal("owner", provider.AS_GetParams("dspB", ref ownerData));
            object parameters = new object[] { "x", "y" };
            provider.AS_Execute("dspC", "UPDATE cargos", ref parameters, ref ownerData);
            Assert.Equal("UPDATE cargos", parameters);
            // Provider names are listed in the order of their first use in this session, joined by
            // commas.
            Assert.Equal("dspA,dspB,dspC", provider.AS_GetProviderNames());
        }

        [Fact]
        public void AfterADroppedSessionOnlyTheRetryingCallsReconnect()
        {
            this.Login();
            Midas.IAppServer provider = this.client;
            object parameters = "";
            object ownerData = null;
            int recsOut;
            this.RestartServer();
            // Mono reports the dropped session as a timeout, so the statement is not sent again, but
            // the channel is rebuilt for the next one.
            Assert.Contains("TimeoutException", Assert.Throws<COMException>(() => this.client.EjecutarSQL(new object[] { "SELECT 1" }, out this.dataOut, out this.error)).Message);
            // The same statement succeeds once the channel has been rebuilt for it.
            Assert.Equal(1, this.client.EjecutarSQL(new object[] { "SELECT 1" }, out this.dataOut, out this.error));
            this.RestartServer();
            // AS_GetRecords reconnects after the restart. The "" parameters arrive as { "" }, so
            // the result is { "SELECT 1", "" }.
            Assert.Equal(new object[] { "SELECT 1", "" }, provider.AS_GetRecords("dspA", 5, out recsOut, 0, "SELECT 1", ref parameters, ref ownerData));
            // The stored login was replayed on the new session.
            Assert.Contains("user ana", Assert.Throws<COMException>(() => this.client.ActualizarSalidas("")).Message);
            this.RestartServer();
            // AS_Execute does not reconnect after a restart, so it fails.
            Assert.Throws<COMException>(() => provider.AS_Execute("dspA", "UPDATE cargos", ref parameters, ref ownerData));
            // Calling Set_Appserver and logging in again is what restores a usable session after
            // that failure.
            this.client.Set_Appserver("localhost", this.port.ToString());
            this.Login();
            this.RestartServer();
            // ActualizarSalidas with a valid code still fails after a restart, which shows that it
            // is not one of the reconnecting calls.
            Assert.Throws<COMException>(() => this.client.ActualizarSalidas("NOM001"));
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            this.Login();
            this.client.Dispose();
            // After Dispose, any call must raise COMException.
            Assert.Throws<COMException>(() => this.client.GenerarRMT(new object[] { "x" }));
        }

        private void Login()
        {
            Assert.Equal(0, this.client.ProgramLogin(new object[] { "ana", "secret" }, out this.dataOut, out this.error));
        }

        private void SetReplyTimeout(TimeSpan timeout)
        {
            // Reads the private instance field "com" and treats it as an IContextChannel; renaming
            // that field in KNmHdise breaks this helper.
            object channel = typeof(KNmHdise).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this.client);
            ((IContextChannel)channel).OperationTimeout = timeout;
        }

        private void RestartServer()
        {
            // Closing drops every session. AppService is per-session, so the new host starts with
            // no stored user, company or provider names.
            this.host.Close();
            this.host = AppService.Open(this.port);
        }
    }
}
