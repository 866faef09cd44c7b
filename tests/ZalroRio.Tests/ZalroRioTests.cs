/*
 * Tests ZalroRio end to end over a real connection to an in-process ZalroRioService host on a free
 * loopback port. xUnit builds a new instance for each test, so each test gets its own server and
 * client, and Dispose stops both afterwards. The server's answers echo, count or prefix the input,
 * so each expected value can be traced back to the arguments. Most tests log in first, because on
 * that server every call other than the login and the server date faults until ProgramLogin has
 * succeeded on the same connection.
 */
namespace RenleTec
{
    using System;
    using System.Runtime.InteropServices;
    using Xunit;

    /// <summary>
    /// Each test drives a real ZalroRio over ServiceWrapper's channel against the application server
    /// stand-in, started in-process on a free loopback port.
    /// </summary>
    public class ZalroRioTests : IDisposable
    {
        /// <summary>
        /// Not readonly because the reconnect test replaces the server with a new one on the same
        /// port, and Dispose must stop that one.
        /// </summary>
        private AppServerHost host = AppServerHost.Start(0);
        private readonly ZalroRio client = new ZalroRio();
        /// <summary>
        /// These fields are shared out and ref targets for the calls; ownerData starts null and is
        /// never set by the tests.
        /// </summary>
        private object dataOut;
        private string error;
        private object ownerData;

        public ZalroRioTests()
        {
            this.client.Set_Appserver("localhost", this.host.Port.ToString());
        }

        public void Dispose()
        {
            this.client.Dispose();
            this.host.Stop();
        }

        private void Login()
        {
            // The server accepts any user and password that are both non-empty, answering 0 with
            // the user echoed in the output data.
            Assert.Equal(0, this.client.ProgramLogin(new object[] { "ana", "secreto" }, out this.dataOut, out this.error));
        }

        [Fact]
        public void ProgramLoginReturnsTheUserOrTheEmptyFieldError()
        {
            // An empty password makes the server answer 1 with its error text, before any session
            // exists.
            Assert.Equal(1, this.client.ProgramLogin(new object[] { "ana", "" }, out this.dataOut, out this.error));
            Assert.Equal("Usuario o clave vacios", this.error);
            this.Login();
            Assert.Equal(new object[] { "ana" }, this.dataOut);
            Assert.Equal("", this.error);
        }

        [Fact]
        public void GenericSendsTheArrayAndDBNullAsEmptyString()
        {
            this.Login();
            Assert.Equal(2, this.client.Generic(new object[] { "a", 5 }, out this.dataOut));
            Assert.Equal(new object[] { "a", 5 }, this.dataOut);
            // DBNull is expected to reach the server as a one-element array holding an empty
            // string, so the echoed length is 1.
            Assert.Equal(1, this.client.Generic(DBNull.Value, out this.dataOut));
            Assert.Equal(new object[] { "" }, this.dataOut);
        }

        [Fact]
        public void EjecutarSQLReturnsResultAndData()
        {
            this.Login();
            Assert.Equal(2, this.client.EjecutarSQL(new object[] { "select 1", 7 }, out this.dataOut, out this.error));
            Assert.Equal(new object[] { "select 1", 7 }, this.dataOut);
            Assert.Equal("", this.error);
        }

        [Fact]
        public void BusinessCallsAreForwarded()
        {
            this.Login();
            // The server date comes from the clock of this same machine, so a minute either way
            // leaves room for call latency.
            Assert.InRange(this.client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            this.client.ActualizarSalidas("PRG01");
            this.client.BuscarPathProgramaArreglo(new object[] { "nomina", "caja" }, "", "A", "ana", out this.dataOut);
            // The server prefixes each entry with the user code and a slash: "nomina" becomes
            // "ana/nomina".
            Assert.Equal(new object[] { "ana/nomina", "ana/caja" }, this.dataOut);
            Assert.Equal(3, this.client.GenerarRMT(new object[] { 1, 2, 3 }));
            this.client.AsignaEmpresa(new object[] { "001" });
        }

        [Fact]
        public void GetRecordsNormalizesCommandTextAndParams()
        {
            this.Login();
            int recsOut;
            object parameters = DBNull.Value;
            // A null CommandText is expected to arrive as "" and DBNull parameters as { "" }, so
            // RecsOut is that array's length, 1. The ref argument then comes back as "", not as
            // the array the server sent back.
            Assert.Equal(new object[] { "clientes", "", new object[] { "" } }, this.client.AS_GetRecords("clientes", -1, out recsOut, 0, null, ref parameters, ref this.ownerData));
            Assert.Equal(1, recsOut);
            Assert.Equal("", parameters);
            parameters = 5;
            // A single non-array value is expected to be wrapped, so 5 arrives as { 5 }.
            Assert.Equal(new object[] { "clientes", "select", new object[] { 5 } }, this.client.AS_GetRecords("clientes", -1, out recsOut, 0, "select", ref parameters, ref this.ownerData));
            parameters = new object[] { 1, 2 };
            this.client.AS_GetRecords("clientes", -1, out recsOut, 0, "select", ref parameters, ref this.ownerData);
            Assert.Equal(2, recsOut);
            Assert.Equal("", parameters);
        }

        [Fact]
        public void ApplyUpdatesNullResultBecomesDBNull()
        {
            this.Login();
            int errorCount;
            // The server returns null here, and the client is expected to turn it into DBNull.
            Assert.Equal(DBNull.Value, this.client.AS_ApplyUpdates("clientes", new object[] { 1 }, -1, out errorCount, ref this.ownerData));
            Assert.Equal(0, errorCount);
        }

        [Fact]
        public void ProviderCallsAreForwarded()
        {
            this.Login();
            Assert.Equal(new object[] { 1 }, this.client.AS_DataRequest("clientes", new object[] { 1 }));
            Assert.Equal("pedidos", this.client.AS_GetParams("pedidos", ref this.ownerData));
            Assert.Equal("fila", this.client.AS_RowRequest("clientes", "fila", 0, ref this.ownerData));
            object parameters = "";
            this.client.AS_Execute("facturas", "update", ref parameters, ref this.ownerData);
            // The server records each provider name on its first use, so the repeated "clientes"
            // is listed once, in order of first use.
            Assert.Equal("clientes,pedidos,facturas", this.client.AS_GetProviderNames());
        }

        [Fact]
        public void ServerFaultBecomesCOMExceptionWithItsText()
        {
            // No login has taken place, so the server faults; the client is expected to raise a
            // COMException carrying the fault's text.
            Assert.Equal("Sesion no iniciada", Assert.Throws<COMException>(() => this.client.GenerarRMT(new object[] { 1 })).Message);
        }

        [Fact]
        public void DroppedSessionReconnectsOnlyWhereTheMethodSaysSo()
        {
            this.Login();
            int port = this.host.Port;
            // Restarting on the same port closes the client's connection and leaves a new server
            // session that is not logged in.
            this.host.Stop();
            this.host = AppServerHost.Start(port);
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => this.client.Generic(new object[] { 1 }, out this.dataOut)).Message);
            object parameters = "";
            Assert.Throws<COMException>(() => this.client.AS_Execute("facturas", "update", ref parameters, ref this.ownerData));
            // A result of 2 can only come after a fresh ProgramLogin on the new connection, since
            // the new session starts logged out.
            Assert.Equal(2, this.client.EjecutarSQL(new object[] { "select 1", 7 }, out this.dataOut, out this.error));
            Assert.Equal(new object[] { "select 1", 7 }, this.dataOut);
        }

        [Fact]
        public void CallAfterDisposeThrowsCOMException()
        {
            this.Login();
            this.client.Dispose();
            Assert.Throws<COMException>(() => this.client.Generic(new object[] { 1 }, out this.dataOut));
        }

        [Fact]
        public void NonArrayInputEscapesOnlyWhereTheCastIsOutsideTheTry()
        {
            this.Login();
            // A string where an array is expected: Generic and AS_DataRequest let the
            // InvalidCastException through, while GenerarRMT reports a COMException.
            Assert.Throws<InvalidCastException>(() => this.client.Generic("x", out this.dataOut));
            Assert.Throws<InvalidCastException>(() => this.client.AS_DataRequest("clientes", "x"));
            Assert.Throws<COMException>(() => this.client.GenerarRMT("x"));
        }
    }
}
