// Stand-in for the game server: serves the hub DrillHub on 127.0.0.1 at the port of the build configuration (or the first argument) until Ctrl+C.
using System;
using System.Threading;

namespace WestServer
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : GameServer.ConfiguredPort();
			GameServer server = new GameServer(port);
			server.Start();
			Console.WriteLine("Game server stand-in listening on 127.0.0.1:" + port + ". Ctrl+C stops it.");
			ManualResetEvent stop = new ManualResetEvent(false);
			Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs e)
			{
				e.Cancel = true;
				stop.Set();
			};
			stop.WaitOne();
			server.Stop();
		}
	}
}
