// Connects to HOST:PORT with NetworkClient, writes one line (the first argument after the port, or
// "Hello"), and prints the line that comes back.
using System;
using System.Net;

if (args.Length < 2)
{
    Console.WriteLine("usage: Example HOST PORT [LINE]");
    return 1;
}

using (var client = new NetworkClient())
{
    client.Connect(args[0], ushort.Parse(args[1]));
    client.Output.WriteLine(args.Length > 2 ? args[2] : "Hello");
    Console.WriteLine(client.Input.ReadLine().TrimEnd('\r', '\n'));
    client.Disconnect();
}
return 0;
