/*
 * Runs each bridge call over a real channel against the KactusServer host started in this process,
 * and checks every answer against what that server computes from its input. ServidorFixture opens
 * one host on a free loopback port, shared by the whole class. Abrir points a new bridge at it,
 * and Conectar also logs in, because the server refuses most calls before a login in the same
 * session. Salida captures the server's console lines, so a test can see that a void call arrived.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using Xunit;
using Servidor = KactusServer.KactusServer;

namespace KactusComInterop.Tests
{
    /// <summary>
    /// Hosts the application server's stand-in in the test process on a free loopback port.
    /// </summary>
    public class ServidorFixture : IDisposable
    {
        public readonly int Puerto;
        /// <summary>
        /// Writable because the restart test closes this host and stores the reopened one here, so
        /// Dispose closes whichever host is current.
        /// </summary>
        public ServiceHost Host;

        public ServidorFixture()
        {
            // Port 0 lets the system pick an unused loopback port. The listener is stopped at once
            // so that the server host can bind that port.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            Host = Servidor.Abrir(Puerto);
        }

        public void Dispose()
        {
            Host.Close();
        }
    }

    /// <summary>
    /// Each call of KactusComBridge over a real channel to the stand-in, then the error paths.
    /// </summary>
    public class KactusComBridgeTests : IClassFixture<ServidorFixture>
    {
        private readonly ServidorFixture servidor;

        public KactusComBridgeTests(ServidorFixture servidor)
        {
            this.servidor = servidor;
        }

        /// <summary>
        /// Connects without logging in. The service name must match the path KNmHccsf that the
        /// server host listens on.
        /// </summary>
        private KactusComBridge Abrir()
        {
            KactusComBridge bridge = new KactusComBridge();
            bridge.Set_Appserver("localhost:" + servidor.Puerto, "KNmHccsf");
            return bridge;
        }

        /// <summary>
        /// Logs in as ana/clave, which the server accepts because both values are non-empty. The
        /// assert fails the test at once if the login is refused.
        /// </summary>
        private KactusComBridge Conectar()
        {
            KactusComBridge bridge = Abrir();
            object datos;
            string error;
            Assert.Equal(0, bridge.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            return bridge;
        }

        /// <summary>
        /// What the stand-in writes to the console during the call.
        /// </summary>
        private static string Salida(Action llamada)
        {
            // The server runs in this process, so its Console.WriteLine lines land in this writer.
            // The finally puts the old writer back even when the call throws.
            TextWriter anterior = Console.Out;
            StringWriter salida = new StringWriter();
            Console.SetOut(salida);
            try
            {
                llamada();
            }
            finally
            {
                Console.SetOut(anterior);
            }
            return salida.ToString();
        }

        [Fact]
        public void Set_Appserver_and_ProgramLogin_open_a_session()
        {
            using (KactusComBridge bridge = Abrir())
            {
                object datos;
                string error;
                Assert.Equal(0, bridge.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
                // The server echoes the user name as the only element of the output array.
                Assert.Equal(new object[] { "ana" }, datos);
                Assert.Equal("", error);
            }
        }

        [Fact]
        public void Refused_login_returns_1_with_the_server_text()
        {
            using (KactusComBridge bridge = Abrir())
            {
                object datos;
                string error;
                // An empty password makes the server return 1 with its fixed message, without
                // storing a user for the session.
                Assert.Equal(1, bridge.ProgramLogin(new object[] { "ana", "" }, out datos, out error));
                Assert.Equal("User and password are required", error);
            }
        }

        [Fact]
        public void Generic_returns_the_server_answer()
        {
            using (KactusComBridge bridge = Conectar())
            {
                object salida;
                // The server hands back the input array unchanged and returns its length, 2.
                Assert.Equal(2, bridge.Generic(new object[] { "ana", 7 }, out salida));
                Assert.Equal(new object[] { "ana", 7 }, salida);
            }
        }

        [Fact]
        public void BuscarFechaServidor_returns_the_server_clock()
        {
            using (KactusComBridge bridge = Conectar())
            {
                // Server and test read the same clock, so the one-minute margin each way only
                // absorbs the call's time.
                Assert.InRange(bridge.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            }
        }

        [Fact]
        public void ActualizarSalidas_reaches_the_server()
        {
            using (KactusComBridge bridge = Conectar())
            {
                // The server's Registrar writes the operation name and its arguments as one line
                // before the void call returns.
                Assert.Contains("ActualizarSalidas(NM001)", Salida(() => bridge.ActualizarSalidas("NM001")));
            }
        }

        [Fact]
        public void BuscarPathProgramaArreglo_returns_a_path_for_each_program()
        {
            using (KactusComBridge bridge = Conectar())
            {
                object salida;
                bridge.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "/kactus", "A", "ana", out salida);
                // The server joins pStParams, a slash and each code in input order: /kactus + / +
                // NM001 gives /kactus/NM001.
                Assert.Equal(new object[] { "/kactus/NM001", "/kactus/NM002" }, salida);
            }
        }

        [Fact]
        public void GenerarRMT_returns_the_server_answer()
        {
            using (KactusComBridge bridge = Conectar())
            {
                Assert.Equal(3, bridge.GenerarRMT(new object[] { "01", "2026", "12" }));
            }
        }

        [Fact]
        public void AsignaEmpresa_reaches_the_server()
        {
            using (KactusComBridge bridge = Conectar())
            {
                // The server passes the whole array as one argument, which its Texto prints in
                // brackets, with elements joined by a comma and space.
                Assert.Contains("AsignaEmpresa([01, Kactus])", Salida(() => bridge.AsignaEmpresa(new object[] { "01", "Kactus" })));
            }
        }

        [Fact]
        public void EjecutarSQL_returns_the_server_answer()
        {
            using (KactusComBridge bridge = Conectar())
            {
                object salida;
                string error;
                Assert.Equal(0, bridge.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
                Assert.Equal(new object[] { "SELECT 1" }, salida);
                Assert.Equal("", error);
            }
        }

        [Fact]
        public void AS_GetRecords_returns_the_data_packet_and_empties_Params()
        {
            using (KactusComBridge bridge = Conectar())
            {
                int recibidos;
                object parametros = new object[] { 1, "dos" };
                object owner = null;
                // The server packs provider, command text and the Params length as UTF-8 bytes,
                // giving Empleados;SELECT 1;2 for two parameters. It sets RecsOut to the requested
                // Count, 5.
                object paquete = bridge.AS_GetRecords("Empleados", 5, out recibidos, 0, "SELECT 1", ref parametros, ref owner);
                Assert.Equal("Empleados;SELECT 1;2", Encoding.UTF8.GetString((byte[])paquete));
                Assert.Equal(5, recibidos);
                // The server leaves Params as it came, yet the test expects the caller's Params
                // back as an empty string.
                Assert.Equal("", parametros);
            }
        }

        [Fact]
        public void AS_ApplyUpdates_returns_a_null_result_as_DBNull()
        {
            using (KactusComBridge bridge = Conectar())
            {
                int errores;
                object owner = null;
                // The server returns null with ErrorCount 0, and the caller is expected to get
                // DBNull.Value in its place.
                Assert.Same(DBNull.Value, bridge.AS_ApplyUpdates("Empleados", new byte[] { 1, 2 }, -1, out errores, ref owner));
                Assert.Equal(0, errores);
            }
        }

        [Fact]
        public void AS_DataRequest_returns_the_server_answer()
        {
            using (KactusComBridge bridge = Conectar())
            {
                Assert.Equal(3, bridge.AS_DataRequest("Empleados", new object[] { 1, 2, 3 }));
            }
        }

        [Fact]
        public void AS_GetProviderNames_lists_the_providers_of_the_session()
        {
            using (KactusComBridge bridge = Conectar())
            {
                // Each provider call adds its name to the session's list unless it is already
                // there, and the login adds none. So this bridge's list holds just these two
                // names, in call order.
                bridge.AS_DataRequest("Empleados", new object[] { 1 });
                bridge.AS_DataRequest("Nomina", new object[] { 1 });
                Assert.Equal("Empleados,Nomina", bridge.AS_GetProviderNames());
            }
        }

        [Fact]
        public void AS_GetParams_returns_the_server_answer()
        {
            using (KactusComBridge bridge = Conectar())
            {
                object owner = null;
                Assert.Equal("Params of Nomina", bridge.AS_GetParams("Nomina", ref owner));
            }
        }

        [Fact]
        public void AS_RowRequest_returns_the_server_answer()
        {
            using (KactusComBridge bridge = Conectar())
            {
                object owner = null;
                Assert.Equal("fila", bridge.AS_RowRequest("Nomina", "fila", 1, ref owner));
            }
        }

        [Fact]
        public void AS_Execute_returns_the_server_Params()
        {
            using (KactusComBridge bridge = Conectar())
            {
                object parametros = "";
                object owner = null;
                // The server overwrites Params with CommandText, and the test expects that value
                // back in the caller's variable.
                bridge.AS_Execute("Nomina", "DELETE", ref parametros, ref owner);
                Assert.Equal("DELETE", parametros);
            }
        }

        [Fact]
        public void Server_fault_reaches_the_caller_as_COMException_with_its_message()
        {
            using (KactusComBridge bridge = Abrir())
            {
                object salida;
                // Before a login, the server's Registrar throws a FaultException made of the
                // operation name and a fixed sentence. The test expects exactly that text as the
                // COMException message.
                COMException error = Assert.Throws<COMException>(() => bridge.Generic(new object[] { "ana" }, out salida));
                Assert.Equal("Generic: no user has logged in on this session", error.Message);
            }
        }

        [Fact]
        public void After_a_server_restart_AS_GetRecords_retries_and_the_other_calls_fail()
        {
            // A host of its own on another port: under Mono, a fresh connection to a host restarted
            // in this process was now and then reset, so no other test uses it.
            using (ServidorFixture propio = new ServidorFixture())
            using (KactusComBridge registros = new KactusComBridgeTests(propio).Conectar())
            using (KactusComBridge sql = new KactusComBridgeTests(propio).Conectar())
            using (KactusComBridge generico = new KactusComBridgeTests(propio).Conectar())
            using (KactusComBridge actualizaciones = new KactusComBridgeTests(propio).Conectar())
            using (KactusComBridge login = new KactusComBridgeTests(propio).Conectar())
            {
                // Reopening on the same port gives a host with no sessions and no logged-in user,
                // while all five bridges keep their earlier channels.
                propio.Host.Close();
                propio.Host = Servidor.Abrir(propio.Puerto);

                int recibidos;
                object parametros = new object[] { 1 };
                object owner = null;
                // The new host faults AS_GetRecords until a login succeeds in the session. Getting
                // Empleados;SELECT 1;1 back therefore means the retried call ran in a logged-in
                // session.
                object paquete = registros.AS_GetRecords("Empleados", 2, out recibidos, 0, "SELECT 1", ref parametros, ref owner);
                Assert.Equal("Empleados;SELECT 1;1", Encoding.UTF8.GetString((byte[])paquete));

                // The SQL and the update are not sent again, but the channel is rebuilt for the next
                // call.
                object salida;
                string texto;
                COMException error = Assert.Throws<COMException>(() => sql.EjecutarSQL(new object[] { "SELECT 2" }, out salida, out texto));
                Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", error.Message);
                // EjecutarSQL faults without a login, so this 0 shows that the second attempt ran
                // in a logged-in session.
                Assert.Equal(0, sql.EjecutarSQL(new object[] { "SELECT 2" }, out salida, out texto));
                Assert.Equal(new object[] { "SELECT 2" }, salida);

                int errores;
                // The first update after the restart must throw, and the repeat returns
                // DBNull.Value as in the normal update test.
                Assert.Throws<COMException>(() => actualizaciones.AS_ApplyUpdates("Empleados", new byte[] { 1, 2 }, -1, out errores, ref owner));
                Assert.Same(DBNull.Value, actualizaciones.AS_ApplyUpdates("Empleados", new byte[] { 1, 2 }, -1, out errores, ref owner));

                error = Assert.Throws<COMException>(() => generico.Generic(new object[] { "ana" }, out salida));
                Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", error.Message);

                // The new host's check answers 0 for these two non-empty values, so the 1 expected
                // here does not come from that check.
                Assert.Equal(1, login.ProgramLogin(new object[] { "ana", "clave" }, out salida, out texto));
            }
        }

        [Fact]
        public void COM_Null_input_reaches_the_server_as_one_empty_string()
        {
            using (KactusComBridge bridge = Conectar())
            {
                object salida;
                // DBNull.Value in place of the input array arrives as a one-element array holding
                // an empty string. The server echoes it and returns its length, 1.
                Assert.Equal(1, bridge.Generic(DBNull.Value, out salida));
                Assert.Equal(new object[] { "" }, salida);

                int recibidos;
                object parametros = DBNull.Value;
                object owner = null;
                string linea = Salida(() => bridge.AS_GetRecords("Empleados", 1, out recibidos, 0, null, ref parametros, ref owner));
                // In the server's line, a null CommandText prints as null and an empty one as
                // nothing, so it arrived as an empty string. The DBNull Params arrived as an empty
                // array, shown as [].
                Assert.Contains("AS_GetRecords(Empleados, 1, 0, , [], null)", linea);
                Assert.Equal("", parametros);
            }
        }

        [Fact]
        public void Non_array_program_list_gives_a_COMException_naming_the_cast_exception()
        {
            using (KactusComBridge bridge = Conectar())
            {
                object salida;
                // A string where an array is expected must give a COMException whose message
                // starts with the cast exception's type name.
                COMException error = Assert.Throws<COMException>(() => bridge.BuscarPathProgramaArreglo("NM001", "/kactus", "A", "ana", out salida));
                Assert.StartsWith("System.InvalidCastException", error.Message);
            }
        }

        [Fact]
        public void Calls_fail_after_Dispose()
        {
            // Not in a using block, because Dispose is the step under test.
            KactusComBridge bridge = Conectar();
            bridge.Dispose();
            Assert.Throws<COMException>(() => bridge.GenerarRMT(new object[] { "01" }));
        }
    }
}
