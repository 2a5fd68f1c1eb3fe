// Starts the game around the plug-in and takes a player's commands from standard input, one a
// line. The first argument is the folder of the plug-in's config file.
using System;
using Example;

Host host = new Host(args.Length > 0 ? args[0] : ".");
System.Console.WriteLine("Game started; commands are listed in the README.");
string line;
while ((line = System.Console.ReadLine()) != null)
{
    // Piped input is echoed, so the output reads as a session.
    if (System.Console.IsInputRedirected && line.Trim().Length > 0) System.Console.WriteLine("> " + line);
    try { host.Run(line); }
    catch (Exception e) when (e is ArgumentException || e is FormatException)
    {
        System.Console.WriteLine("error: " + e.Message);
    }
}
