/*
 * Integration tests that run the client KEd3para against the stub application server hosted in the
 * same process, through both of its interfaces. xUnit builds one Servidor for the class and a new
 * KEd3paraTests for each test. Every test therefore logs in on a session of its own, but all tests
 * share one host. Since the stub keeps one SQLite database per process, they also share one set of
 * data, and rows a test inserts stay for the others.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using KEd3paraBD;
using Xunit;

namespace KEd3paraBD.Tests
{
	/// <summary>
	/// The stand-in application server, hosted in the test's process on a free port.
	/// </summary>
	public class Servidor : IDisposable
	{
		/// <summary>
		/// Found by binding a listener to port 0 and stopping it, so the OS picks a free port; it
		/// is kept so Reiniciar reopens on the same address the clients point at.
		/// </summary>
		public readonly int Port;
		public ServiceHost Host;

		public Servidor()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			Host = AppServerService.Open(Port);
		}

		/// <summary>
		/// Cuts every connection: the host is closed and a new one opened on the same port.
		/// </summary>
		public void Reiniciar()
		{
			// The stub's database is static, so rows survive the reopen and only the sessions are
			// lost.
			Host.Close();
			Host = AppServerService.Open(Port);
		}

		/// <summary>
		/// A KEd3para as the client joins it: Set_Appserver, then ProgramLogin.
		/// </summary>
		public KEd3para Conectar(string usuario = "admin", string clave = "admin123")
		{
			KEd3para ed3para = new KEd3para();
			ed3para.Set_Appserver("localhost", Port.ToString());
			object datos;
			string error;
			// A refused login fails the calling test here, not later inside an operation.
			Assert.Equal(0, ed3para.ProgramLogin(new object[] { usuario, clave }, out datos, out error));
			return ed3para;
		}

		public void Dispose()
		{
			Host.Close();
		}
	}

	public class KEd3paraTests : IClassFixture<Servidor>, IDisposable
	{
		private readonly Servidor servidor;
		// Cada prueba usa su propia sesión, ya iniciada, por las dos interfaces del cliente.
		private readonly KEd3para ed3para;
		private readonly Midas.IAppServer appServer;
		private readonly IKEd3para sesion;
		/// <summary>
		/// Passed as ref OwnerData to the AS_ calls; the stub never reads or sets it.
		/// </summary>
		private object owner = null;

		public KEd3paraTests(Servidor servidor)
		{
			this.servidor = servidor;
			// Logging in here means a server or login failure makes each test of the class fail in
			// its constructor.
			appServer = ed3para = servidor.Conectar();
			sesion = ed3para;
		}

		public void Dispose()
		{
			ed3para.Dispose();
		}

		[Fact]
		public void OperationBeforeSetAppserverEndsInCOMException()
		{
			object datos;
			// This KEd3para never had Set_Appserver called, so it has no server to reach; the test
			// expects COMException, the same type used for server faults below.
			Assert.Throws<COMException>(() => new KEd3para().Generic(new object[] { "x" }, out datos));
		}

		#region Login
		[Fact]
		public void ProgramLoginAcceptsKnownUserAndRejectsWrongPassword()
		{
			object datos;
			string error;
			Assert.Equal(0, sesion.ProgramLogin(new object[] { "admin", "admin123" }, out datos, out error));
			// The stub's ProgramLogin echoes the user name as the only element of pDataOUT on
			// success, and gives an empty array with a fixed message on failure.
			Assert.Equal(new object[] { "admin" }, (object[])datos);

			Assert.Equal(1, sesion.ProgramLogin(new object[] { "admin", "mala" }, out datos, out error));
			Assert.Empty((object[])datos);
			Assert.Equal("Usuario o clave incorrectos", error);
		}
		#endregion Login

		#region Midas.IAppServer
		[Fact]
		public void AS_GetProviderNamesListsTheTables()
		{
			// The stub lists the tables in sqlite_master ORDER BY name, so this expected list is
			// alphabetical and must follow the tables seed.sql creates.
			Assert.Equal(new object[] { "ciudades", "empleados", "programas", "rmt", "usuarios" }, (object[])appServer.AS_GetProviderNames());
		}

		[Fact]
		public void AS_GetRecordsRunsCommandTextWithParamsAndCount()
		{
			int registros;
			object parametros = new object[] { 2, "%e%" };
			// Traced: codigo >= 2 with a name containing e, ordered by codigo, then Count 1 keeps
			// only the first row, so registros is 1 and the single row is Luis Perez.
			object[] filas = (object[])appServer.AS_GetRecords("empleados", 1, out registros, 0,
				"SELECT nombre FROM empleados WHERE codigo >= @p0 AND nombre LIKE @p1 ORDER BY codigo", ref parametros, ref owner);
			Assert.Equal(1, registros);
			Assert.Equal(new object[] { "Luis Perez" }, (object[])filas.Single());
			// The test expects the client to hand Params back as "" after the call; the stub
			// itself never assigns Params.
			Assert.Equal("", parametros);

			parametros = new object[0];
			// The stub builds its default SELECT * only when CommandText is "", so for this null
			// to list ciudades the client has to send it as "".
			filas = (object[])appServer.AS_GetRecords("ciudades", -1, out registros, 0, null, ref parametros, ref owner);
			Assert.Equal(filas.Length, registros);
			Assert.Contains(filas, fila => ((object[])fila)[0].Equals("MED"));
		}

		[Fact]
		public void AS_ApplyUpdatesInsertsRowsAndCountsErrors()
		{
			int errores;
			object delta = new object[] { new object[] { "CAL", "Cali" } };
			// Sin errores el servidor devuelve null, que llega como DBNull.
			Assert.Equal(DBNull.Value, appServer.AS_ApplyUpdates("ciudades", delta, 0, out errores, ref owner));
			Assert.Equal(0, errores);

			// CAL is already there from the first call, so the stub's per-row catch records one
			// UNIQUE error for it and still inserts PAS: errores is 1, one message comes back, and
			// PAS can be read.
			delta = new object[] { new object[] { "CAL", "Cali" }, new object[] { "PAS", "Pasto" } };
			object[] textos = (object[])appServer.AS_ApplyUpdates("ciudades", delta, 0, out errores, ref owner);
			Assert.Equal(1, errores);
			Assert.Contains("UNIQUE", (string)textos.Single());
			// AS_RowRequest finds the row through the table's first column, here the city code.
			Assert.Equal(new object[] { "PAS", "Pasto" }, (object[])appServer.AS_RowRequest("ciudades", "PAS", 0, ref owner));
		}

		[Fact]
		public void AS_GetParamsRowRequestAndDataRequestReadTheProvider()
		{
			// AS_GetParams gives the provider's column names, read from a SELECT with LIMIT 0.
			Assert.Equal(new object[] { "codigo", "nombre", "salario" }, (object[])appServer.AS_GetParams("empleados", ref owner));
			// SQLite gives integers as long and reals as double, hence 2L and 1800000.0; the row
			// is matched on codigo, the first column.
			Assert.Equal(new object[] { 2L, "Luis Perez", 1800000.0 }, (object[])appServer.AS_RowRequest("empleados", 2, 0, ref owner));
			// Data {1, 3} becomes WHERE codigo IN (@p0, @p1) and returns two rows; index 1 of each
			// is nombre.
			object[] filas = (object[])appServer.AS_DataRequest("empleados", new object[] { 1, 3 });
			Assert.Equal(new object[] { "Ana Gomez", "Marta Ruiz" }, filas.Select(fila => ((object[])fila)[1]));
		}

		[Fact]
		public void AS_ExecuteReturnsRowsChangedInParams()
		{
			object parametros = new object[] { 1, 3 };
			// salario = salario changes no value, yet SQLite counts both matched rows, and the
			// stub writes that count of 2 into Params.
			appServer.AS_Execute("empleados", "UPDATE empleados SET salario = salario WHERE codigo IN (@p0, @p1)", ref parametros, ref owner);
			Assert.Equal(2, parametros);
		}

		[Fact]
		public void AS_GetRecordsWrapsDBNullAndLoneParamsInOneElementArrays()
		{
			int registros;
			object parametros = DBNull.Value;
			// SELECT @p0 returns what was bound, so {""} means the client sent DBNull as a
			// one-element array holding "".
			object[] filas = (object[])appServer.AS_GetRecords("empleados", -1, out registros, 0, "SELECT @p0", ref parametros, ref owner);
			Assert.Equal(new object[] { "" }, (object[])filas.Single());
			Assert.Equal("", parametros);

			parametros = 5;
			filas = (object[])appServer.AS_GetRecords("empleados", -1, out registros, 0, "SELECT @p0", ref parametros, ref owner);
			// A lone 5 is sent as {5}; SQLite hands the integer back as the long 5L.
			Assert.Equal(new object[] { 5L }, (object[])filas.Single());
			Assert.Equal("", parametros);
		}

		[Fact]
		public void AS_DataRequestWithNeitherDBNullNorArrayThrowsInvalidCast()
		{
			Assert.Throws<InvalidCastException>(() => appServer.AS_DataRequest("empleados", "1"));
		}

		[Fact]
		public void ServerFaultComesAsCOMExceptionWithTheServerText()
		{
			// The stub sets IncludeExceptionDetailInFaults, so the SqliteException text raised
			// while reading the columns of the missing table travels in the fault, and the test
			// expects it inside the COMException message.
			COMException e = Assert.Throws<COMException>(() => appServer.AS_GetParams("nada", ref owner));
			Assert.Contains("no such table: nada", e.Message);
		}
		#endregion Midas.IAppServer

		#region IKEd3para
		[Fact]
		public void GenericReturnsTheCompanySetByAsignaEmpresa()
		{
			// The stub keeps empresa per session, so only this test's own session sees this
			// company.
			sesion.AsignaEmpresa(new object[] { "001" });
			object salida;
			// The stub returns pDataIN.Length, here 2, and puts the company in front of the input:
			// {"001", "a", 7}.
			Assert.Equal(2, sesion.Generic(new object[] { "a", 7 }, out salida));
			Assert.Equal(new object[] { "001", "a", 7 }, (object[])salida);
		}

		[Fact]
		public void BuscarFechaServidorReturnsTheServerDate()
		{
			// Server and test share the process and its clock, so a minute either side is enough.
			Assert.InRange(sesion.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
		}

		[Fact]
		public void ActualizarSalidasCountsAndBuscarPathProgramaArregloFindsPaths()
		{
			object filas;
			string error;
			object[] consulta = { "SELECT salidas FROM programas WHERE codigo = @p0", "NM001" };
			sesion.EjecutarSQL(consulta, out filas, out error);
			// The count is read first rather than assumed, since the database is shared by every
			// test in the process; SQLite returns it as long.
			long antes = (long)((object[])((object[])filas)[0])[0];
			sesion.ActualizarSalidas("NM001");
			sesion.EjecutarSQL(consulta, out filas, out error);
			Assert.Equal(antes + 1, ((object[])((object[])filas)[0])[0]);

			object rutas;
			sesion.BuscarPathProgramaArreglo(new object[] { "NM001", "CT002" }, "/p", "A", "admin", out rutas);
			// The stub looks up ruta for each code in order and appends the non-empty pStParams
			// last; an unknown code would give null in its place.
			Assert.Equal(new object[] { @"C:\Programas\Nomina.exe", @"C:\Programas\Contabilidad.exe", "/p" }, (object[])rutas);
		}

		[Fact]
		public void GenerarRMTInsertsARow()
		{
			// The stub inserts the row and returns COUNT(*) of rmt, so the second call must report
			// one more, whatever the table held before.
			int antes = sesion.GenerarRMT(new object[] { "001", "2026-02", 1500 });
			Assert.Equal(antes + 1, sesion.GenerarRMT(new object[] { "001", "2026-03", 1600 }));
		}

		[Fact]
		public void EjecutarSQLReturnsRowsOrTheSqlError()
		{
			object filas;
			string error;
			// Values after the SQL text bind as @p0, @p1 and so on; only Ana Gomez and Marta Ruiz
			// earn more than 2000000.
			Assert.Equal(0, sesion.EjecutarSQL(new object[] { "SELECT nombre FROM empleados WHERE salario > @p0 ORDER BY codigo", 2000000 }, out filas, out error));
			Assert.Equal(new object[] { "Ana Gomez", "Marta Ruiz" }, ((object[])filas).Select(fila => ((object[])fila)[0]));

			// A SQL error comes back as 1 with the SQLite text in error, not as an exception.
			Assert.Equal(1, sesion.EjecutarSQL(new object[] { "SELECT * FROM nada" }, out filas, out error));
			Assert.Contains("no such table", error);
		}
		#endregion IKEd3para
	}
}
