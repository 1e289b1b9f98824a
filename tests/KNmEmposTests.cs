using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmEmposBD;
using ServidorAplicacion;
using Xunit;

namespace KNmEmposBD.Tests
{
    /// <summary>
    /// Each test drives KNmEmpos over a real net.tcp channel to the stand-in server's service,
    /// hosted in this process on a free loopback port.
    /// </summary>
    public class KNmEmposTests : IDisposable
    {
        /// <summary>
        /// Picked once in the constructor and reused by Reiniciar, so the address given to
        /// Set_Appserver stays valid after a restart.
        /// </summary>
        private readonly int puerto;
        private ServiceHost host;
        private readonly KNmEmpos emp = new KNmEmpos();
        /// <summary>
        /// Expected ending of the message when Generic or BuscarFechaServidor runs on a session the
        /// server no longer has.
        /// </summary>
        private const string inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public KNmEmposTests()
        {
            // Binding to port 0 lets the OS choose a free port, and the listener is stopped at
            // once so that ServidorSimulado.Abrir can bind that same port.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            host = ServidorSimulado.Abrir(puerto);
            emp.Set_Appserver("127.0.0.1", puerto.ToString());
        }

        public void Dispose()
        {
            // Abort drops the host and its sessions at once, without waiting for open channels to
            // close.
            host.Abort();
        }

        private int Login(string clave, out object datos, out string error)
        {
            return emp.ProgramLogin(new object[] { "ana", clave }, out datos, out error);
        }

        private void Login()
        {
            object datos;
            string error;
            Assert.Equal(1, Login("secreta", out datos, out error));
        }

        private void Reiniciar()
        {
            // The new host makes new per-session ServidorSimulado instances, which start with no
            // user, so every old session is gone, while the static Registros keep their records.
            host.Abort();
            host = ServidorSimulado.Abrir(puerto);
        }

        /// <summary>
        /// Logs in, then restarts the service, which ends that session. Under Mono the channel
        /// is of no further use, and an unused channel holds up the next one, so a case that
        /// follows first calls Set_Appserver.
        /// </summary>
        private void SesionPerdida()
        {
            Login();
            Reiniciar();
        }

        [Fact]
        public void ProgramLogin_AceptaUsuarioYRechazaClaveVacia()
        {
            object datos;
            string error;
            Assert.Equal(1, Login("secreta", out datos, out error));
            Assert.Equal(new object[] { "ana" }, (object[])datos);
            // A refused login returns 0 and fills error instead of throwing.
            Assert.Equal(0, Login("", out datos, out error));
            Assert.Equal("Usuario o clave vacios", error);
        }

        [Fact]
        public void Generic_MuestraEmpresaYEntrada()
        {
            Login();
            emp.AsignaEmpresa(new object[] { "ACME" });
            object datos;
            // Generic returns the item count, 2, and its data holds the session's user and
            // company, then the items joined with commas: "consulta" and 7 give "consulta,7".
            Assert.Equal(2, emp.Generic(new object[] { "consulta", 7 }, out datos));
            Assert.Equal(new object[] { "ana", "ACME", "consulta,7" }, (object[])datos);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveElRelojDelServidor()
        {
            Login();
            // Client and server share this process's clock, so a one-minute window on either side
            // is enough.
            Assert.InRange(emp.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_LlegaAlServidor()
        {
            Login();
            // Passes as long as no exception is thrown; there is no value to assert.
            emp.ActualizarSalidas("NOMINA");
        }

        [Fact]
        public void BuscarPathProgramaArreglo_UnaRutaPorPrograma()
        {
            Login();
            object datos;
            emp.BuscarPathProgramaArreglo(new object[] { "NOMINA", "CONTAB" }, "-p", "ADM", "ana", out datos);
            // Each path is built as /programas/{tipo}/{usuario}/{programa}.exe, then a space and
            // the parameters.
            Assert.Equal(new object[] { "/programas/ADM/ana/NOMINA.exe -p", "/programas/ADM/ana/CONTAB.exe -p" }, (object[])datos);
        }

        [Fact]
        public void GenerarRMT_DevuelveLaRespuestaDelServidor()
        {
            Login();
            Assert.Equal(3, emp.GenerarRMT(new object[] { "RMT", "2026", "12" }));
        }

        [Fact]
        public void EjecutarSQL_DevuelveLaSentenciaEjecutada()
        {
            Login();
            object datos;
            string error;
            Assert.Equal(1, emp.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            // The second item counts the statements run in the session, so the first one gives 1.
            Assert.Equal(new object[] { "SELECT 1", 1 }, (object[])datos);
        }

        [Fact]
        public void Proveedor_LoEscritoSeLeeDespues()
        {
            Login();
            int errores, registros;
            object owner = null, parametros = DBNull.Value;
            Assert.Equal(DBNull.Value, emp.AS_ApplyUpdates("Escritos", "fila 1", 0, out errores, ref owner));
            Assert.Equal(0, errores);
            emp.AS_ApplyUpdates("Escritos", "fila 2", 0, out errores, ref owner);
            // A Count of -1 returns every record, joined with "\n" in the order written.
            Assert.Equal("fila 1\nfila 2", emp.AS_GetRecords("Escritos", -1, out registros, 0, null, ref parametros, ref owner));
            Assert.Equal(2, registros);
            Assert.Contains("Escritos", ((string)emp.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void Proveedor_ParametrosFilasDatosYComandos()
        {
            Login();
            int errores;
            object owner = null, parametros = "x";
            emp.AS_ApplyUpdates("Consultas", "cliente 10", 0, out errores, ref owner);
            Assert.Equal("Consultas: 1 registro(s)", emp.AS_GetParams("Consultas", ref owner));
            // Row 10 is matched as text, so the first record containing "10" is returned.
            Assert.Equal("cliente 10", emp.AS_RowRequest("Consultas", 10, 0, ref owner));
            Assert.Equal("Consultas: 2 dato(s): a,b", emp.AS_DataRequest("Consultas", new object[] { "a", "b" }));
            emp.AS_Execute("Consultas", "BORRAR", ref parametros, ref owner);
            // AS_Execute reports back through the ref owner argument.
            Assert.Equal("BORRAR ejecutado en Consultas con x", owner);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            Login();
            emp.Dispose();
            // Once disposed, calls fail with a COMException whose message names the
            // ObjectDisposedException.
            COMException e = Assert.Throws<COMException>(() => emp.BuscarFechaServidor());
            Assert.Contains("ObjectDisposedException", e.Message);
        }

        [Fact]
        public void LlamadaSinLogin_LlevaElMensajeDelServidor()
        {
            object datos;
            COMException e = Assert.Throws<COMException>(() => emp.Generic(new object[] { "x" }, out datos));
            // The server's fault text becomes the COMException message unchanged.
            Assert.Equal("Sesion no iniciada: llame primero a ProgramLogin", e.Message);
        }

        /// <summary>
        /// EjecutarSQL and AS_ApplyUpdates reconnect but do not send again what may already have run:
        /// the failed call throws and the next one goes through on the new session.
        /// </summary>
        [Fact]
        public void TrasReiniciar_EjecutarSQLYAS_ApplyUpdatesReconectanSinReenviar()
        {
            Login();
            object datos, owner = null, parametros = "";
            string error;
            int errores, registros;
            emp.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error);
            Reiniciar();
            // The call that meets the restart is not sent again; it throws, and only the next call
            // uses the new session.
            Assert.Throws<COMException>(() => emp.EjecutarSQL(new object[] { "INSERT 1" }, out datos, out error));
            Assert.Equal(1, emp.EjecutarSQL(new object[] { "SELECT 2" }, out datos, out error));
            // The new session counts statements from zero, so "SELECT 2" reports 1.
            Assert.Equal(new object[] { "SELECT 2", 1 }, (object[])datos);
            Reiniciar();
            Assert.Throws<COMException>(() => emp.AS_ApplyUpdates("Reconexion", "fila 1", 0, out errores, ref owner));
            emp.AS_ApplyUpdates("Reconexion", "fila 2", 0, out errores, ref owner);
            Reiniciar();
            // Only "fila 2" is stored: "fila 1" from the failed call never reached a host, while
            // "fila 2" survives this restart in the static Registros. AS_GetRecords is expected to
            // succeed on its first call after the restart.
            Assert.Equal("fila 2", emp.AS_GetRecords("Reconexion", -1, out registros, 0, "", ref parametros, ref owner));
        }

        [Fact]
        public void TrasReiniciar_LasDemasLlamadasFallanSinReconectar()
        {
            object datos, owner = null, parametros = "";
            string error;
            SesionPerdida();
            // Generic on a lost session throws, with a message that ends in the inactivity text.
            Assert.EndsWith(inactividad, Assert.Throws<COMException>(() => emp.Generic(new object[] { "x" }, out datos)).Message);
            emp.Set_Appserver("127.0.0.1", puerto.ToString());
            SesionPerdida();
            Assert.EndsWith(inactividad, Assert.Throws<COMException>(() => emp.BuscarFechaServidor()).Message);
            emp.Set_Appserver("127.0.0.1", puerto.ToString());
            SesionPerdida();
            // AS_Execute also throws rather than reconnecting.
            Assert.Throws<COMException>(() => emp.AS_Execute("P", "BORRAR", ref parametros, ref owner));
            emp.Set_Appserver("127.0.0.1", puerto.ToString());
            SesionPerdida();
            // ProgramLogin on a lost session does not throw: it returns 0 with a non-empty error.
            Assert.Equal(0, Login("secreta", out datos, out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void TrasReiniciar_ReloginRechazadoLanzaElErrorDelServidor()
        {
            Login();
            object datos;
            string error;
            // The test expects the reconnect after the restart to send this refused login's empty
            // password, so EjecutarSQL throws with the server's refusal text.
            Login("", out datos, out error);
            Reiniciar();
            COMException e = Assert.Throws<COMException>(() => emp.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            Assert.Equal("Usuario o clave vacios", e.Message);
        }

        [Fact]
        public void Argumentos_SeAjustanAlContrato()
        {
            Login();
            object datos, owner = null, parametros = 7;
            int registros;
            // DBNull.Value is expected to reach Generic as a one-item array: the count is 1 and
            // that item joins to an empty string.
            Assert.Equal(1, emp.Generic(DBNull.Value, out datos));
            Assert.Equal("", ((object[])datos)[2]);
            Assert.Equal("P: 1 dato(s): ", emp.AS_DataRequest("P", DBNull.Value));
            emp.AS_GetRecords("Vacio", -1, out registros, 0, "", ref parametros, ref owner);
            // The 7 in parametros arrives at the server as a one-item array, and the test expects
            // parametros to come back as an empty string.
            Assert.Equal("1 parametro(s): 7", owner);
            Assert.Equal("", parametros);
            string error;
            // Unlike Generic, ProgramLogin given a bare string instead of an array is expected to
            // throw.
            Assert.Throws<COMException>(() => emp.ProgramLogin("ana", out datos, out error));
        }
    }
}
