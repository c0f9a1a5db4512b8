// Stand-in for the Kactus application server, the WCF service behind IKAcRPePlWCF.
// It keeps its data in one in-memory SQLite database and answers each call from what it is sent.
// Start: mono AppServer.exe PORT USER PASSWORD
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Transactions;
using KAcRPePlBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KAcRPePlBD.AppServer
{
    public class Servidor : ServiceHost
    {
        public readonly SqliteConnection Conexion = new SqliteConnection("Data Source=:memory:");
        public readonly string Usuario;
        public readonly string Clave;

        private Servidor(int puerto, string usuario, string clave) : base(typeof(KAcRPePlWCF))
        {
            Usuario = usuario;
            Clave = clave;

            // Mono's WCF leaves a completed TransactionScope on the thread that opened a channel,
            // and SqliteConnection.Open reads Transaction.Current.
            using (new TransactionScope(TransactionScopeOption.Suppress))
            {
                Conexion.Open();
            }

            new SqliteCommand("CREATE TABLE PROGRAMAS (CODIGO, PATH); CREATE TABLE BITACORA (EMPRESA, OPERACION, DATO)", Conexion).ExecuteNonQuery();
            AddServiceEndpoint(typeof(IKAcRPePlWCF), new NetTcpBinding(SecurityMode.Transport), "net.tcp://localhost:" + puerto + "/KAcRPePlWCF");
        }

        public static Servidor Iniciar(int puerto, string usuario, string clave)
        {
            Servidor servidor = new Servidor(puerto, usuario, clave);
            servidor.Open();
            return servidor;
        }

        protected override void OnClosed()
        {
            base.OnClosed();
            Conexion.Dispose();
        }

        public static void Main(string[] args)
        {
            using (Servidor servidor = Iniciar(int.Parse(args[0]), args[1], args[2]))
            {
                Console.WriteLine(servidor.Description.Endpoints[0].Address.Uri);
                Console.ReadLine();
            }
        }
    }

    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class KAcRPePlWCF : IKAcRPePlWCF
    {
        private bool logueado;
        private string empresa = "";

        private Servidor Servidor
        {
            get { return (Servidor)OperationContext.Current.Host; }
        }

        private void ValidarSesion()
        {
            if (!logueado)
                throw new FaultException("Sesion no iniciada");
        }

        // Filas que devuelve la sentencia, o null cuando no devuelve columnas.
        private List<object[]> Consultar(string sql, object[] args, out int cambios)
        {
            ValidarSesion();

            lock (Servidor.Conexion)
            {
                using (SqliteCommand comando = new SqliteCommand(sql, Servidor.Conexion))
                {
                    for (int i = 0; i < args.Length; i++)
                        comando.Parameters.AddWithValue("@p" + (i + 1), args[i] ?? DBNull.Value);

                    using (SqliteDataReader lector = comando.ExecuteReader())
                    {
                        List<object[]> filas = lector.FieldCount == 0 ? null : new List<object[]>();

                        while (filas != null && lector.Read())
                        {
                            object[] fila = new object[lector.FieldCount];
                            lector.GetValues(fila);
                            filas.Add(Array.ConvertAll(fila, v => v is DBNull ? null : v));
                        }

                        lector.Close();
                        cambios = lector.RecordsAffected;
                        return filas;
                    }
                }
            }
        }

        private List<object[]> Consultar(string sql, params object[] args)
        {
            int cambios;
            return Consultar(sql, args, out cambios);
        }

        /// <summary>
        /// Packets here are UTF-8 text with one tab-separated line per row and no field
        /// definitions, unlike MIDAS data packets, which carry metadata along with the rows.
        /// </summary>
        private static byte[] Paquete(IEnumerable<object[]> filas)
        {
            StringBuilder texto = new StringBuilder();

            foreach (object[] fila in filas)
                texto.Append(string.Join("\t", Array.ConvertAll(fila, v => Convert.ToString(v, CultureInfo.InvariantCulture)))).Append('\n');

            return Encoding.UTF8.GetBytes(texto.ToString());
        }

        private static string[] Lineas(object paquete)
        {
            return Encoding.UTF8.GetString((byte[])paquete).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private void Bitacora(string operacion, string dato)
        {
            Consultar("INSERT INTO BITACORA VALUES (@p1, @p2, @p3)", empresa, operacion, dato);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            logueado = pDataIN.Length == 2 && !Equals(pDataIN[0], "") && !Equals(pDataIN[1], "")
                && Equals(pDataIN[0], Servidor.Usuario) && Equals(pDataIN[1], Servidor.Clave);
            pDataOUT = logueado ? new object[] { pDataIN[0] } : new object[0];
            pStError = logueado ? "" : "Usuario o clave no validos";
            return logueado ? 0 : 1;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            object[] args = new object[pDataIN.Length - 1];
            Array.Copy(pDataIN, 1, args, 0, args.Length);

            try
            {
                int cambios;
                List<object[]> filas = Consultar((string)pDataIN[0], args, out cambios);
                pDataOUT = filas == null ? new object[] { cambios } : filas.ToArray<object>();
                pStError = "";
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }

        public object AS_GetProviderNames()
        {
            return Paquete(Consultar("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name"));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            List<object[]> columnas = Consultar("PRAGMA table_info(" + ProviderName + ")");
            return Paquete(new[] { columnas.ConvertAll(c => c[1]).ToArray() });
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            int cambios;
            List<object[]> filas = Consultar(CommandText == "" ? "SELECT * FROM " + ProviderName : CommandText, Params, out cambios);

            if (Count >= 0 && Count < filas.Count)
                filas.RemoveRange(Count, filas.Count - Count);

            RecsOut = filas.Count;
            return Paquete(filas);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            string llave = Convert.ToString(Row, CultureInfo.InvariantCulture);
            return Paquete(Consultar("SELECT * FROM " + ProviderName).FindAll(f => Convert.ToString(f[0], CultureInfo.InvariantCulture) == llave));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            ValidarSesion();
            return Paquete(new[] { Data });
        }

        /// <summary>
        /// MaxErrors is ignored: every line is tried and each failing one is returned, whereas
        /// MIDAS stops applying updates once MaxErrors errors occur, with -1 meaning no limit.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            List<object[]> fallidas = new List<object[]>();

            foreach (string linea in Lineas(Delta))
            {
                object[] campos = Array.ConvertAll(linea.Split('\t'), c => c == "" ? null : (object)c);
                string valores = string.Join(", ", Enumerable.Range(1, campos.Length).Select(i => "@p" + i));

                try
                {
                    Consultar("INSERT INTO " + ProviderName + " VALUES (" + valores + ")", campos);
                }
                catch (SqliteException)
                {
                    fallidas.Add(new object[] { linea });
                }
            }

            ErrorCount = fallidas.Count;
            return ErrorCount == 0 ? null : Paquete(fallidas);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            int cambios;
            Consultar(CommandText, new[] { Params }, out cambios);
            Params = cambios;
        }

        public DateTime BuscarFechaServidor()
        {
            ValidarSesion();
            return DateTime.Now;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            ValidarSesion();
            empresa = Convert.ToString(pDataIN[0], CultureInfo.InvariantCulture);
            Bitacora("AsignaEmpresa", empresa);
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Bitacora("ActualizarSalidas", pStCodProg);
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Bitacora("GenerarRMT", string.Join("\t", pDataIN));
            return pDataIN.Length;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = Array.ConvertAll(pArrPrograma, p =>
            {
                List<object[]> filas = Consultar("SELECT PATH FROM PROGRAMAS WHERE CODIGO = @p1", p);
                return filas.Count == 0 ? "" : filas[0][0];
            });
        }
    }
}
