// Stand-in for the Kactus application server (the WCF service IKNmSapcnWCF, namespace http://kactus), which can't be had here.
// It hosts IAppServerContract in a ServiceHost on net.tcp, one instance a session; its providers are tables in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using AppServerClient.ServiceReference;

namespace KNmSapcnWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Servicio : IAppServerContract
    {
        private static Dictionary<string, string> lstUsuarios = new Dictionary<string, string> { { "ADMIN", "KACTUS" }, { "NOMINA", "NOMINA1" } };
        private static Dictionary<string, List<object[]>> lstProveedores = new Dictionary<string, List<object[]>>
        {
            { "EMPLEADOS", new List<object[]> { new object[] { 1, "ANA PEREZ" }, new object[] { 2, "LUIS GOMEZ" } } },
            { "CARGOS", new List<object[]> { new object[] { "GER", "GERENTE" } } }
        };
        private static Dictionary<string, object> lstParametros = new Dictionary<string, object>();
        private String g_Usuario;
        private String g_Empresa = "";
        private List<String> g_Salidas = new List<String>();

        public static ServiceHost Abrir(string pStUri)
        {
            ServiceHost host = new ServiceHost(typeof(Servicio));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IAppServerContract), new NetTcpBinding(SecurityMode.Transport), pStUri);
            KactusDiscovery.TiposConocidos.Aplicar(endpoint);
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            string pStUri = args.Length > 0 ? args[0] : "net.tcp://localhost:8090/KNmSapcnWCF";
            Abrir(pStUri);
            Console.WriteLine("Servidor de aplicaciones (stand-in) en " + pStUri);
            Thread.Sleep(Timeout.Infinite);
        }

        private void Verifica()
        {
            if (g_Usuario == null)
                throw new FaultException("Debe ingresar al servidor de aplicaciones");
        }

        private List<object[]> Proveedor(string ProviderName)
        {
            List<object[]> lstFilas;
            Verifica();
            if (!lstProveedores.TryGetValue(ProviderName ?? "", out lstFilas))
                throw new FaultException("El proveedor " + ProviderName + " no existe");
            return lstFilas;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            List<object[]> lstFilas = Proveedor(ProviderName);
            lock (lstProveedores)
            {
                foreach (object[] lstFila in (object[])Delta)
                    lstFilas.Add(lstFila);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            List<object[]> lstFilas = Proveedor(ProviderName);
            object[] lstRegistros;
            lock (lstProveedores)
            {
                lstParametros[ProviderName] = Params;
                lstRegistros = lstFilas.Take(Count == -1 ? lstFilas.Count : Count).ToArray<object>();
            }
            RecsOut = lstRegistros.Length;
            OwnerData = CommandText;
            return lstRegistros;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Proveedor(ProviderName);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Verifica();
            return string.Join(",", lstProveedores.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            object lstParams;
            Proveedor(ProviderName);
            lock (lstProveedores)
                lstParametros.TryGetValue(ProviderName, out lstParams);
            return lstParams;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            List<object[]> lstFilas = Proveedor(ProviderName);
            lock (lstProveedores)
                return lstFilas.FirstOrDefault(lstFila => Equals(lstFila[0], Row));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Proveedor(ProviderName);
            lock (lstProveedores)
                lstParametros[ProviderName] = Params;
            OwnerData = new object[] { CommandText, Params };
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string pStClave;
            pDataOUT = null;
            pStError = "";
            if (pDataIN.Length < 2 || !lstUsuarios.TryGetValue(pDataIN[0] as string ?? "", out pStClave) || !Equals(pStClave, pDataIN[1]))
            {
                pStError = "Usuario o clave incorrectos";
                return 1;
            }
            g_Usuario = (string)pDataIN[0];
            pDataOUT = new object[] { g_Usuario, "Bienvenido, " + g_Usuario };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Verifica();
            pDataOUT = new object[] { g_Usuario, g_Empresa, string.Join(",", g_Salidas), string.Join(",", pDataIN) };
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Verifica();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Verifica();
            if (string.IsNullOrEmpty(pStCodProg))
                throw new FaultException("El codigo del programa esta vacio");
            g_Salidas.Add(pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Verifica();
            pDataOUT = pArrPrograma.Select(pStPrograma => (object)string.Format("{0}/{1}.exe {2} {3} {4}", g_Empresa, pStPrograma, pStParams, pStTipUsua, pStCodUsua)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Verifica();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Verifica();
            string pStEmpresa = pDataIN[0] as string;
            if (string.IsNullOrEmpty(pStEmpresa))
                throw new FaultException("La empresa esta vacia");
            g_Empresa = pStEmpresa;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Verifica();
            string pStSQL = pDataIN[0] as string;
            pDataOUT = null;
            pStError = "";
            if (string.IsNullOrEmpty(pStSQL))
            {
                pStError = "El texto SQL esta vacio";
                return 1;
            }
            string[] lstPalabras = pStSQL.ToUpper().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            int LiFrom = Array.IndexOf(lstPalabras, "FROM");
            List<object[]> lstFilas = Proveedor(LiFrom >= 0 && LiFrom + 1 < lstPalabras.Length ? lstPalabras[LiFrom + 1] : "");
            lock (lstProveedores)
                pDataOUT = lstFilas.ToArray<object>();
            return 0;
        }
    }
}
