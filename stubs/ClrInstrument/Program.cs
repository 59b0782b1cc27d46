// Stands in for the laser radar instrument (the CLR): the console program that starts it.
//   mono ClrInstrument.exe <port> [scene-file] [host-name]
// Serves the command port <port> and the reply/event port <port>+1 on 127.0.0.1 and announces
// itself to UDP 127.0.0.1:9999. Not part of the product.
using System;

namespace ClrInstrument
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int nPort;
			if (args.Length < 1 || !int.TryParse(args[0], out nPort) || nPort <= 0 || nPort >= 65535)
			{
				Console.Error.WriteLine("usage: ClrInstrument <port> [scene-file] [host-name]");
				return 2;
			}
			Scene scene = args.Length > 1 ? Scene.Load(args[1]) : new Scene();
			string strName = args.Length > 2 ? args[2] : "CLR-StandIn";
			new Instrument(nPort, scene, strName).Run();
			return 0;
		}
	}
}
