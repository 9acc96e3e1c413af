using System;
using System.IO;

// The start: builds the boot scene on the engine stand-in, then reads one typed command a line.
public static class Program
{
	public static int Main(string[] args)
	{
		string data = null, web = null, scene = null;
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			if (args[i] == "--data") data = args[i + 1];
			else if (args[i] == "--web") web = args[i + 1];
			else if (args[i] == "--scene") scene = args[i + 1];
		}
		Host.Boot(data, web, scene);
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			if (!Host.Command(line))
				break;
		}
		Host.Shutdown();
		return 0;
	}
}
