// Stand-in for the maker's web service under http://www.remote-calc.example/icasp/ (see PaServer.cs).
// Usage: PaServer <port> <data folder>
using System;
using System.Threading;

namespace PaServerStub
{
	class Program
	{
		static void Main(string[] args)
		{
			if (args.Length != 2)
			{
				Console.WriteLine("Usage: PaServer <port> <data folder>");
				return;
			}
			PaServer server = new PaServer(args[1]);
			int nPort = server.Start(int.Parse(args[0]));
			Console.WriteLine("PaServer listening on 127.0.0.1:{0}, data folder {1}", nPort, args[1]);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
