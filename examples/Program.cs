/*
 * Entry point that picks one example by the first command-line argument and awaits its Run method.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Examples;

/// <summary>
/// Runs one part's short example: dotnet run --project examples -- &lt;part&gt;
/// </summary>
public static class Program
{
    /// <summary>
    /// Keys are the part names accepted on the command line; each maps to a method returning Task
    /// that runs one example.
    /// </summary>
    private static readonly Dictionary<string, Func<Task>> Examples = new()
    {
        ["jobs"] = JobsExample.Run,
        ["async"] = AsyncExample.Run,
        ["auth"] = AuthExample.Run,
        ["json"] = JsonExample.Run,
        ["coreutils"] = CoreUtilsExample.Run,
        ["addressable"] = AddressableExample.Run,
        ["asyncoperations"] = AsyncOperationsExample.Run,
        ["storage"] = StorageExample.Run,
        ["download"] = Elrenex.Core.Download.TestDownload.RunAllTests,
    };

    public static async Task<int> Main(string[] args)
    {
        // With no argument or an unknown name it prints the accepted names joined by | and exits
        // with code 1; extra arguments are ignored.
        if (args.Length == 0 || !Examples.TryGetValue(args[0], out var example))
        {
            Console.WriteLine("Usage: dotnet run --project examples -- <" + string.Join("|", Examples.Keys) + ">");
            return 1;
        }
        // An exception from the example is not caught here, so it ends the program.
        await example();
        return 0;
    }
}
