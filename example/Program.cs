namespace RenleTec
{
    using System;

    /// <summary>
    /// Does what the COM caller does: dotnet run --project example -- HOST PORT USER PASSWORD
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // There is no COM here: the class is created directly, as its ProgId would create it.
            var server = new ZalroRio();
            server.Set_Appserver(args[0], args[1]);
            object dataOut;
            string error;
            int result = server.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: " + result + " " + error);
            if (result == 0)
            {
                Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
            }
            server.Dispose();
        }
    }
}
