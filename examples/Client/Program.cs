// Plays the COM client: where COM would create the class by its ProgId, this creates it directly.
using System;
using DrdocBridge;

namespace Client
{
	class Program
	{
		/// <summary>
		/// Arguments: HOST PORT USER PASSWORD. A refused login ends the run after its error text.
		/// </summary>
		static void Main(string[] args)
		{
			using (DrdocClient cliente = new DrdocClient())
			{
				cliente.Set_Appserver(args[0], args[1]);
				int resultado = cliente.ProgramLogin(new object[] { args[2], args[3] }, out object datos, out string error);
				Console.WriteLine("ProgramLogin: " + resultado + " " + error);
				if (resultado == 1)
				{
					return;
				}
				Console.WriteLine("BuscarFechaServidor: " + cliente.BuscarFechaServidor());
				Console.WriteLine("AS_GetProviderNames: " + cliente.AS_GetProviderNames());
			}
		}
	}
}
