namespace KNmHdiseBD.Tests
{
    using System;
    using System.Net;
    using System.Net.Sockets;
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

        public KNmHdiseTests()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            this.port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            this.host = AppService.Open(this.port);
            this.client.Set_Appserver("localhost", this.port.ToString());
        }

        public void Dispose()
        {
            this.host.Abort();
        }

        [Fact]
        public void ProgramLoginReturnsTheServersAnswer()
        {
            object dataOut;
            string error;
            Assert.Equal(1, this.client.ProgramLogin(new object[] { "" }, out dataOut, out error));
            Assert.Contains("no user", error);
            Assert.Equal(0, this.client.ProgramLogin(new object[] { "ana", "secret" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana", "secret" }, dataOut);
        }
    }
}
