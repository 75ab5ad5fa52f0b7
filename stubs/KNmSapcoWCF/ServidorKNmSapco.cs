// Stand-in for the Kactus application server's IKNmSapcoWCF service, which is not to be had here.
// Plain behaviour, each result computed from the call's input, so that KNmSapcoBD can be run and tested.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using KactusDiscovery;
using KNmSapcoBD.ServiceReference;

namespace KNmSapcoWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class ServidorKNmSapco : IKNmSapcoWCF
    {
        public static readonly List<string> Salidas = new List<string>();
        private static readonly Dictionary<string, List<object>> Registros = new Dictionary<string, List<object>>();
        private static readonly Dictionary<string, object> Parametros = new Dictionary<string, object>();
        private string usuario;
        private string empresa;

        public static void Main(string[] args)
        {
            var direccion = args.Length > 0 ? args[0] : "net.tcp://localhost:8523/KNmSapco";
            Abrir(direccion);
            Console.WriteLine("Servidor KNmSapcoWCF en " + direccion);
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Abrir(string direccion)
        {
            var host = new ServiceHost(typeof(ServidorKNmSapco));
            KnownTypesBehavior.Apply(host.AddServiceEndpoint(typeof(IKNmSapcoWCF), new NetTcpBinding(SecurityMode.None), direccion));
            var debug = host.Description.Behaviors.Find<ServiceDebugBehavior>();
            if (debug == null)
            {
                host.Description.Behaviors.Add(debug = new ServiceDebugBehavior());
            }
            debug.IncludeExceptionDetailInFaults = true;
            host.Open();
            return host;
        }

        private void Sesion()
        {
            if (usuario == null)
            {
                throw new FaultException("Sesion no iniciada: llame primero a ProgramLogin");
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            var user = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            if (user == "")
            {
                pDataOUT = new object[0];
                pStError = "Falta el usuario";
                return 1;
            }
            usuario = user;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion();
            lock (Salidas)
            {
                Salidas.Add(usuario + ":" + pStCodProg);
            }
            Console.WriteLine("ActualizarSalidas " + usuario + ":" + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pArrPrograma.Select(codigo => (object)(codigo + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Sesion();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Sesion();
            var sentencia = pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            if (sentencia == "")
            {
                pDataOUT = new object[0];
                pStError = "Falta la sentencia SQL";
                return 1;
            }
            pDataOUT = new object[] { usuario, empresa, sentencia };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Sesion();
            lock (Registros)
            {
                if (!Registros.ContainsKey(ProviderName))
                {
                    Registros[ProviderName] = new List<object>();
                }
                Registros[ProviderName].AddRange((object[])Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Sesion();
            lock (Registros)
            {
                if (!Registros.TryGetValue(ProviderName, out var registros))
                {
                    throw new FaultException("Proveedor desconocido: " + ProviderName);
                }
                var resultado = (Count >= 0 ? registros.Take(Count) : registros).ToArray();
                RecsOut = resultado.Length;
                return resultado;
            }
        }

        public object AS_GetProviderNames()
        {
            Sesion();
            lock (Registros)
            {
                return string.Join(",", Registros.Keys);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Sesion();
            lock (Parametros)
            {
                Parametros[ProviderName] = Params;
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Sesion();
            lock (Parametros)
            {
                return Parametros.TryGetValue(ProviderName, out var parametros) ? parametros : null;
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Sesion();
            return Row;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Sesion();
            return Data;
        }
    }
}
