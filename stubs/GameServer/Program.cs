// Stand-in for the game's backend: starts the ServerLink service (TCP) and the relay (UDP) in one process.
using System;

public static class Program
{
    // A setting is read from "--name value" on the command line, else from GAMESERVER_NAME in the environment.
    static string Setting(string[] args, string name, string fallback)
    {
        int i = Array.IndexOf(args, "--" + name);
        if (i >= 0 && i + 1 < args.Length)
        {
            return args[i + 1];
        }
        return Environment.GetEnvironmentVariable("GAMESERVER_" + name.ToUpperInvariant().Replace('-', '_')) ?? fallback;
    }

    public static void Main(string[] args)
    {
        if (Array.IndexOf(args, "--help") >= 0)
        {
            Console.WriteLine("GameServer [--link-port 22992] [--relay-port 8900] [--address 127.0.0.1[:PORT]] [--min-version 0]"
                + " [--relay-key sharedkey] [--fame-id fame] [--data FILE]  (or env GAMESERVER_LINK_PORT, ...)");
            return;
        }

        var relay = new Relay(int.Parse(Setting(args, "relay-port", "8900")), Setting(args, "relay-key", "sharedkey"));
        relay.Start();

        // The relay handed out to clients: the address with this relay's port, unless it names its own port.
        string address = Setting(args, "address", "127.0.0.1");
        string relayServer = address.Contains(':') ? address : address + ":" + relay.Port;

        var link = new LinkService(int.Parse(Setting(args, "link-port", "22992")), relayServer, Setting(args, "min-version", "0"),
            Setting(args, "fame-id", "fame"), Setting(args, "data", null));
        link.Start();
        Console.WriteLine("ServerLink listening on TCP " + link.Port + ", handing out relay " + relayServer);

        relay.Run();
    }
}
