// Example: what the desktop client does with the library.
// Uso: Client.exe host port usuario clave proveedor
using System;
using KEd3paraBD;

namespace Client
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			using (KEd3para ed3para = new KEd3para())
			{
				IKEd3para sesion = ed3para;
				Midas.IAppServer appServer = ed3para;

				sesion.Set_Appserver(args[0], args[1]);
				object datos;
				string error;
				// The stub server returns 1 with its message in error for a wrong user or
				// password, and 0 on success.
				if (sesion.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error) == 1)
				{
					Console.WriteLine("Login: " + error);
					return;
				}

				Console.WriteLine("Proveedores: " + string.Join(", ", (object[])appServer.AS_GetProviderNames()));

				int registros;
				object parametros = DBNull.Value;
				object owner = null;
				// Count -1 sets no limit, since the stub server trims rows only when Count is 0 or
				// more; with a null CommandText the whole provider named by args[4] is read, and
				// registros gets the number of rows returned.
				object[] filas = (object[])appServer.AS_GetRecords(args[4], -1, out registros, 0, null, ref parametros, ref owner);
				Console.WriteLine(args[4] + " (" + registros + "):");
				foreach (object[] fila in filas)
				{
					Console.WriteLine("  " + string.Join(" | ", fila));
				}

				Console.WriteLine("Fecha del servidor: " + sesion.BuscarFechaServidor());
			}
		}
	}
}
