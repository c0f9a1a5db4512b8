// Does the part of Kactus's client: connects, logs in, runs a short session and disconnects.
// Start: mono Client.exe localhost:PORT USER PASSWORD
using System;
using System.Text;

namespace KAcRPePlBD.Cliente
{
    public static class Programa
    {
        public static void Main(string[] args)
        {
            KAcRPePl servidor = new KAcRPePl();
            object datos;
            string error;

            // The first argument is host:port, as on the start line; KAcRPePlWCF is the endpoint
            // path the server listens under.
            servidor.Set_Appserver(args[0], "KAcRPePlWCF");

            // A result of 1 means the login was refused, and error then holds the reason.
            if (servidor.ProgramLogin(new object[] { args[1], args[2] }, out datos, out error) == 1)
            {
                Console.WriteLine(error);
                return;
            }

            servidor.EjecutarSQL(new object[] { "CREATE TABLE EMPLEADOS (CODIGO, NOMBRE)" }, out datos, out error);
            // Values after the SQL bind in order to @p1..@p4; for a statement with no result
            // columns, datos holds one element, the changed-row count, here 2.
            servidor.EjecutarSQL(new object[] { "INSERT INTO EMPLEADOS VALUES (@p1, @p2), (@p3, @p4)", 1, "Ana", 2, "Luis" }, out datos, out error);
            Console.WriteLine("Filas insertadas: " + ((object[])datos)[0]);

            int registros;
            // With DBNull parameters and an empty CommandText, the server selects the whole table;
            // a Count of -1 sets no row limit.
            object parametros = DBNull.Value;
            object propietario = null;
            object paquete = servidor.AS_GetRecords("EMPLEADOS", -1, out registros, 0, "", ref parametros, ref propietario);
            // The packet is UTF-8 text with one tab-separated line per row.
            Console.Write(Encoding.UTF8.GetString((byte[])paquete));

            Console.WriteLine("Fecha del servidor: " + servidor.BuscarFechaServidor());

            servidor.Dispose();
        }
    }
}
