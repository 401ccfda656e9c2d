// Does the part of the Delphi MIDAS client that loads KBpReconBD.KBpRecon through COM:
// dotnet run --project examples/KBpReconClient -- HOST PORT USER PASSWORD PROVIDER [VALUE …]
using System;
using System.Linq;
using System.Runtime.InteropServices;
using KBpReconBD;

// Each run creates its own KBpRecon. It is disposed only when the run succeeds.
var recon = new KBpRecon();
try
{
    recon.Set_Appserver(args[0], args[1]);
    // A result of 1 means the server refused the login, and error holds its reason.
    if (recon.ProgramLogin(new object[] { args[2], args[3] }, out _, out string error) == 1)
    {
        Console.WriteLine(error);
        return 1;
    }
    Console.WriteLine("Fecha del servidor: " + recon.BuscarFechaServidor());

    Midas.IAppServer appServer = recon;
    object ownerData = null;
    if (args.Length > 5)
        appServer.AS_ApplyUpdates(args[4], new object[] { args.Skip(5).ToArray<object>() }, 0, out _, ref ownerData);

    object parameters = DBNull.Value;
    // A count of -1 asks for every row. The number that came back is written to count.
    var rows = (object[])appServer.AS_GetRecords(args[4], -1, out int count, 0, "", ref parameters, ref ownerData);
    Console.WriteLine(count + " registros en " + args[4]);
    foreach (object[] row in rows)
        Console.WriteLine(string.Join(" | ", row));
    recon.Dispose();
    return 0;
}
catch (COMException e)
{
    Console.WriteLine(e.Message);
    return 1;
}
