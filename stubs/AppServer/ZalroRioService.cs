// Stand-in for the application server's session object: each answer is built from the call's own
// input, with no database behind it.
namespace RenleTec
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using RenleTec.ServiceReference;

    public class ZalroRioService : IZalroRioWCF
    {
        private readonly List<string> providerNames = new List<string>();
        private bool loggedIn;

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (string.IsNullOrEmpty(Convert.ToString(pDataIN[0])) || string.IsNullOrEmpty(Convert.ToString(pDataIN[1])))
            {
                pDataOUT = null;
                pStError = "Usuario o clave vacios";
                return 1;
            }
            this.loggedIn = true;
            pDataOUT = new object[] { pDataIN[0] };
            pStError = "";
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            this.Check(null);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pStError = "";
            return this.Generic(pDataIN, out pDataOUT);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            this.Check(null);
            pDataOUT = pArrPrograma.Select(entry => (object)(pStCodUsua + "/" + entry)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            this.Check(null);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            this.Check(null);
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            this.Check(null);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            this.Check(ProviderName);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            this.Check(ProviderName);
            RecsOut = Params.Length;
            return new object[] { ProviderName, CommandText, Params };
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            this.Check(ProviderName);
            ErrorCount = 0;
            return null;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            this.Check(ProviderName);
            return Data;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            this.Check(ProviderName);
            return Row;
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            this.Check(ProviderName);
            return ProviderName;
        }

        public object AS_GetProviderNames()
        {
            // The contract gives this operation no known type, so the names travel as one string.
            this.Check(null);
            return string.Join(",", this.providerNames);
        }

        /// <summary>
        /// Every call but the login and the server date needs a logged-in session; the provider
        /// calls also record the provider name they use.
        /// </summary>
        private void Check(string providerName)
        {
            if (!this.loggedIn)
            {
                throw new FaultException("Sesion no iniciada");
            }
            if (providerName != null && !this.providerNames.Contains(providerName))
            {
                this.providerNames.Add(providerName);
            }
        }
    }
}
