// Plays the COM client: Example SERVER SERVICE USER PASSWORD, for example Example localhost:8090 KNmSapcnWCF ADMIN KACTUS
using System;
using AppServerClient;

class Program
{
    static int Main(string[] args)
    {
        AppServerProxy proxy = new AppServerProxy();
        object lstSalida;
        string pStError;
        // args[0] is the server as host or host:port, and args[1] is the service name. With fewer
        // than four arguments, indexing args throws IndexOutOfRangeException.
        proxy.Set_Appserver(args[0], args[1]);
        // A nonzero result means the login failed, with the server's text in pStError, and the
        // program exits with 1.
        if (proxy.ProgramLogin(new object[] { args[2], args[3] }, out lstSalida, out pStError) != 0)
        {
            Console.WriteLine("Error: " + pStError);
            return 1;
        }
        Console.WriteLine("Fecha del servidor: " + proxy.BuscarFechaServidor());
        string pStProveedores = (string)proxy.AS_GetProviderNames();
        Console.WriteLine("Proveedores: " + pStProveedores);
        int LiRegistros;
        object Params = DBNull.Value, OwnerData = null;
        // Reads the first provider in the comma-separated list. Count -1 is what
        // KNmSapcnWCF.Servicio treats as every row, and each record is itself an object[] row.
        object[] lstRegistros = (object[])proxy.AS_GetRecords(pStProveedores.Split(',')[0], -1, out LiRegistros, 0, null, ref Params, ref OwnerData);
        Console.WriteLine(LiRegistros + " registros de " + pStProveedores.Split(',')[0] + ":");
        foreach (object[] lstFila in lstRegistros)
            Console.WriteLine("  " + string.Join(" | ", lstFila));
        proxy.Dispose();
        return 0;
    }
}
