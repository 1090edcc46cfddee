/*
 * Drives AppServerProxy through IAppServerFacade, Midas.IAppServer and its own members against
 * KNmSapcnWCF.Servicio, hosted in the test process over net.tcp. The static constructor opens one
 * shared host on a loopback port picked by PuertoLibre, and tests get a logged-in proxy from
 * Conecta. Login state lives in the server's per-session instance, but provider rows and saved
 * parameters are static, so they carry over from test to test. For that reason, row counts are
 * compared with an earlier read rather than with fixed numbers. Retrasa and the last test reach
 * private fields by reflection to force client timeouts and a faulted channel.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Proxies;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace AppServerClient.Tests
{
    // Through AppServerProxy, as the COM client calls it, against the stand-in application server on a free loopback port.
    public class AppServerProxyTests
    {
        /// <summary>
        /// Holds "localhost:" plus the picked port. The field initializer runs before the static
        /// constructor body, so Abrir already sees the value.
        /// </summary>
        private static readonly string g_Servidor = PuertoLibre();

        static AppServerProxyTests()
        {
            // The returned host is not kept; the shared host is never aborted here.
            Abrir(g_Servidor);
        }

        private static string PuertoLibre()
        {
            // Port 0 lets the operating system choose a free port. Stop releases it so that the
            // ServiceHost can bind it next.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string pStServidor = "localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return pStServidor;
        }

        private static ServiceHost Abrir(string pStServidor)
        {
            // The path segment "KNmSapcnWCF" must match the service name that Conecta and the
            // tests pass to Set_Appserver.
            return KNmSapcnWCF.Servicio.Abrir("net.tcp://" + pStServidor + "/KNmSapcnWCF");
        }

        private static AppServerProxy Conecta(string pStServidor)
        {
            AppServerProxy proxy = new AppServerProxy();
            object lstSalida;
            string pStError;
            proxy.Set_Appserver(pStServidor, "KNmSapcnWCF");
            // ADMIN/KACTUS is in the server's user table, so a nonzero result fails the test at
            // once.
            Assert.Equal(0, proxy.ProgramLogin(new object[] { "ADMIN", "KACTUS" }, out lstSalida, out pStError));
            return proxy;
        }

        // The stand-in holds its providers for 3 s while the proxy waits 1 s: the client times out and the server still does the work
        private static Task Retrasa(object proxy)
        {
            ((IContextChannel)typeof(AppServerProxy).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(proxy)).OperationTimeout = TimeSpan.FromSeconds(1);
            // Every provider call on the server locks this same static dictionary after its
            // provider lookup, so while the task holds it, the next provider call blocks on the
            // server past the 1 s client timeout.
            object lstProveedores = typeof(KNmSapcnWCF.Servicio).GetField("lstProveedores", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            ManualResetEvent bloqueado = new ManualResetEvent(false);
            Task tarea = Task.Run(() => { lock (lstProveedores) { bloqueado.Set(); Thread.Sleep(3000); } });
            // Returning only once the lock is held prevents the proxy call from reaching the
            // server before the task locks, which would stop it from timing out.
            bloqueado.WaitOne();
            // Callers wait on this task so the delayed server call has finished before they read
            // the results or the next test starts.
            return tarea;
        }

        [Fact]
        public void LoginReturnsOutDataOrErrorText()
        {
            IAppServerFacade proxy = new AppServerProxy();
            object lstSalida;
            string pStError;
            proxy.Set_Appserver(g_Servidor, "KNmSapcnWCF");
            // A wrong password gives 1, and the server's message comes back in pStError instead of
            // as an exception.
            Assert.Equal(1, proxy.ProgramLogin(new object[] { "ADMIN", "malo" }, out lstSalida, out pStError));
            Assert.Equal("Usuario o clave incorrectos", pStError);
            Assert.Equal(0, proxy.ProgramLogin(new object[] { "ADMIN", "KACTUS" }, out lstSalida, out pStError));
            // On success, the output is the user name followed by the greeting built from it.
            Assert.Equal(new object[] { "ADMIN", "Bienvenido, ADMIN" }, (object[])lstSalida);
        }

        [Fact]
        public void ServerDate()
        {
            IAppServerFacade proxy = Conecta(g_Servidor);
            // The server runs in this same process, so its DateTime.Now is checked against the
            // local clock within one minute either way.
            Assert.InRange(proxy.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ServerFaultsComeBackAsCOMException()
        {
            AppServerProxy proxy = new AppServerProxy();
            proxy.Set_Appserver(g_Servidor, "KNmSapcnWCF");
            // No ProgramLogin was made on this proxy, so the server's login check faults. The test
            // expects the FaultException text as the COMException message.
            Assert.Equal("Debe ingresar al servidor de aplicaciones", Assert.Throws<COMException>(() => proxy.BuscarFechaServidor()).Message);
            proxy = Conecta(g_Servidor);
            Assert.Equal("El proveedor NADA no existe", Assert.Throws<COMException>(() => proxy.AS_DataRequest("NADA", DBNull.Value)).Message);
            Assert.Equal("La empresa esta vacia", Assert.Throws<COMException>(() => proxy.AsignaEmpresa(new object[] { "" })).Message);
            Assert.Equal("El codigo del programa esta vacio", Assert.Throws<COMException>(() => proxy.ActualizarSalidas("")).Message);
        }

        [Fact]
        public void ReadRecords()
        {
            // Typed as Midas.IAppServer, so Params and OwnerData go through that interface's
            // object signatures rather than the service's object[] ones.
            Midas.IAppServer proxy = Conecta(g_Servidor);
            int LiRegistros;
            object Params = 7, OwnerData = null;
            object[] lstRegistros = (object[])proxy.AS_GetRecords("CARGOS", 1, out LiRegistros, 0, null, ref Params, ref OwnerData);
            Assert.Equal(1, LiRegistros);
            Assert.Equal(new object[] { "GER", "GERENTE" }, (object[])lstRegistros[0]);
            // The server sets OwnerData to the null CommandText. The test expects the proxy to
            // hand back "" for it, and "" for Params as well.
            Assert.Equal("", OwnerData);
            Assert.Equal("", Params);
            // The scalar 7 passed as Params is expected to have reached the server as the
            // one-element array {7}.
            Assert.Equal(new object[] { 7 }, (object[])proxy.AS_GetParams("CARGOS", ref OwnerData));
            Params = DBNull.Value;
            proxy.AS_GetRecords("CARGOS", -1, out LiRegistros, 0, "SELECT", ref Params, ref OwnerData);
            Assert.Equal("SELECT", OwnerData);
            // The DBNull.Value passed as Params is expected to be stored as {""}.
            Assert.Equal(new object[] { "" }, (object[])proxy.AS_GetParams("CARGOS", ref OwnerData));
        }

        [Fact]
        public void ApplyUpdatesAndReadThemBack()
        {
            Midas.IAppServer proxy = Conecta(g_Servidor);
            int LiErrores, LiAntes, LiDespues;
            object Params = DBNull.Value, OwnerData = null;
            proxy.AS_GetRecords("EMPLEADOS", -1, out LiAntes, 0, "", ref Params, ref OwnerData);
            // The server returns null; through the proxy this is expected to arrive as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, proxy.AS_ApplyUpdates("EMPLEADOS", new object[] { new object[] { 90, "EVA RUIZ" } }, 0, out LiErrores, ref OwnerData));
            Assert.Equal(0, LiErrores);
            object[] lstRegistros = (object[])proxy.AS_GetRecords("EMPLEADOS", -1, out LiDespues, 0, "", ref Params, ref OwnerData);
            Assert.Equal(LiAntes + 1, LiDespues);
            // The server appends deltas at the end of the list, so the new row is at index
            // LiDespues - 1.
            Assert.Equal(new object[] { 90, "EVA RUIZ" }, (object[])lstRegistros[LiDespues - 1]);
            // a delta that timed out is not sent again
            Task tarea = Retrasa(proxy);
            // The 1 s timeout expires while Retrasa holds the lock for 3 s. The server then adds
            // the row once the lock is freed.
            Assert.Throws<COMException>(() => proxy.AS_ApplyUpdates("EMPLEADOS", new object[] { new object[] { 91, "OLGA DIAZ" } }, 0, out LiErrores, ref OwnerData));
            tarea.Wait();
            proxy.AS_GetRecords("EMPLEADOS", -1, out LiAntes, 0, "", ref Params, ref OwnerData);
            // LiAntes now holds the final count, which is exactly one row more than before the
            // timed-out call.
            Assert.Equal(LiDespues + 1, LiAntes);
        }

        [Fact]
        public void ProviderNamesParamsDataRowAndExecute()
        {
            Midas.IAppServer proxy = Conecta(g_Servidor);
            object Params = new object[] { "A", 1 }, OwnerData = null;
            Assert.Equal("EMPLEADOS,CARGOS", proxy.AS_GetProviderNames());
            // DBNull.Value as Data is expected back as {""}, the same mapping seen for Params.
            Assert.Equal(new object[] { "" }, (object[])proxy.AS_DataRequest("CARGOS", DBNull.Value));
            Assert.Equal(new object[] { "X", 2 }, (object[])proxy.AS_DataRequest("CARGOS", new object[] { "X", 2 }));
            // The server matches Row against each row's first column, so 2 finds the LUIS GOMEZ
            // row.
            Assert.Equal(new object[] { 2, "LUIS GOMEZ" }, (object[])proxy.AS_RowRequest("EMPLEADOS", 2, 0, ref OwnerData));
            proxy.AS_Execute("CARGOS", "BORRAR", ref Params, ref OwnerData);
            // AS_Execute returns {CommandText, Params} in OwnerData and stores Params as the
            // provider's parameters.
            Assert.Equal("BORRAR", ((object[])OwnerData)[0]);
            Assert.Equal(new object[] { "A", 1 }, (object[])((object[])OwnerData)[1]);
            Assert.Equal(new object[] { "A", 1 }, (object[])proxy.AS_GetParams("CARGOS", ref OwnerData));
        }

        [Fact]
        public void GenericExitsPathsRmtCompanyAndSql()
        {
            IAppServerFacade proxy = Conecta(g_Servidor);
            object lstSalida;
            string pStError;
            proxy.AsignaEmpresa(new object[] { "EMP01" });
            proxy.ActualizarSalidas("NM001");
            // The server returns the input's length, so the result 1 shows that DBNull.Value
            // arrived as a one-element array. Its join gives the trailing "".
            Assert.Equal(1, proxy.Generic(DBNull.Value, out lstSalida));
            Assert.Equal(new object[] { "ADMIN", "EMP01", "NM001", "" }, (object[])lstSalida);
            proxy.BuscarPathProgramaArreglo(new object[] { "NM001" }, "-p", "A", "ADMIN", out lstSalida);
            // The server builds each path as company/program.exe followed by the parameters, user
            // type and user code.
            Assert.Equal(new object[] { "EMP01/NM001.exe -p A ADMIN" }, (object[])lstSalida);
            Assert.Equal(2, proxy.GenerarRMT(new object[] { "2026", "12" }));
            // The server upper-cases the SQL and takes the word after FROM, so "select * from
            // cargos" reads the CARGOS provider.
            Assert.Equal(0, proxy.EjecutarSQL(new object[] { "select * from cargos" }, out lstSalida, out pStError));
            Assert.Equal(new object[] { "GER", "GERENTE" }, (object[])((object[])lstSalida)[0]);
            // Empty SQL returns 1 with the error text rather than a fault.
            Assert.Equal(1, proxy.EjecutarSQL(new object[] { "" }, out lstSalida, out pStError));
            Assert.Equal("El texto SQL esta vacio", pStError);
            Task tarea = Retrasa(proxy);
            Assert.Throws<COMException>(() => proxy.EjecutarSQL(new object[] { "select * from cargos" }, out lstSalida, out pStError));
            tarea.Wait();
        }

        [Fact]
        public void LostSessionLogsInAgainAndDisposeAbortsFaultedChannel()
        {
            // A host on its own port, so aborting it does not disturb the shared host the other
            // tests use.
            string pStServidor = PuertoLibre();
            ServiceHost host = Abrir(pStServidor);
            AppServerProxy proxy = Conecta(pStServidor);
            int LiRegistros;
            object Params = DBNull.Value, OwnerData = null;
            host.Abort();
            host = Abrir(pStServidor);
            // The abort and reopen dropped the server session and its login. The test expects the
            // proxy to log in again, and the read to return CARGOS's single row, since the static
            // tables survive the restart.
            proxy.AS_GetRecords("CARGOS", -1, out LiRegistros, 0, "", ref Params, ref OwnerData);
            Assert.Equal(1, LiRegistros);
            host.Abort();
            host = Abrir(pStServidor);
            Assert.Throws<COMException>(() => proxy.AS_Execute("CARGOS", "", ref Params, ref OwnerData));
            // Mono's client channel never faults by itself: fault it as WCF does when a session breaks
            IClientChannel canal = (IClientChannel)typeof(AppServerProxy).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(proxy);
            RealProxy real = RemotingServices.GetRealProxy(canal);
            // The object behind the transparent proxy keeps the actual channel in a private
            // "channel" field. Invoking CommunicationObject.Fault on it moves the channel to
            // Faulted.
            typeof(CommunicationObject).GetMethod("Fault", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(real.GetType().GetField("channel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(real), null);
            Assert.Equal(CommunicationState.Faulted, canal.State);
            proxy.Dispose();
            // A faulted WCF channel cannot be closed normally, but Abort brings it to Closed,
            // which is the state Dispose is expected to leave.
            Assert.Equal(CommunicationState.Closed, canal.State);
            // Releases the port of this test's own host.
            host.Abort();
        }
    }
}
