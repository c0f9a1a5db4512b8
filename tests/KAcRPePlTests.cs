/*
 * Runs the KAcRPePl client against an in-process Servidor over net.tcp and checks what each call
 * returns or throws. xUnit builds a new instance for every test, so the constructor starts a fresh
 * server on a free loopback port, with its own empty in-memory database, and Dispose closes it.
 * The server faults every call except ProgramLogin until a login succeeds, so each test outside
 * the login ones calls Login first. The assertions also fix how the client maps server behaviour:
 * faults arrive as COMException, DBNull arguments arrive as empty strings, and some calls survive
 * a server restart.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using KAcRPePlBD.AppServer;
using Xunit;

namespace KAcRPePlBD.Tests
{
    public class KAcRPePlTests : IDisposable
    {
        /// <summary>
        /// Kept so that Reiniciar can bring the server back on the same address the client was
        /// pointed at.
        /// </summary>
        private readonly int puerto;
        private Servidor servidor;
        private readonly KAcRPePl cliente = new KAcRPePl();
        /// <summary>
        /// OwnerData for the AS_ calls; it is never assigned here, so it stays null.
        /// </summary>
        private object propietario;

        public KAcRPePlTests()
        {
            // Binding to port 0 lets the OS pick a free port; the listener is stopped at once so
            // that Servidor.Iniciar can bind that port.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();

            servidor = Servidor.Iniciar(puerto, "admin", "secreto");
            cliente.Set_Appserver("localhost:" + puerto, "KAcRPePlWCF");
        }

        public void Dispose()
        {
            servidor.Close();
        }

        /// <summary>
        /// Always logs in as admin, the user the constructor starts the server with; only the
        /// password varies.
        /// </summary>
        private int Login(string clave, out object datos, out string error)
        {
            return cliente.ProgramLogin(new object[] { "admin", clave }, out datos, out error);
        }

        private void Login()
        {
            object datos;
            string error;
            Assert.Equal(0, Login("secreto", out datos, out error));
        }

        /// <summary>
        /// Fails the test unless EjecutarSQL returns 0. The result holds the rows of a query or,
        /// for other statements, one element with the changed-row count.
        /// </summary>
        private object[] Sql(params object[] datos)
        {
            object salida;
            string error;
            Assert.Equal(0, cliente.EjecutarSQL(datos, out salida, out error));
            return (object[])salida;
        }

        private static string Texto(object paquete)
        {
            return Encoding.UTF8.GetString((byte[])paquete);
        }

        /// <summary>
        /// The restarted server has a new, empty in-memory database and no logged-in session, so to
        /// the client it looks like a lost connection.
        /// </summary>
        private void Reiniciar()
        {
            servidor.Close();
            servidor = Servidor.Iniciar(puerto, "admin", "secreto");
        }

        [Fact]
        public void ProgramLogin_ConClaveValida_DevuelveElUsuario()
        {
            object datos;
            string error;

            Assert.Equal(0, Login("secreto", out datos, out error));
            Assert.Equal(new object[] { "admin" }, (object[])datos);
            Assert.Equal("", error);
        }

        [Fact]
        public void ProgramLogin_Rechazado_Y_LlamadaSinSesion_LanzaCOMException()
        {
            object datos;
            string error;

            // A wrong password and an empty one are both refused with result 1 and the same
            // message.
            Assert.Equal(1, Login("mala", out datos, out error));
            Assert.Equal("Usuario o clave no validos", error);
            Assert.Equal(1, Login("", out datos, out error));
            Assert.Equal("Usuario o clave no validos", error);

            // The server's "Sesion no iniciada" fault must reach the caller as a COMException with
            // that text.
            COMException ex = Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
            Assert.Equal("Sesion no iniciada", ex.Message);
        }

        [Fact]
        public void AS_GetProviderNames_DevuelveLasTablas()
        {
            Login();
            // The Servidor constructor creates exactly these two tables; their names come sorted,
            // one per line.
            Assert.Equal("BITACORA\nPROGRAMAS\n", Texto(cliente.AS_GetProviderNames()));
        }

        [Fact]
        public void AS_GetParams_DevuelveLasColumnas()
        {
            Login();
            Assert.Equal("CODIGO\tPATH\n", Texto(cliente.AS_GetParams("PROGRAMAS", ref propietario)));
        }

        [Fact]
        public void AS_GetRecords_DevuelveLasPrimerasFilasDeLaConsulta()
        {
            Login();
            Sql("INSERT INTO PROGRAMAS VALUES ('A', '/a'), ('B', '/b'), ('C', NULL)");
            int registros;
            object parametros = new object[] { "A" };

            // @p1 binds to "A", so rows B and C match. Count 2 keeps both, and RecsOut reports 2;
            // C's NULL path becomes an empty field after its tab.
            object paquete = cliente.AS_GetRecords("PROGRAMAS", 2, out registros, 0, "SELECT * FROM PROGRAMAS WHERE CODIGO <> @p1", ref parametros, ref propietario);

            Assert.Equal("B\t/b\nC\t\n", Texto(paquete));
            Assert.Equal(2, registros);
        }

        [Fact]
        public void AS_RowRequest_DevuelveLaFilaDeLaLlave()
        {
            Login();
            Sql("INSERT INTO PROGRAMAS VALUES ('A', '/a'), ('B', '/b')");
            // The key is compared with the first column of each row, so only B's row comes back.
            Assert.Equal("B\t/b\n", Texto(cliente.AS_RowRequest("PROGRAMAS", "B", 0, ref propietario)));
        }

        [Fact]
        public void AS_DataRequest_DevuelveLosDatos()
        {
            Login();
            // Data comes back as one packet row: "x" and 5 joined by a tab.
            Assert.Equal("x\t5\n", Texto(cliente.AS_DataRequest("PROGRAMAS", new object[] { "x", 5 })));
        }

        [Fact]
        public void AS_ApplyUpdates_InsertaLasLineas_Y_DevuelveLasFallidas()
        {
            Login();
            int errores;

            // Line one fits the two columns of PROGRAMAS and is inserted. Line two has a third
            // field, so its insert fails and the line is returned, which gives ErrorCount 1.
            object fallidas = cliente.AS_ApplyUpdates("PROGRAMAS", Encoding.UTF8.GetBytes("A\t/a\nB\t/b\tsobra\n"), 0, out errores, ref propietario);

            Assert.Equal(1, errores);
            Assert.Equal("B\t/b\tsobra\n", Texto(fallidas));
            object[] filas = Sql("SELECT * FROM PROGRAMAS");
            Assert.Equal(new object[] { "A", "/a" }, (object[])Assert.Single(filas));
        }

        [Fact]
        public void AS_Execute_DevuelveLasFilasCambiadas()
        {
            Login();
            Sql("INSERT INTO PROGRAMAS VALUES ('A', '/a'), ('B', '/b')");
            object parametros = "A";

            // On return, Params holds the count of deleted rows in place of the key, here 1.
            cliente.AS_Execute("PROGRAMAS", "DELETE FROM PROGRAMAS WHERE CODIGO = @p1", ref parametros, ref propietario);

            Assert.Equal(1, parametros);
            Assert.Single(Sql("SELECT * FROM PROGRAMAS"));
        }

        [Fact]
        public void EjecutarSQL_DevuelveFilasOCambios()
        {
            Login();
            // "A" and "/a" bind to @p1 and @p2; the insert adds two rows, so the result is { 2 }
            // rather than rows.
            Assert.Equal(new object[] { 2 }, Sql("INSERT INTO PROGRAMAS VALUES (@p1, @p2), ('B', NULL)", "A", "/a"));

            object[] filas = Sql("SELECT * FROM PROGRAMAS WHERE CODIGO >= @p1 ORDER BY CODIGO", "A");

            Assert.Equal(new object[] { "A", "/a" }, (object[])filas[0]);
            // A SQL NULL comes back as null, not as DBNull.
            Assert.Equal(new object[] { "B", null }, (object[])filas[1]);
        }

        [Fact]
        public void EjecutarSQL_Fallida_DevuelveElMensaje()
        {
            Login();
            object salida;
            string error;

            Assert.Equal(1, cliente.EjecutarSQL(new object[] { "SELECT * FROM NO_EXISTE" }, out salida, out error));
            Assert.Contains("no such table: NO_EXISTE", error);
        }

        [Fact]
        public void Generic_DevuelveLosDatos()
        {
            Login();
            object salida;

            Assert.Equal(2, cliente.Generic(new object[] { "a", 1 }, out salida));
            Assert.Equal(new object[] { "a", 1 }, (object[])salida);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaActual()
        {
            Login();
            Assert.InRange(cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void AsignaEmpresa_ActualizarSalidas_GenerarRMT_EscribenLaBitacora()
        {
            Login();

            // Sets the company that each later log row records; each of these three calls adds one
            // BITACORA row, in call order.
            cliente.AsignaEmpresa(new object[] { "E1" });
            cliente.ActualizarSalidas("NOMINA");
            // GenerarRMT returns the number of items sent, 2, and logs them joined by a tab.
            Assert.Equal(2, cliente.GenerarRMT(new object[] { "r1", "r2" }));

            object[] filas = Sql("SELECT * FROM BITACORA");
            Assert.Equal(new object[] { "E1", "AsignaEmpresa", "E1" }, (object[])filas[0]);
            Assert.Equal(new object[] { "E1", "ActualizarSalidas", "NOMINA" }, (object[])filas[1]);
            Assert.Equal(new object[] { "E1", "GenerarRMT", "r1\tr2" }, (object[])filas[2]);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveLosPaths()
        {
            Login();
            Sql("INSERT INTO PROGRAMAS VALUES ('A', '/a')");
            object salida;

            cliente.BuscarPathProgramaArreglo(new object[] { "A", "X" }, "", "", "", out salida);

            // X has no PROGRAMAS row, so its path is an empty string; the results keep the order
            // of the codes.
            Assert.Equal(new object[] { "/a", "" }, (object[])salida);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            Login();
            cliente.Dispose();
            COMException ex = Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
            // After Dispose, the call must fail with a COMException whose message mentions
            // Disposed.
            Assert.Contains("Disposed", ex.Message);
        }

        [Fact]
        public void ArgumentosDBNull_SeEnvianVacios()
        {
            Login();
            int registros;
            object parametros = DBNull.Value;
            object salida;
            int errores;

            // The client is expected to send a DBNull argument as an empty string: Params comes
            // back as "", Generic echoes one empty element, and AS_DataRequest packs a single
            // empty field.
            cliente.AS_GetRecords("PROGRAMAS", -1, out registros, 0, null, ref parametros, ref propietario);
            Assert.Equal("", parametros);
            Assert.Equal(1, cliente.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "" }, (object[])salida);
            Assert.Equal("\n", Texto(cliente.AS_DataRequest("PROGRAMAS", DBNull.Value)));
            // A successful apply has no error packet, and the client must hand that back as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("PROGRAMAS", Encoding.UTF8.GetBytes("A\t/a\n"), 0, out errores, ref propietario));
        }

        [Fact]
        public void ConexionPerdida_ReconectaDondeHayReintento()
        {
            Login();
            int registros;
            object parametros = DBNull.Value;
            object salida;
            string error;

            // After each restart, AS_GetRecords still succeeds on the new server; its packet is
            // empty because the new database has no rows.
            Reiniciar();
            Assert.Equal("", Texto(cliente.AS_GetRecords("PROGRAMAS", -1, out registros, 0, "", ref parametros, ref propietario)));

            Reiniciar();
            // EjecutarSQL recovers from the restart as well.
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "SELECT COUNT(*) FROM PROGRAMAS" }, out salida, out error));

            Reiniciar();
            // BuscarFechaServidor does not recover, and must surface the server's
            // inactivity-timeout message as a COMException.
            COMException ex = Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
            Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);
        }
    }
}
