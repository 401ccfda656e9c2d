// Stand-in for the Kactus application server: answers each IKBpReconWCF call from what it receives,
// keeping the providers' rows in memory, so that KBpRecon can run here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KBpReconBD.ServiceReference;

namespace KactusServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class KBpReconService : IKBpReconWCF
    {
        static readonly Dictionary<string, List<object>> Tables = new Dictionary<string, List<object>>();
        string user;
        string company;

        static string Show(object value) =>
            value is object[] items ? "[" + string.Join(", ", items.Select(Show)) + "]" : value?.ToString() ?? "null";

        void Call(string operation, params object[] args)
        {
            Console.WriteLine(operation + "(" + string.Join(", ", args.Select(Show)) + ")");
            if (user == null && operation != "ProgramLogin" && operation != "BuscarFechaServidor")
                throw new FaultException("Sesión no iniciada");
        }

        static List<object> Table(string provider)
        {
            if (!Tables.TryGetValue(provider, out var rows))
                throw new FaultException("Proveedor desconocido: " + provider);
            return rows;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Call("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            lock (Tables)
            {
                if (!Tables.ContainsKey(ProviderName))
                    Tables[ProviderName] = new List<object>();
                Tables[ProviderName].AddRange((object[])Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Call("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            object[] rows;
            lock (Tables)
                rows = Table(ProviderName).ToArray();
            if (Count > 0)
                rows = rows.Take(Count).ToArray();
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Call("AS_DataRequest", ProviderName, Data);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Call("AS_GetProviderNames");
            lock (Tables)
                return string.Join(",", Tables.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Call("AS_GetParams", ProviderName, OwnerData);
            lock (Tables)
                return new object[] { ProviderName, Table(ProviderName).Count };
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Call("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Call("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            OwnerData = CommandText;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("ProgramLogin", (object)pDataIN);
            pDataOUT = null;
            pStError = string.IsNullOrEmpty(pDataIN[0] as string) ? "Usuario vacío"
                : pDataIN.Length < 2 || string.IsNullOrEmpty(pDataIN[1] as string) ? "Contraseña vacía" : "";
            if (pStError != "")
                return 1;
            user = (string)pDataIN[0];
            pDataOUT = new object[] { user };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Call("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Call("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Call("ActualizarSalidas", pStCodProg);
            Console.WriteLine("Salida de " + pStCodProg + ": usuario " + user + ", empresa " + company);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Call("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(program => (object)(pStTipUsua + "/" + pStCodUsua + "/" + program)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Call("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Call("AsignaEmpresa", (object)pDataIN);
            company = pDataIN[0]?.ToString();
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("EjecutarSQL", (object)pDataIN);
            string statement = pDataIN[0] as string;
            pDataOUT = null;
            pStError = string.IsNullOrEmpty(statement) ? "Sentencia vacía" : "";
            if (pStError != "")
                return 1;
            pDataOUT = new object[] { statement };
            return 0;
        }
    }
}
