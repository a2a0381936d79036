// Stand-in for the renderer program that draws the dark and glass effects over a window.
// It draws nothing: it checks the start arguments and the commands of WindowTop.Logic.Renderer,
// answers "ok" or "error ...", and exits when its input ends or when its parent process is gone.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;

static class Program
{
    // The value kinds of each effect's options and each command, one letter a value:
    // b bool, i int, d double.
    static readonly Dictionary<string, string> effects = new Dictionary<string, string> {
        { "dark", "bbb" }, { "glass", "bbddddib" }
    };
    static readonly Dictionary<string, string> commands = new Dictionary<string, string> {
        { "blur", "i" }, { "brightness", "d" }, { "opacity", "d" }, { "darkbackground", "b" }, { "images", "d" }, { "texts", "d" }
    };

    // Arguments: parent process id, window handle, effect, the effect's options.
    static int Main(string[] args)
    {
        if (args.Length < 3 || !int.TryParse(args[0], out int parentId) || !long.TryParse(args[1], out _)
            || !effects.TryGetValue(args[2], out string kinds) || !IsValid(kinds, args.Skip(3).ToArray())) {
            Console.WriteLine("error malformed arguments");
            return 1;
        }
        Process parent;
        try {
            parent = Process.GetProcessById(parentId);
        } catch (ArgumentException) {
            Console.WriteLine("error the parent process is gone");
            return 1;
        }
        // Polled, since Mono's WaitForExit doesn't wait for a process that isn't its child.
        new Thread(() => {
            while (!parent.HasExited) {
                Thread.Sleep(1000);
            }
            Environment.Exit(0);
        }) { IsBackground = true }.Start();

        Console.WriteLine("ok");
        string line;
        while ((line = Console.ReadLine()) != null) {
            string[] parts = line.Split(' ');
            bool valid = commands.TryGetValue(parts[0], out kinds) && IsValid(kinds, parts.Skip(1).ToArray());
            Console.WriteLine(valid ? "ok" : "error malformed command: " + line);
        }
        return 0;
    }

    // A level must be a finite number.
    static bool IsValid(string kinds, string[] values)
    {
        return kinds.Length == values.Length && kinds.Zip(values, (kind, value) =>
            kind == 'b' ? bool.TryParse(value, out _)
            : kind == 'i' ? int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out _)
            : double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double level)
                && !double.IsNaN(level) && !double.IsInfinity(level)).All(ok => ok);
    }
}
