/*
 * Runs one client session against the application server with the arguments HOST:PORT SERVICE USER
 * PASSWORD, and asks for the server date and makes a Generic call only after the login succeeds;
 * exit code 1 means the login was refused.
 */
using System;
using KactusComInterop;

namespace KactusExample
{
    /// <summary>
    /// Does a COM client's part: mono KactusExample.exe HOST:PORT SERVICE USER PASSWORD.
    /// </summary>
    public class KactusExample
    {
        public static int Main(string[] args)
        {
            using (KactusComBridge bridge = new KactusComBridge())
            {
                bridge.Set_Appserver(args[0], args[1]);
                object datos;
                string error;
                int resultado = bridge.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error);
                // A nonzero result means refused, and error then holds the server's text.
                if (resultado != 0)
                {
                    Console.WriteLine("Login refused: " + error);
                    return 1;
                }
                Console.WriteLine("Login: " + resultado + ", user " + ((object[])datos)[0]);
                Console.WriteLine("Server date: " + bridge.BuscarFechaServidor());
                object salida;
                int cantidad = bridge.Generic(new object[] { args[2] }, out salida);
                Console.WriteLine("Generic: " + cantidad + ", " + string.Join(", ", (object[])salida));
            }
            return 0;
        }
    }
}
