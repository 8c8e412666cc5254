// The CAD host's part of the example: opens the drawing named on the command line in the host
// stand-in and runs the plug-in's command named after it, as the host runs a typed command.
using System;

internal static class Host
{
    [STAThread]
    static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: Host.exe DRAWING.xml reky|rekynodes|rekylines|kaal|maal");
            return 2;
        }
        Drawing.Open(args[0]);
        switch (args[1])
        {
            case "reky": Module1.FentaNex_reky_command(); break;
            case "rekynodes": Module1.FentaNex_rekynodes_command(); break;
            case "rekylines": Module1.FentaNex_rekylines_command(); break;
            case "kaal": Module1.FentaNex_kaal_command(); break;
            case "maal": Module1.FentaNex_maal_command(); break;
            default: Console.Error.WriteLine("unknown command: " + args[1]); return 2;
        }
        return 0;
    }
}
