// Stand-in for the remote application server, which can't be had here. It hosts IKNmEmposWCF on
// loopback so that KNmEmpos can run: each operation answers from its own arguments and from its
// session's state; the provider records live in memory, shared by all sessions.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Text;
using KNmEmposBD.ServiceReference;

namespace ServidorAplicacion
{
    // Mono's WCF sends a FaultException's message to the client only with IncludeExceptionDetailInFaults.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorSimulado : IKNmEmposWCF
    {
        private static readonly Dictionary<string, List<string>> Registros = new Dictionary<string, List<string>>();

        private string usuario;
        private string empresa = "";
        private int sentencias;

        /// <summary>
        /// Hosts the service at net.tcp://127.0.0.1:{puerto}/IKNmEmposWCF. Used by Main and by the tests.
        /// </summary>
        public static ServiceHost Abrir(int puerto)
        {
            ServiceHost host = new ServiceHost(typeof(ServidorSimulado));
            host.AddServiceEndpoint(typeof(IKNmEmposWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://127.0.0.1:" + puerto + "/IKNmEmposWCF");
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            ServiceHost host = Abrir(int.Parse(args[0]));
            Console.WriteLine("Servidor de aplicaciones escuchando en net.tcp://127.0.0.1:" + args[0] + "/IKNmEmposWCF");
            while (Console.ReadLine() != null) { }
            host.Close();
        }

        /// <summary>
        /// Prints the call and, but for ProgramLogin, refuses it on a session that has not logged in.
        /// </summary>
        private void Recibir(string operacion, bool requiereSesion = true)
        {
            Console.WriteLine("Llamada recibida: " + operacion);
            if (requiereSesion && usuario == null)
                throw new FaultException("Sesion no iniciada: llame primero a ProgramLogin");
        }

        private static string Texto(object valor)
        {
            byte[] bytes = valor as byte[];
            return bytes != null ? Encoding.UTF8.GetString(bytes) : Convert.ToString(valor);
        }

        private static List<string> DelProveedor(string proveedor)
        {
            List<string> lista;
            return Registros.TryGetValue(proveedor, out lista) ? lista : new List<string>();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Recibir("ProgramLogin", false);
            string lUsuario = pDataIN.Length > 0 ? Texto(pDataIN[0]) : "";
            string lClave = pDataIN.Length > 1 ? Texto(pDataIN[1]) : "";
            if (lUsuario == "" || lClave == "")
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave vacios";
                return 0;
            }
            usuario = lUsuario;
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 1;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Recibir("AsignaEmpresa");
            empresa = Texto(pDataIN[0]);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Recibir("Generic");
            pDataOUT = new object[] { usuario, empresa, string.Join(",", pDataIN) };
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Recibir("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Recibir("ActualizarSalidas " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Recibir("BuscarPathProgramaArreglo");
            pDataOUT = new object[pArrPrograma.Length];
            for (int i = 0; i < pArrPrograma.Length; i++)
                pDataOUT[i] = "/programas/" + pStTipUsua + "/" + pStCodUsua + "/" + Texto(pArrPrograma[i]) + ".exe " + pStParams;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Recibir("GenerarRMT");
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Recibir("EjecutarSQL");
            string lSentencia = pDataIN.Length > 0 ? Texto(pDataIN[0]).Trim() : "";
            if (lSentencia == "")
            {
                pDataOUT = new object[0];
                pStError = "Sentencia SQL vacia";
                return 0;
            }
            sentencias++;
            pDataOUT = new object[] { lSentencia, sentencias };
            pStError = "";
            return 1;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Recibir("AS_ApplyUpdates " + ProviderName);
            lock (Registros)
            {
                if (!Registros.ContainsKey(ProviderName))
                    Registros[ProviderName] = new List<string>();
                Registros[ProviderName].Add(Texto(Delta));
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Recibir("AS_GetRecords " + ProviderName);
            List<string> lista;
            lock (Registros)
                lista = new List<string>(DelProveedor(ProviderName));
            if (Count >= 0 && Count < lista.Count)
                lista.RemoveRange(Count, lista.Count - Count);
            RecsOut = lista.Count;
            OwnerData = Params.Length + " parametro(s): " + string.Join(",", Params);
            return string.Join("\n", lista);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Recibir("AS_DataRequest " + ProviderName);
            return ProviderName + ": " + Data.Length + " dato(s): " + string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            Recibir("AS_GetProviderNames");
            lock (Registros)
                return string.Join(",", Registros.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Recibir("AS_GetParams " + ProviderName);
            lock (Registros)
                return ProviderName + ": " + DelProveedor(ProviderName).Count + " registro(s)";
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Recibir("AS_RowRequest " + ProviderName);
            lock (Registros)
                return DelProveedor(ProviderName).Find(r => r.Contains(Texto(Row)));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Recibir("AS_Execute " + ProviderName);
            OwnerData = CommandText + " ejecutado en " + ProviderName + " con " + Texto(Params);
        }
    }
}
