using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KBpReconBD.Tests
{
    // Drives KBpRecon as the COM client does, against the stand-in Kactus application server.
    public class KBpReconTests : IClassFixture<KactusServerFixture>
    {
        /// <summary>
        /// Gives tests the port and lets them restart the server (Stop, Start) or search its
        /// printed output (Printed).
        /// </summary>
        readonly KactusServerFixture server;

        public KBpReconTests(KactusServerFixture server) => this.server = server;

        /// <summary>
        /// Returns a KBpRecon whose session already has a user. A refused login fails the test at
        /// this point instead of later.
        /// </summary>
        KBpRecon LoggedIn()
        {
            var recon = new KBpRecon();
            recon.Set_Appserver("localhost", server.Port);
            Assert.Equal(0, recon.ProgramLogin(new object[] { "ana", "secreto" }, out _, out _));
            return recon;
        }

        /// <summary>
        /// The server keeps its tables for as long as its process runs, so each test uses its own
        /// provider name to get exact row counts. The "N" format has no commas, so the name
        /// survives the Split(',') in ProviderCalls_ReachTheServerAndAnswer.
        /// </summary>
        static string NewProvider() => "p" + Guid.NewGuid().ToString("N");

        [Fact]
        public void ProgramLogin_AnswersTheUserOrTheServersError()
        {
            var recon = new KBpRecon();
            recon.Set_Appserver("localhost", server.Port);
            Assert.Equal(0, recon.ProgramLogin(new object[] { "ana", "secreto" }, out object user, out _));
            Assert.Equal(new object[] { "ana" }, user);
            Assert.Equal(1, recon.ProgramLogin(new object[] { "ana", "" }, out _, out string error));
            Assert.Equal("Contraseña vacía", error);
            // Nothing can be reached on port 0. The test expects the return value 1 with the
            // endpoint address in pStError, not a thrown exception.
            recon.Set_Appserver("localhost", "0");
            Assert.Equal(1, recon.ProgramLogin(new object[] { "ana", "secreto" }, out _, out error));
            Assert.Contains("net.tcp://localhost:0/", error);
        }

        [Fact]
        public void AS_GetRecords_ReturnsTheSavedRowsAndEmptiesParams()
        {
            Midas.IAppServer recon = LoggedIn();
            string provider = NewProvider();
            object ownerData = null, parameters = DBNull.Value;
            recon.AS_ApplyUpdates(provider, new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, 0, out _, ref ownerData);
            object rows = recon.AS_GetRecords(provider, -1, out int count, 0, null, ref parameters, ref ownerData);
            Assert.Equal(new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, rows);
            Assert.Equal(2, count);
            Assert.Equal("", parameters);
        }

        [Fact]
        public void AS_ApplyUpdates_ReturnsDBNullForTheServersNull()
        {
            Midas.IAppServer recon = LoggedIn();
            object ownerData = null;
            Assert.Equal(DBNull.Value, recon.AS_ApplyUpdates(NewProvider(), new object[] { new object[] { 1 } }, 0, out int errors, ref ownerData));
            Assert.Equal(0, errors);
        }

        [Fact]
        public void ProviderCalls_ReachTheServerAndAnswer()
        {
            Midas.IAppServer recon = LoggedIn();
            string provider = NewProvider();
            object ownerData = null, parameters = null;
            recon.AS_ApplyUpdates(provider, new object[] { new object[] { 1 } }, 0, out _, ref ownerData);
            Assert.Contains(provider, ((string)recon.AS_GetProviderNames()).Split(','));
            Assert.Equal(new object[] { provider, 1 }, recon.AS_GetParams(provider, ref ownerData));
            Assert.Equal(new object[] { "" }, recon.AS_DataRequest(provider, DBNull.Value));
            Assert.Equal(new object[] { 7, "x" }, recon.AS_RowRequest(provider, new object[] { 7, "x" }, 0, ref ownerData));
            recon.AS_Execute(provider, "DELETE", ref parameters, ref ownerData);
            Assert.Equal("DELETE", ownerData);
        }

        [Fact]
        public void Generic_SendsDBNullAsOneEmptyItem()
        {
            Assert.Equal(1, LoggedIn().Generic(DBNull.Value, out object data));
            Assert.Equal(new object[] { "" }, data);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsTheServersTime() =>
            Assert.InRange(LoggedIn().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

        [Fact]
        public void BuscarPathProgramaArreglo_ReturnsAPathPerProgram()
        {
            LoggedIn().BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "", "A", "ana", out object paths);
            Assert.Equal(new object[] { "A/ana/NM001", "A/ana/NM002" }, paths);
        }

        [Fact]
        public void ActualizarSalidas_CarriesTheCompanyOfAsignaEmpresa()
        {
            var recon = LoggedIn();
            recon.AsignaEmpresa(new object[] { "ACME" });
            recon.ActualizarSalidas("NM003");
            Assert.True(server.Printed("Salida de NM003: usuario ana, empresa ACME"));
        }

        [Fact]
        public void GenerarRMT_ReturnsTheServersCount() =>
            Assert.Equal(3, LoggedIn().GenerarRMT(new object[] { 1, 2, 3 }));

        [Fact]
        public void EjecutarSQL_AnswersTheResultOrTheError()
        {
            var recon = LoggedIn();
            Assert.Equal(0, recon.EjecutarSQL(new object[] { "SELECT 1" }, out object data, out _));
            Assert.Equal(new object[] { "SELECT 1" }, data);
            Assert.Equal(1, recon.EjecutarSQL(new object[] { "" }, out _, out string error));
            Assert.Equal("Sentencia vacía", error);
        }

        [Fact]
        public void LostSession_ConnectsAndLogsInAgain()
        {
            Midas.IAppServer recon = LoggedIn();
            // A restart drops the session and the in-memory tables. The old KBpRecon is expected
            // to reconnect and log in again by itself, so the rows are written again before they
            // are read.
            server.Stop();
            server.Start();
            string provider = NewProvider();
            object ownerData = null, parameters = "";
            recon.AS_ApplyUpdates(provider, new object[] { new object[] { 1 } }, 0, out _, ref ownerData);
            Assert.Equal(new object[] { new object[] { 1 } }, recon.AS_GetRecords(provider, -1, out _, 0, "", ref parameters, ref ownerData));
        }

        [Fact]
        public void ServerFault_ReachesTheCallerAsCOMException()
        {
            Midas.IAppServer recon = LoggedIn();
            object ownerData = null, parameters = "";
            var error = Assert.Throws<COMException>(() => recon.AS_GetRecords("nadie", -1, out _, 0, "", ref parameters, ref ownerData));
            Assert.Equal("Proveedor desconocido: nadie", error.Message);
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            var recon = LoggedIn();
            recon.Dispose();
            // After Dispose, any call is expected to fail with COMException.
            Assert.Throws<COMException>(() => recon.BuscarFechaServidor());
        }
    }
}
