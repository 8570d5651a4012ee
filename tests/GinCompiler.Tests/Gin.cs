/*
 * Compiles sources in the test process through CompilerUnit.Compiler and runs executables or the
 * command-line compiler as mono child processes. Compile sets the shared static CommonUnit.Options
 * before each compile, so the assembly attribute below turns off parallel test runs. Start
 * collects the exit code and the combined stdout and stderr text, and Lines builds expected text
 * in the same line-feed form.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using CommonUnit;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Компиляция через CompilerUnit.Compiler, как её вызывают RunCompiler и IDE, и запуск результата в mono
static class Gin
{
    /// <summary>
    /// Folder of the compiler assembly, where GinCompiler.exe and the Examples folder are looked
    /// up.
    /// </summary>
    public static readonly string AppDir = Path.GetDirectoryName(typeof(CompilerUnit.Compiler).Assembly.Location);

    /// <summary>
    /// Module initialisation runs once, before any test compiles.
    /// </summary>
    static Gin()
    {
        GinCompiler.GinCompiler.InitializeModules();
    }

    public class Result
    {
        public bool Ok;
        /// <summary>
        /// Read back from Options.OutFile after compiling, so a library build reports its .dll
        /// here.
        /// </summary>
        public string Exe;
        public List<MessageInfo> Messages = new List<MessageInfo>();

        public string Errors
        {
            get { return string.Join("\n", Messages.Where(m => m.MType == MessageType.Error).Select(m => m.Text)); }
        }
    }

    public static string NewDir()
    {
        // Each call makes a new unique folder under the temp path; nothing removes it.
        string dir = Path.Combine(Path.GetTempPath(), "gin-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    public static Result Compile(string source, string dir = null, string name = "prog.pas", Action<CompilerOptions> options = null)
    {
        string file = Path.Combine(dir ?? NewDir(), name);
        File.WriteAllText(file, source);
        // Fresh options on every call keep settings from an earlier test out; the callback runs
        // after the defaults, so it can override them.
        CommonUnit.CommonUnit.Options = new CompilerOptions();
        CommonUnit.CommonUnit.Options.SourceFile = file;
        CommonUnit.CommonUnit.Options.OutFile = Path.ChangeExtension(file, ".exe");
        if (options != null)
            options(CommonUnit.CommonUnit.Options);
        Result r = new Result();
        r.Ok = new CompilerUnit.Compiler().Compile(m => r.Messages.Add(m));
        r.Exe = CommonUnit.CommonUnit.Options.OutFile;
        return r;
    }

    public static string CompileAndRun(string source)
    {
        Result r = Compile(source);
        Assert.True(r.Ok, r.Errors);
        return Run(r.Exe);
    }

    public static string Run(string exe, string monoOptions = "")
    {
        // mono options go before the quoted executable path, and the program runs in its own
        // folder, so relative paths resolve there.
        return Start(monoOptions + " \"" + exe + "\"", Path.GetDirectoryName(exe)).Item2;
    }

    // RunCompiler в своём процессе
    public static Tuple<int, string> RunCompiler(string args, string dir)
    {
        return Start("\"" + Path.Combine(AppDir, "GinCompiler.exe") + "\" " + args, dir);
    }

    static Tuple<int, string> Start(string args, string dir)
    {
        ProcessStartInfo info = new ProcessStartInfo("mono", args);
        info.WorkingDirectory = dir;
        info.UseShellExecute = false;
        info.RedirectStandardInput = true;
        info.RedirectStandardOutput = true;
        info.RedirectStandardError = true;
        using (Process p = Process.Start(info))
        {
            // Closing stdin at once gives a program that reads the console end of input instead of
            // waiting.
            p.StandardInput.Close();
            // stderr is drained asynchronously while stdout is read, so neither pipe can fill and
            // stall the child; output waits up to 60 seconds.
            var error = p.StandardError.ReadToEndAsync();
            string output = p.StandardOutput.ReadToEnd();
            Assert.True(p.WaitForExit(60000), "не завершился: mono " + args);
            // stdout comes first, then stderr; CRLF becomes LF and trailing whitespace is trimmed,
            // so a one-line output compares equal to its bare text.
            return Tuple.Create(p.ExitCode, (output + error.Result).Replace("\r\n", "\n").TrimEnd());
        }
    }

    public static string Lines(params object[] lines)
    {
        return string.Join("\n", lines);
    }
}
