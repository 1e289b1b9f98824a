// Does the part of a program that calls KNmEmposBD (over COM on Windows).
// Arguments: host, port, user, password, company.
using System;
using KNmEmposBD;

namespace Ejemplo
{
    public class Program
    {
        /// <summary>
        /// Calls run in a fixed order on the one KNmEmpos object: Set_Appserver, then ProgramLogin,
        /// then the other calls, and Dispose last. args is indexed without a length check, so fewer
        /// than five arguments end in IndexOutOfRangeException: args[0] to args[3] are read before
        /// the login and args[4] after it.
        /// </summary>
        public static void Main(string[] args)
        {
            KNmEmpos emp = new KNmEmpos();
            emp.Set_Appserver(args[0], args[1]);
            object lDatos;
            string lError;
            int lRsp = emp.ProgramLogin(new object[] { args[2], args[3] }, out lDatos, out lError);
            Console.WriteLine("ProgramLogin: " + lRsp);
            // A result of 0 is handled as a refused login: lError is printed and emp is disposed
            // here too, as it is at the end of the normal path.
            if (lRsp == 0)
            {
                Console.WriteLine("Error: " + lError);
                emp.Dispose();
                return;
            }
            Console.WriteLine("Usuario: " + Texto(lDatos));

            emp.AsignaEmpresa(new object[] { args[4] });
            Console.WriteLine("AsignaEmpresa: " + args[4]);
            Console.WriteLine("BuscarFechaServidor: " + emp.BuscarFechaServidor());
            lRsp = emp.Generic(new object[] { "consulta", 7 }, out lDatos);
            Console.WriteLine("Generic: " + lRsp + " " + Texto(lDatos));
            // args[2], the login user, is passed again as the user code for the path lookup, and
            // lDatos is reused as the out array.
            emp.BuscarPathProgramaArreglo(new object[] { "NOMINA", "CONTAB" }, "-p", "ADM", args[2], out lDatos);
            Console.WriteLine("BuscarPathProgramaArreglo: " + Texto(lDatos));
            Console.WriteLine("GenerarRMT: " + emp.GenerarRMT(new object[] { "RMT", "2026", "12" }));
            lRsp = emp.EjecutarSQL(new object[] { "SELECT * FROM empleados" }, out lDatos, out lError);
            Console.WriteLine("EjecutarSQL: " + lRsp + " " + Texto(lDatos) + " " + lError);

            // lOwner and lParams go by ref, so AS_ApplyUpdates and AS_GetRecords may replace them,
            // and both calls share the same lOwner.
            int lErrores, lRegistros;
            object lOwner = null;
            object lParams = DBNull.Value;
            emp.AS_ApplyUpdates("Empleados", "empleado de " + args[2], 0, out lErrores, ref lOwner);
            Console.WriteLine("AS_ApplyUpdates: " + lErrores + " error(es)");
            // A Count of -1 is passed with an empty CommandText; the number of records comes back
            // in lRegistros and the records as the return value.
            object lRegs = emp.AS_GetRecords("Empleados", -1, out lRegistros, 0, "", ref lParams, ref lOwner);
            Console.WriteLine("AS_GetRecords: " + lRegistros + " registro(s): " + lRegs);
            Console.WriteLine("AS_GetProviderNames: " + emp.AS_GetProviderNames());
            emp.ActualizarSalidas("NOMINA");
            Console.WriteLine("ActualizarSalidas: NOMINA");
            emp.Dispose();
        }

        /// <summary>
        /// Shows an object[] as its items joined with ", " inside braces, so { "ana", 7 } gives
        /// "{ana, 7}". Any other value goes through Convert.ToString, so null prints as an empty
        /// string.
        /// </summary>
        private static string Texto(object pDatos)
        {
            object[] lDatos = pDatos as object[];
            return lDatos == null ? Convert.ToString(pDatos) : "{" + string.Join(", ", lDatos) + "}";
        }
    }
}
