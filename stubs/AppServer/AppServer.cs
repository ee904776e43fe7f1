// Stand-in for the application server, another program that is not here. It answers the
// IKEd3paraWCF contract over net.tcp from an in-memory SQLite database seeded from seed.sql.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Mono.Data.Sqlite;

using KactusDiscovery;
using KEd3paraBD.ServiceReference;

namespace AppServer
{
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
	public class AppServerService : IKEd3paraWCF
	{
		// Una base por proceso: un host cerrado y abierto de nuevo conserva los datos.
		private static readonly SqliteConnection db = OpenDatabase();

		// Empresa de la sesión (AsignaEmpresa).
		private object empresa = "";

		#region Host
		public static void Main(string[] args)
		{
			Open(int.Parse(args[0]));
			Console.WriteLine("AppServer listening on net.tcp://localhost:" + args[0] + "/IKEd3paraWCF");
			Thread.Sleep(Timeout.Infinite);
		}

		/// <summary>
		/// Opens the host on net.tcp://localhost:{port}/IKEd3paraWCF with the client's binding.
		/// </summary>
		public static ServiceHost Open(int port)
		{
			ServiceHost host = new ServiceHost(typeof(AppServerService));
			KnownTypesOperationBehavior.Apply(host.AddServiceEndpoint(typeof(IKEd3paraWCF),
				new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/IKEd3paraWCF"));
			host.Open();
			return host;
		}
		#endregion Host

		#region Database
		private static SqliteConnection OpenDatabase()
		{
			SqliteConnection connection = new SqliteConnection("Data Source=:memory:");
			connection.Open();
			using (SqliteCommand cmd = connection.CreateCommand())
			{
				cmd.CommandText = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.sql"));
				cmd.ExecuteNonQuery();
			}
			return connection;
		}

		private static SqliteCommand Command(string sql, object[] values)
		{
			SqliteCommand cmd = db.CreateCommand();
			cmd.CommandText = sql;
			for (int i = 0; i < values.Length; i++)
			{
				cmd.Parameters.AddWithValue("@p" + i, values[i]);
			}
			return cmd;
		}

		/// <summary>
		/// Runs sql with values bound as @p0, @p1... and returns its rows, each an object[].
		/// </summary>
		private static List<object> Query(string sql, params object[] values)
		{
			List<object> rows = new List<object>();
			lock (db)
			{
				using (SqliteCommand cmd = Command(sql, values))
				using (SqliteDataReader reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						object[] row = new object[reader.FieldCount];
						for (int i = 0; i < row.Length; i++)
						{
							row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
						}
						rows.Add(row);
					}
				}
			}
			return rows;
		}

		private static int Execute(string sql, params object[] values)
		{
			lock (db)
			{
				using (SqliteCommand cmd = Command(sql, values))
				{
					return cmd.ExecuteNonQuery();
				}
			}
		}

		// Un proveedor es una tabla.
		private static string Table(string providerName)
		{
			return "\"" + providerName.Replace("\"", "\"\"") + "\"";
		}

		private static string[] Columns(string providerName)
		{
			lock (db)
			{
				using (SqliteCommand cmd = Command("SELECT * FROM " + Table(providerName) + " LIMIT 0", new object[0]))
				using (SqliteDataReader reader = cmd.ExecuteReader())
				{
					return Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
				}
			}
		}

		private static string Marks(int count)
		{
			return string.Join(", ", Enumerable.Range(0, count).Select(i => "@p" + i));
		}
		#endregion Database

		#region Appserver
		public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
			List<object> errores = new List<object>();
			foreach (object[] row in (object[])Delta)
			{
				try
				{
					Execute("INSERT INTO " + Table(ProviderName) + " VALUES (" + Marks(row.Length) + ")", row);
				}
				catch (SqliteException e)
				{
					errores.Add(e.Message);
				}
			}
			ErrorCount = errores.Count;
			return errores.Count == 0 ? null : errores.ToArray();
		}

		public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
		{
			string sql = CommandText == "" ? "SELECT * FROM " + Table(ProviderName) : CommandText;
			List<object> rows = Query(sql, Params);
			if (Count >= 0 && rows.Count > Count)
			{
				rows.RemoveRange(Count, rows.Count - Count);
			}
			RecsOut = rows.Count;
			return rows.ToArray();
		}

		public object AS_DataRequest(string ProviderName, object[] Data)
		{
			return Query("SELECT * FROM " + Table(ProviderName) + " WHERE " + Table(Columns(ProviderName)[0]) + " IN (" + Marks(Data.Length) + ")", Data).ToArray();
		}

		public object AS_GetProviderNames()
		{
			return Query("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name").Select(row => ((object[])row)[0]).ToArray();
		}

		public object AS_GetParams(string ProviderName, ref object OwnerData)
		{
			return Columns(ProviderName).Cast<object>().ToArray();
		}

		public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
		{
			return ((object[])AS_DataRequest(ProviderName, new object[] { Row })).FirstOrDefault();
		}

		public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
		{
			Params = Execute(CommandText, Params as object[] ?? new object[] { Params });
		}
		#endregion Appserver

		#region IKEd3paraWCF
		public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			if (Query("SELECT usuario FROM usuarios WHERE usuario = @p0 AND clave = @p1", pDataIN[0], pDataIN[1]).Count > 0)
			{
				pDataOUT = new object[] { pDataIN[0] };
				pStError = "";
				return 0;
			}
			pDataOUT = new object[0];
			pStError = "Usuario o clave incorrectos";
			return 1;
		}

		public int Generic(object[] pDataIN, out object[] pDataOUT)
		{
			pDataOUT = new object[] { empresa }.Concat(pDataIN).ToArray();
			return pDataIN.Length;
		}

		public DateTime BuscarFechaServidor()
		{
			return DateTime.Now;
		}

		public void ActualizarSalidas(string pStCodProg)
		{
			Execute("UPDATE programas SET salidas = salidas + 1 WHERE codigo = @p0", pStCodProg);
		}

		public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
		{
			List<object> rutas = pArrPrograma.Select(codigo => Query("SELECT ruta FROM programas WHERE codigo = @p0", codigo)
				.Select(row => ((object[])row)[0]).FirstOrDefault()).ToList();
			if (!string.IsNullOrEmpty(pStParams))
			{
				rutas.Add(pStParams);
			}
			pDataOUT = rutas.ToArray();
		}

		public int GenerarRMT(object[] pDataIN)
		{
			Execute("INSERT INTO rmt VALUES (" + Marks(pDataIN.Length) + ")", pDataIN);
			return Convert.ToInt32(Query("SELECT COUNT(*) FROM rmt").Cast<object[]>().First()[0]);
		}

		public void AsignaEmpresa(object[] pDataIN)
		{
			empresa = pDataIN[0];
		}

		public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			pDataOUT = new object[0];
			pStError = "";
			try
			{
				pDataOUT = Query((string)pDataIN[0], pDataIN.Skip(1).ToArray()).ToArray();
				return 0;
			}
			catch (SqliteException e)
			{
				pStError = e.Message;
				return 1;
			}
		}
		#endregion IKEd3paraWCF
	}
}
