/*
 * Tests of how KEd3para behaves once the server has dropped its connections after login. Each test
 * checks which calls the client sends again and which end in a COMException carrying the
 * inactivity message. They also check that a refused replayed login gives the server's text, and
 * how Dispose treats a working or a faulted channel.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.ServiceModel;
using System.ServiceModel.Channels;
using KEd3paraBD;
using Xunit;

namespace KEd3paraBD.Tests
{
	/// <summary>
	/// Recovery after a lost connection: each test cuts the connections of a server of its own.
	/// </summary>
	public class ReconnectTests
	{
		/// <summary>
		/// The text the tests expect in the COMException when the client does not send a call again
		/// after a cut.
		/// </summary>
		private const string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
		private object owner = null;

		/// <summary>
		/// Mono reports the cut as a timeout: AS_GetRecords is sent again; AS_ApplyUpdates and
		/// EjecutarSQL, which may have run on the server, are not, and the next call goes through the
		/// rebuilt channel.
		/// </summary>
		[Fact]
		public void AfterServerRestartReadsAreSentAgainAndWritesAreNot()
		{
			using (Servidor servidor = new Servidor())
			using (KEd3para ed3para = servidor.Conectar())
			{
				// After the restart the old channel is dead; the read must still come back with
				// Marta Ruiz, codigo 3, and no error.
				servidor.Reiniciar();
				int registros;
				object parametros = new object[] { 3 };
				object[] filas = (object[])ed3para.AS_GetRecords("empleados", -1, out registros, 0, "SELECT nombre FROM empleados WHERE codigo = @p0", ref parametros, ref owner);
				Assert.Equal(new object[] { "Marta Ruiz" }, (object[])filas[0]);

				servidor.Reiniciar();
				int errores;
				object delta = new object[] { new object[] { "TUN", "Tunja" } };
				COMException e = Assert.Throws<COMException>(() => ed3para.AS_ApplyUpdates("ciudades", delta, 0, out errores, ref owner));
				Assert.Contains(Message, e.Message);
				// The stub's RowRequest gives null when no row matches, so this shows Tunja was
				// not inserted, and this call succeeding shows the channel was rebuilt.
				Assert.Null(ed3para.AS_RowRequest("ciudades", "TUN", 0, ref owner));

				servidor.Reiniciar();
				object salida;
				string error;
				e = Assert.Throws<COMException>(() => ed3para.EjecutarSQL(new object[] { "INSERT INTO ciudades VALUES ('NEI', 'Neiva')" }, out salida, out error));
				Assert.Contains(Message, e.Message);
				// A read after the refused write goes through again: codigo 1 is Ana Gomez.
				Assert.Equal(0, ed3para.EjecutarSQL(new object[] { "SELECT nombre FROM empleados WHERE codigo = @p0", 1 }, out salida, out error));
				Assert.Equal(new object[] { "Ana Gomez" }, (object[])((object[])salida)[0]);
			}
		}

		[Fact]
		public void FailedReplayedLoginEndsInCOMExceptionWithTheServerText()
		{
			using (Servidor servidor = new Servidor())
			using (KEd3para ed3para = servidor.Conectar("consulta", "consulta1"))
			{
				object salida;
				string error;
				// The stub keeps one database per process, so the new password outlives the
				// restart, and the login the client replays after the cut is refused with the
				// stub's exact message.
				ed3para.EjecutarSQL(new object[] { "UPDATE usuarios SET clave = @p0 WHERE usuario = @p1", "cambiada", "consulta" }, out salida, out error);
				servidor.Reiniciar();
				COMException e = Assert.Throws<COMException>(() => ed3para.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
				Assert.Equal("Usuario o clave incorrectos", e.Message);
			}
		}

		[Fact]
		public void GenericAndAS_ExecuteDoNotReconnect()
		{
			using (Servidor servidor = new Servidor())
			using (KEd3para ed3para = servidor.Conectar())
			{
				servidor.Reiniciar();
				object salida;
				// The test expects Generic not to be sent again, so the cut shows up as the
				// inactivity message.
				COMException e = Assert.Throws<COMException>(() => ed3para.Generic(new object[] { "a" }, out salida));
				Assert.Contains(Message, e.Message);

				object parametros = new object[0];
				e = Assert.Throws<COMException>(() => ed3para.AS_Execute("rmt", "DELETE FROM rmt WHERE 0", ref parametros, ref owner));
				// The failure of AS_Execute is expected to carry some text other than the
				// inactivity message.
				Assert.DoesNotContain(Message, e.Message);
			}
		}

		[Fact]
		public void DisposeClosesAWorkingChannelAndAbortsAFaultedOne()
		{
			using (Servidor servidor = new Servidor())
			{
				KEd3para ed3para = servidor.Conectar();
				// The channel is taken before Dispose so its state can be checked afterwards.
				ICommunicationObject canal = Canal(ed3para);
				ed3para.Dispose();
				Assert.Equal(CommunicationState.Closed, canal.State);

				ed3para = servidor.Conectar();
				canal = Canal(ed3para);
				// Mono's client channel does not fault by itself: the channel behind its proxy is faulted here.
				object proxy = RemotingServices.GetRealProxy(canal);
				// Reaches the private channel field of Mono's proxy and calls the non-public
				// CommunicationObject.Fault on it; the test depends on these internal names.
				object interno = proxy.GetType().GetField("channel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(proxy);
				typeof(CommunicationObject).GetMethod("Fault", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(interno, null);
				Assert.Equal(CommunicationState.Faulted, canal.State);
				ed3para.Dispose();
				// Abort also leaves a WCF channel in the Closed state, so Closed is expected for
				// the faulted channel too.
				Assert.Equal(CommunicationState.Closed, canal.State);
			}
		}

		private static ICommunicationObject Canal(KEd3para ed3para)
		{
			// Reads KEd3para's private field com by reflection; renaming that field breaks these
			// tests.
			return (ICommunicationObject)typeof(KEd3para).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ed3para);
		}
	}
}
