/*
 * Tests DrdocClient end to end against the in-process DrdocWcfService host, each test on its own
 * free loopback port. The constructor opens the host and points the client at it, Dispose aborts
 * the host, and Reiniciar swaps in a fresh host on the same port to drop every server session. The
 * server logs each call to the console and builds each answer from the call's arguments, so most
 * asserts trace the exact text that Texto produces. Recibido captures that console output for
 * calls that return nothing.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using DrdocBridge;
using Xunit;

namespace DrdocBridge.Tests
{
	/// <summary>
	/// Each test calls DrdocClient as a COM client does, against the stand-in app server hosted
	/// in this process on a free port, and checks the answer computed from its own input.
	/// </summary>
	public class DrdocClientTests : IDisposable
	{
		private readonly string puerto;

		private ServiceHost host;

		private readonly DrdocClient cliente = new DrdocClient();

		public DrdocClientTests()
		{
			// Binding to port 0 lets the OS pick an unused port. Stopping the listener frees that
			// port for the host to bind.
			TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
			libre.Start();
			puerto = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
			libre.Stop();
			host = DrdocWcfService.Abrir(puerto);
			cliente.Set_Appserver("127.0.0.1", puerto);
		}

		public void Dispose()
		{
			// Abort ends the host at once without waiting for open sessions to close.
			host.Abort();
		}

		private int Entrar(string clave)
		{
			// The server refuses an empty user or password with 1 and accepts anything else with
			// 0.
			return cliente.ProgramLogin(new object[] { "ana", clave }, out _, out _);
		}

		/// <summary>
		/// The server forgets its sessions, as a restarted app server does.
		/// </summary>
		private void Reiniciar()
		{
			// The new host gets new per-session instances whose usuario is null, so every later
			// call is refused until someone logs in again.
			host.Abort();
			host = DrdocWcfService.Abrir(puerto);
		}

		/// <summary>
		/// What the stand-in prints of the calls it received.
		/// </summary>
		private static string Recibido(Action llamada)
		{
			// The host runs in this process, so its Console.WriteLine goes to this writer. The
			// finally block restores the console even when the call throws.
			TextWriter salida = Console.Out;
			StringWriter texto = new StringWriter();
			Console.SetOut(texto);
			try
			{
				llamada();
			}
			finally
			{
				Console.SetOut(salida);
			}
			return texto.ToString();
		}

		[Fact]
		public void CallBeforeSet_AppserverRaisesCOMException()
		{
			// This client never calls Set_Appserver, so it has no channel.
			Assert.Throws<COMException>(() => new DrdocClient().BuscarFechaServidor());
		}

		[Fact]
		public void ProgramLoginLogsInOrReturnsTheRefusal()
		{
			Assert.Equal(1, cliente.ProgramLogin(new object[] { "ana", "" }, out _, out string error));
			Assert.Equal("Usuario o clave vacíos", error);
			Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana", "clave" }, out object datos, out error));
			Assert.Equal(new object[] { "ana" }, datos);
		}

		[Fact]
		public void GatewayOperationsAnswerFromTheirInput()
		{
			Entrar("clave");
			Assert.Equal(2, cliente.Generic(new object[] { "a", 7 }, out object datos));
			Assert.Equal(new object[] { "a", 7 }, datos);
			// The server returns its own DateTime.Now on this machine, so a minute either way is
			// enough.
			Assert.InRange(cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
			cliente.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "x=1", "A", "ana", out datos);
			// Each path is traced as "A" + "/" + "ana" + "/" + "P1" + "?" + "x=1".
			Assert.Equal(new object[] { "A/ana/P1?x=1", "A/ana/P2?x=1" }, datos);
			Assert.Equal(3, cliente.GenerarRMT(new object[] { 1, 2, 3 }));
			Assert.Equal(0, cliente.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out string error));
			Assert.Equal(new object[] { "SELECT 1" }, datos);
			Assert.Contains("ActualizarSalidas{\"P9\"}", Recibido(() => cliente.ActualizarSalidas("P9")));
			Assert.Contains("AsignaEmpresa{\"E1\", 4}", Recibido(() => cliente.AsignaEmpresa(new object[] { "E1", 4 })));
		}

		[Fact]
		public void AppServerCallsAnswerFromTheirInput()
		{
			Entrar("clave");
			Assert.Equal("ana", cliente.AS_GetProviderNames());
			object dueno = "d";
			// Atender returns the argument array as text, and the server writes that same text
			// back into OwnerData.
			Assert.Equal("{\"dsp\", \"d\"}", cliente.AS_GetParams("dsp", ref dueno));
			Assert.Equal("{\"dsp\", \"d\"}", dueno);
			object parametros = new object[] { 5 };
			dueno = "d";
			Assert.Equal("{\"dsp\", 10, 1, \"q\", {5}, \"d\"}", cliente.AS_GetRecords("dsp", 10, out int registros, 1, "q", ref parametros, ref dueno));
			Assert.Equal(10, registros);
			Assert.Equal("{\"dsp\", 10, 1, \"q\", {5}, \"d\"}", dueno);
			Assert.Equal("{\"dsp\", {\"k\"}}", cliente.AS_DataRequest("dsp", new object[] { "k" }));
			dueno = "d";
			Assert.Equal("{\"dsp\", \"r\", 2, \"d\"}", cliente.AS_RowRequest("dsp", "r", 2, ref dueno));
			dueno = "d";
			parametros = 3;
			cliente.AS_Execute("dsp", "c", ref parametros, ref dueno);
			Assert.Equal("{\"dsp\", \"c\", 3, \"d\"}", parametros);
			Assert.Equal("{\"dsp\", \"c\", 3, \"d\"}", dueno);
			dueno = "d";
			// The server returns null, and the client is expected to return DBNull.Value in its
			// place.
			Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("dsp", new byte[] { 1, 2 }, 0, out int errores, ref dueno));
			Assert.Equal(0, errores);
			// Texto renders the byte[] { 1, 2 } delta through BitConverter as 01-02.
			Assert.Equal("{\"dsp\", 01-02, 0, \"d\"}", dueno);
		}

		[Fact]
		public void DisposeClosesTheChannel()
		{
			Entrar("clave");
			cliente.Dispose();
			Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
		}

		[Fact]
		public void DroppedSessionReconnectsLogsInAgainAndRetries()
		{
			Entrar("clave");
			Reiniciar();
			Assert.Equal(0, cliente.EjecutarSQL(new object[] { "SELECT 2" }, out object datos, out _));
			Assert.Equal(new object[] { "SELECT 2" }, datos);
			Reiniciar();
			object parametros = new object[] { 6 };
			object dueno = "d";
			Assert.Equal("{\"dsp\", 1, 0, \"q\", {6}, \"d\"}", cliente.AS_GetRecords("dsp", 1, out _, 0, "q", ref parametros, ref dueno));
			Reiniciar();
			Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("dsp", "x", 0, out _, ref dueno));
		}

		[Fact]
		public void DroppedSessionFailsWhenLoginIsRefusedOrTheCallIsNotRetried()
		{
			Entrar("clave");
			// This test expects the refusal text from this empty-password login once the restarted
			// server drops the session.
			Entrar("");
			Reiniciar();
			Assert.Equal("Usuario o clave vacíos", Assert.Throws<COMException>(() => cliente.EjecutarSQL(new object[] { "SELECT 3" }, out _, out _)).Message);
			Reiniciar();
			// After the second restart, the Generic call is expected to fail with the channel's
			// own message and not be retried.
			Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(() => cliente.Generic(new object[0], out _)).Message);
			// The channel is set again before logging in so that the AS_Execute case starts from a
			// working session.
			cliente.Set_Appserver("127.0.0.1", puerto);
			Entrar("clave");
			Reiniciar();
			object parametros = "";
			object dueno = "";
			Assert.Throws<COMException>(() => cliente.AS_Execute("dsp", "c", ref parametros, ref dueno));
		}

		[Fact]
		public void ServerFaultReachesTheCallerWithItsText()
		{
			// No login happened, so Atender throws a FaultException, and its text is expected
			// inside the COMException.
			Assert.Contains("la sesión no ha iniciado", Assert.Throws<COMException>(() => cliente.AS_GetProviderNames()).Message);
		}

		[Fact]
		public void ProgramLoginOnALostServerReturnsZeroWithTheError()
		{
			Entrar("clave");
			host.Abort();
			// With the host gone, the test expects 0 with a non-empty error, not the server's
			// refusal code 1.
			Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana", "clave" }, out _, out string error));
			Assert.NotEmpty(error);
		}

		[Fact]
		public void DBNullAndSingleValuesAreSentAsArrays()
		{
			Entrar("clave");
			object parametros = 8;
			object dueno = "d";
			// A null CommandText is expected to arrive as "" and the single value 8 as the array
			// {8}.
			Assert.Equal("{\"dsp\", 1, 0, \"\", {8}, \"d\"}", cliente.AS_GetRecords("dsp", 1, out _, 0, null, ref parametros, ref dueno));
			Assert.Equal("", parametros);
			parametros = DBNull.Value;
			dueno = "d";
			Assert.Equal("{\"dsp\", 1, 0, \"q\", {\"\"}, \"d\"}", cliente.AS_GetRecords("dsp", 1, out _, 0, "q", ref parametros, ref dueno));
			// DBNull is expected to arrive as {""}, so Generic returns its length, 1, and echoes
			// it back.
			Assert.Equal(1, cliente.Generic(DBNull.Value, out object datos));
			Assert.Equal(new object[] { "" }, datos);
			Assert.Equal("{\"dsp\", {\"\"}}", cliente.AS_DataRequest("dsp", DBNull.Value));
		}
	}
}
