/*
 * Runs xUnit tests of KNmSapco against an in-process ServidorKNmSapco host. Each test instance
 * opens the host on port 8601 and Dispose closes it. Per-session server state, such as the
 * logged-in user, ends with the host, but the static stores outlive it and are shared by all tests
 * in the process. That is why the tests use distinct provider names and check shared lists with
 * Contains.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmSapcoBD;
using KNmSapcoWCF;
using Xunit;

namespace KNmSapcoBD.Tests
{
    public class KNmSapcoTests : IDisposable
    {
        private const string Direccion = "net.tcp://localhost:8601/KNmSapco";
        /// <summary>
        /// The field initializer runs for each new instance, and xUnit creates one per test, so the
        /// host is open before every test body.
        /// </summary>
        private ServiceHost host = ServidorKNmSapco.Abrir(Direccion);

        public void Dispose()
        {
            host.Close();
        }

        /// <summary>
        /// The port parameter lets the no-retry test reach its own host on 8602.
        /// </summary>
        private static KNmSapco Conectar(string puerto = "8601")
        {
            var knm = new KNmSapco();
            knm.Set_Appserver("localhost:" + puerto, "KNmSapco");
            Assert.Equal(0, knm.ProgramLogin(new object[] { "ana", "clave" }, out _, out _));
            return knm;
        }

        [Fact]
        public void ProgramLogin_DevuelveElUsuario()
        {
            var knm = new KNmSapco();
            knm.Set_Appserver("localhost:8601", "KNmSapco");
            Assert.Equal(0, knm.ProgramLogin(new object[] { "ana", "clave" }, out var datos, out _));
            Assert.Equal(new object[] { "ana" }, datos);
        }

        [Fact]
        public void Generic_DevuelveLosDatos_YDBNullLlegaComoVacio()
        {
            var knm = Conectar();
            Assert.Equal(2, knm.Generic(new object[] { "a", 1 }, out var datos));
            Assert.Equal(new object[] { "a", 1 }, datos);
            // The test expects DBNull.Value to arrive as a single empty string, so the echo is {
            // "" } and the count is 1.
            Assert.Equal(1, knm.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "" }, datos);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
        {
            // The server reads DateTime.Now on the same machine, so a one-second margin on each
            // side brackets the call.
            var antes = DateTime.Now.AddSeconds(-1);
            var fecha = Conectar().BuscarFechaServidor();
            Assert.InRange(fecha, antes, DateTime.Now.AddSeconds(1));
        }

        [Fact]
        public void ActualizarSalidas_LlegaConUsuarioYCodigo()
        {
            Conectar().ActualizarSalidas("NM100");
            // Salidas is static and other tests may add to it, so the test checks for membership
            // of the user:code entry.
            Assert.Contains("ana:NM100", ServidorKNmSapco.Salidas);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_UnaRutaPorPrograma()
        {
            Conectar().BuscarPathProgramaArreglo(new object[] { "NM1", "NM2" }, "", "U", "ana", out var rutas);
            Assert.Equal(new object[] { "NM1.exe", "NM2.exe" }, rutas);
        }

        [Fact]
        public void GenerarRMT_DevuelveLaCuenta()
        {
            Assert.Equal(3, Conectar().GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void AsignaEmpresa_LuegoEjecutarSQL()
        {
            var knm = Conectar();
            knm.AsignaEmpresa(new object[] { "E01" });
            // The server echoes the session's user and company here, so AsignaEmpresa must go
            // through this same client first.
            Assert.Equal(0, knm.EjecutarSQL(new object[] { "select 1" }, out var datos, out var error));
            Assert.Equal(new object[] { "ana", "E01", "select 1" }, datos);
            Assert.Equal("", error);
        }

        [Fact]
        public void Proveedores()
        {
            var knm = Conectar();
            object owner = null;
            // The server returns null, which the test expects back as DBNull.Value.
            Assert.Equal(DBNull.Value, knm.AS_ApplyUpdates("Prov", new object[] { "r1", "r2" }, 0, out var errores, ref owner));
            Assert.Equal(0, errores);
            object parametros = DBNull.Value;
            // With Count -1, every record stored under "Prov" is returned, so no other test may
            // apply updates to that name.
            Assert.Equal(new object[] { "r1", "r2" }, knm.AS_GetRecords("Prov", -1, out var recsOut, 0, null, ref parametros, ref owner));
            Assert.Equal(2, recsOut);
            Assert.Equal("", parametros);
            Assert.Contains("Prov", ((string)knm.AS_GetProviderNames()).Split(','));
            object ejecutar = new object[] { "p1" };
            knm.AS_Execute("ProvParams", "exec", ref ejecutar, ref owner);
            Assert.Equal(new object[] { "p1" }, knm.AS_GetParams("ProvParams", ref owner));
            Assert.Equal("fila", knm.AS_RowRequest("Prov", "fila", 0, ref owner));
            Assert.Equal(new object[] { "" }, knm.AS_DataRequest("Prov", DBNull.Value));
        }

        [Fact]
        public void FallosDelServidor_SonCOMException()
        {
            var knm = new KNmSapco();
            knm.Set_Appserver("localhost:8601", "KNmSapco");
            // Before ProgramLogin, the server faults with a message naming ProgramLogin, and the
            // test expects it as a COMException.
            Assert.Contains("ProgramLogin", Assert.Throws<COMException>(() => knm.GenerarRMT(new object[0])).Message);
            knm.ProgramLogin(new object[] { "ana" }, out _, out _);
            object parametros = DBNull.Value, owner = null;
            Assert.Contains("Nadie", Assert.Throws<COMException>(() => knm.AS_GetRecords("Nadie", -1, out _, 0, "", ref parametros, ref owner)).Message);
        }

        private static ServiceHost Reiniciar(ServiceHost servidor, string direccion)
        {
            // Closing ends every WCF session, so server-side logins are lost while the static
            // stores remain.
            servidor.Close();
            return ServidorKNmSapco.Abrir(direccion);
        }

        [Fact]
        public void Reconexion_VuelveAEntrarYRepiteLaLlamada()
        {
            var knm = Conectar();
            object owner = null, parametros = DBNull.Value;
            knm.AS_ApplyUpdates("ProvReconexion", new object[] { "r1" }, 0, out _, ref owner);
            var registros = Conectar();
            host = Reiniciar(host, Direccion);
            // The first output is the session user, which only ProgramLogin sets, so "ana" shows
            // the client logged in again on the new host.
            Assert.Equal(0, knm.EjecutarSQL(new object[] { "select 1" }, out var datos, out _));
            Assert.Equal("ana", ((object[])datos)[0]);
            // This second client was connected before the restart; the record applied before the
            // restart is still in the static store.
            Assert.Equal(new object[] { "r1" }, registros.AS_GetRecords("ProvReconexion", -1, out _, 0, null, ref parametros, ref owner));
        }

        [Fact]
        public void SinReintento_PrimeraLlamadaTrasReinicio()
        {
            // A separate host keeps this restart away from the class host, so it is closed
            // explicitly at the end.
            var servidor = ServidorKNmSapco.Abrir("net.tcp://localhost:8602/KNmSapco");
            var generic = Conectar("8602");
            var login = Conectar("8602");
            servidor = Reiniciar(servidor, "net.tcp://localhost:8602/KNmSapco");
            // The first Generic after the restart is expected to fail with a TimeoutException
            // mentioning inactividad, not to be retried.
            var error = Assert.Throws<COMException>(() => generic.Generic(new object[] { "a" }, out _)).Message;
            Assert.Contains("System.TimeoutException", error);
            Assert.Contains("inactividad", error);
            // ProgramLogin after the restart still returns 0, with a non-empty text.
            Assert.Equal(0, login.ProgramLogin(new object[] { "ana" }, out _, out var texto));
            Assert.NotEmpty(texto);
            servidor.Close();
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            var knm = Conectar();
            knm.Dispose();
            // After Dispose, any call is expected to fail as a COMException.
            Assert.Throws<COMException>(() => knm.GenerarRMT(new object[0]));
        }
    }
}
