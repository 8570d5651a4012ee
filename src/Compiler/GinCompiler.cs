/*
 * Drives the compiler from the command line. Main first runs InitializeModules, which sets up the
 * runtime library and application units once. RunCompiler then turns each argument into a
 * lowercased switch key with an optional value in the static CmdLineDict and copies the recognised
 * switches into the shared CommonUnit.CommonUnit.Options. With /gui the editor window opens;
 * otherwise a Compiler runs against those options and reports each message through
 * WriteCompilerMessage. On normal completion RunCompiler ends the process with Environment.Exit
 * instead of returning, so the exit code constants are its real result.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Numerics;

using PABCSystem;
using static PABCSystem.PABCSystem;
using CompilerUnit;
using CompilerIDE;
using CommonUnit;
namespace GinCompiler
{
    [GinCompilerAttribute]
    public class GinCompiler
    {
        public const string LibSource = "LibSource";
        /// <summary>
        /// Process exit codes: 0 after a finished run, 2 after help is shown, 4 when compilation
        /// fails.
        /// </summary>
        public const int ERROR_SUCCESS = 0;
        public const int ERROR_BAD_PARAMETERS = 2;
        public const int ERROR_OTHER = 4;

        /// <summary>
        /// Switch name, lowercased, mapped to the text after its first colon, or "" when there is
        /// none; filled by RunCompiler.
        /// </summary>
        public static Dictionary<string, string> CmdLineDict;

        /// <summary>
        /// These arrays are assigned inside RunCompiler at the Split call that uses them, so each
        /// stays null until that switch or argument is processed.
        /// </summary>
        public static char[] ColonSeparators;
        public static char[] CommaSeparators;
        public static char[] ReferenceSeparators;
        public static char[] Win32ResSeparators;
        public static char[] ResourceSeparators;
        /// <summary>
        /// Guard set by InitializeModules so that a second call does nothing.
        /// </summary>
        public static bool IsInitialized;
        
        /// <summary>
        /// Win32 call that attaches a new console to the process; it returns nonzero on success and
        /// zero when the process already has one.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "AllocConsole", CharSet = CharSet.Ansi)]
        public static extern uint WINAPI_AllocConsole();

        /// <summary>
        /// Saves and restores the foreground colour so that only this one line is tinted.
        /// </summary>
        public static void ColorWriteln(string s, ConsoleColor cl)
        {
            ConsoleColor saved_color = Console.ForegroundColor;
            Console.ForegroundColor = cl;
            Writeln(s);
            Console.ForegroundColor = saved_color;
        }

        
        public static void PrintBanner()
        {
            ColorWriteln(Format("GinCompiler {0} (compiled with PABC.NET)", "0.6"), ConsoleColor.Green);
        }

        /// <summary>
        /// Prints usage and then blocks on Readln, so the window stays open until input arrives;
        /// the caller exits right after.
        /// </summary>
        public static void PrintHelp()
        {
            PrintBanner();

            Writeln();
            ColorWriteln("Использование:", ConsoleColor.White);
            WritelnFormat("{0} <параметры_компилятора> [диск:][путь]имя_файла", Assembly.GetEntryAssembly().ManifestModule.Name);
            Writeln();
            ColorWriteln("                          ПАРАМЕТРЫ КОМПИЛЯТОРА", ConsoleColor.White);
            Writeln("/help или /?                : Выводит данную помощь и завершает программу");
            Writeln();
            Writeln("/nologo                     : Запрещает вывод сообщения о программе");
            Writeln();
            Writeln("/codepage:<кодовая_страница>: Указывает, какую кодовую страницу следует.");
            Writeln("                              использовать при открытии исходных файлов.");
            Writeln("                              <кодовая_страница> = utf8|unicode");
            Writeln("                                                        |ansi|<номер_кодировки>");
            Writeln();
            Writeln("/apptype:<windows|console>  : Указывает формат выходного файла");
            Writeln();
            Writeln("/out:<выходной_файл>        : Определяет имя выходного файла.");
            Writeln();
            Writeln("/define:<список_имен>       : Определяет символ(имя) условной компиляции.");
            Writeln("                              Оказывает такое же влияние, что и использование");
            Writeln("                              директивы препроцессора {define <имя>}, за");
            Writeln("                              исключением того, что параметр компилятора");
            Writeln("                              влияет на все файлы проекта.");
            Writeln("                              Перечисление через \",\"");
            Writeln();
            Writeln("/reference:<список_сборок>  : Ссылается на метаданные из указанных ");
            Writeln("                              файлов сборки. Перечисление через \",\"");
            Writeln("                              Аналог директивы компилятора $reference");
            Writeln();
            Writeln("/win32res:<win32_ресурсы>   : Указывает ресурсы Win32(.res), которые следует");
            Writeln("                              вставить в выходной файл. Перечисление через \",\"");
            Writeln("                              Нужен к примеру если программе нужна иконка");
            Writeln("                              Аналог директивы компилятора $win32res");
            Writeln();
            Writeln("/res:<список_файлов>        : Включает эти файлы, как ресурсы .NET Framework в");
            Writeln("                              выходной файл. Перечисление через \",\".");
            Writeln("                              Аналог директивы компилятора $res");
            Writeln();
            Writeln("/optimize                   : Включает оптимизацию кода.");
            Writeln("/debug                      : Компилятор будет генерировать .pdb файлы");
            Writeln();
            ColorWriteln("Примеры:", ConsoleColor.White);
            // The first example strips the extension from the module name and the second keeps it.
            WritelnFormat("{0} /nologo /codepage:ansi /define:\"debug,win32\" \"C:\\d i r\\file.pas\"", Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().ManifestModule.Name));
            WritelnFormat("{0} /apptype:windows /reference:\"System.Windows.Forms.dll\" file.pas", Assembly.GetEntryAssembly().ManifestModule.Name);
            Readln();
        }

        /// <summary>
        /// Callback handed to Compiler.Compile; only the Text of each message is printed.
        /// </summary>
        public static void WriteCompilerMessage(MessageInfo Message)
        {
            Writeln(Message.Text);
        }
        
        public static void RunCompiler()
        {
            // ERROR_OTHER is preset as the process exit code before any work, so only the explicit
            // exits below report success.
            var ExitCode = GinCompiler.ERROR_OTHER;

            Environment.ExitCode = ExitCode;

            var Success = false;

            CmdLineDict = new Dictionary<string, string>();
            foreach (var arg in CommandLineArgs)
            {
                // Only the key is lowercased, e.g. "/OUT:C:\a.exe" becomes key "/out" with value
                // "C:\a.exe"; a repeated switch keeps its last value, and the source path itself
                // also lands here as a key.
                var splitted = arg.Split(ColonSeparators = new Char[] { ':' }, 2); // значение может содержать ':' (C:\путь)
                if (splitted.Length == 1)
                    CmdLineDict[splitted[0].ToLower()] = "";
                else
                if (splitted.Length == 2)
                    CmdLineDict[splitted[0].ToLower()] = splitted[1];
            }

            // Help is shown when there are no arguments or any help switch appears.
            if (CommandLineArgs.Length == 0 || CmdLineDict.Count > CommandLineArgs.Length
                || CmdLineDict.ContainsKey("/?") || CmdLineDict.ContainsKey("/help") || CmdLineDict.ContainsKey("help"))
            {
                PrintHelp();
                Environment.Exit(GinCompiler.ERROR_BAD_PARAMETERS);
            }

            // Only the last argument is taken as the source file, and only when it exists;
            // otherwise SourceFile keeps whatever value it already had.
            if (File.Exists(CommandLineArgs[CommandLineArgs.Length - 1]))
                CommonUnit.CommonUnit.Options.SourceFile = Path.GetFullPath(CommandLineArgs[CommandLineArgs.Length - 1]);
            CommonUnit.CommonUnit.Options.Optimize = CmdLineDict.ContainsKey("/optimize");
            CommonUnit.CommonUnit.Options.Debug = CmdLineDict.ContainsKey("/debug");

            if (CmdLineDict.ContainsKey("/codepage"))
            {
                // Lowercased so "UTF8" and "utf8" match; the named values map to fixed encodings
                // and anything else is tried as a numeric code page.
                var codepage = CmdLineDict["/codepage"].ToLower();
                if (codepage == "utf8")
                	CommonUnit.CommonUnit.Options.Codepage = Encoding.UTF8;
                else if (codepage == "ansi")
                	CommonUnit.CommonUnit.Options.Codepage = Encoding.GetEncoding(1251);
                else if (codepage == "unicode")
                	CommonUnit.CommonUnit.Options.Codepage = Encoding.Unicode;
                else
                {
                    int x_cp;
                    // A number unknown to Encoding.GetEncoding throws there, while text that is
                    // not a number leaves Codepage unchanged.
                    if (Int32.TryParse(codepage, out x_cp))
                    {
                        CommonUnit.CommonUnit.Options.Codepage = Encoding.GetEncoding(x_cp);
                    }
                }
                // Reached when no mapping set an encoding, e.g. "/codepage:abc" while Codepage was
                // still null.
                if (CommonUnit.CommonUnit.Options.Codepage == null)
                    throw new Exception(string.Format("кодировка, связанная с идентификатором \"{0}\" не существует", codepage));
            }

            // Without /out the output is the source path with its extension changed to .exe, e.g.
            // C:\p\file.pas gives C:\p\file.exe.
            if (CmdLineDict.ContainsKey("/out"))
            	CommonUnit.CommonUnit.Options.OutFile = Path.GetFullPath(CmdLineDict["/out"]);
            else
                CommonUnit.CommonUnit.Options.OutFile = Path.ChangeExtension(CommonUnit.CommonUnit.Options.SourceFile, ".exe");

            if (CmdLineDict.ContainsKey("/apptype"))
            {
                // Passed on as if it were an apptype directive in the source, with an empty
                // Location since it has no position in any file.
                CommonUnit.CommonUnit.Options.CompilerDirectives.Add(new CompilerDirective("apptype", CmdLineDict["/apptype"].ToLower(), new Location()));
            }

            if (CmdLineDict.ContainsKey("/define"))
            {
                var defval = CmdLineDict["/define"];
                // "debug,win32" becomes two lowercased symbols; empty items such as those from
                // "a,,b" are added as empty strings.
                var defs = defval.Split(CommaSeparators = new Char[] { ',' });
                foreach (var d in defs)
                	CommonUnit.CommonUnit.Options.DefineList.Add(d.ToLower());
            }

            if (CmdLineDict.ContainsKey("/reference"))
            {
                var refval = CmdLineDict["/reference"];
                // Each comma-separated item becomes its own reference directive with its case
                // kept; the win32res and res switches below follow the same pattern.
                var refs = refval.Split(ReferenceSeparators = new Char[] { ',' });
                foreach (var d in refs)
                	CommonUnit.CommonUnit.Options.CompilerDirectives.Add(new CompilerDirective("reference", d, new Location()));
            }

            if (CmdLineDict.ContainsKey("/win32res"))
            {
                var winres = CmdLineDict["/win32res"];
                var winress = winres.Split(Win32ResSeparators = new Char[] { ',' });
                foreach (var d in winress)
                	CommonUnit.CommonUnit.Options.CompilerDirectives.Add(new CompilerDirective("win32res", d, new Location()));
            }

            if (CmdLineDict.ContainsKey("/res"))
            {
                var res = CmdLineDict["/res"];
                var ress = res.Split(ResourceSeparators = new Char[] { ',' });
                foreach (var d in ress)
                	CommonUnit.CommonUnit.Options.CompilerDirectives.Add(new CompilerDirective("res", d, new Location()));
            }

            // The editor window replaces command-line compilation, and closing it leads to the
            // success exit below.
            if (CmdLineDict.ContainsKey("/gui"))
            {
                Application.EnableVisualStyles();
                Application.Run(new EditorForm());
            }
            else
            {
                if (!CmdLineDict.ContainsKey("/nologo"))
                    PrintBanner();
                Compiler Compiler = new Compiler();
                // Compile reads the options filled above and reports each message through the
                // callback.
                Success = Compiler.Compile(WriteCompilerMessage);
                WINAPI_AllocConsole();
                // Failure exits with the preset ERROR_OTHER; success falls through to
                // ERROR_SUCCESS.
                if (!Success)
                    Environment.Exit(ExitCode);
            }

            Environment.Exit(GinCompiler.ERROR_SUCCESS);
        }

        /// <summary>
        /// The locale settings and the library unit initializers must run before any other
        /// PABCSystem or application code.
        /// </summary>
        public static void InitializeModules()
        {
            if (IsInitialized) return;
            IsInitialized = true;

            // Locale entries are added before any unit initializer runs.
            PABCSystem.PABCSystem.IsConsoleApplication = false;
            PABCSystem.PABCSystem.__CONFIG__.Add("locale", "ru");
            PABCSystem.PABCSystem.__CONFIG__.Add("full_locale", "ru-RU");

            // Library units come first, then the CommonUnit lookup tables and the compiler unit,
            // and finally the editor dialogs and the IDE unit.
            PABCSystem_implementation______.PABCSystem_implementation______.__InitUnit__();
            PABCExtensions_implementation______.PABCExtensions_implementation______.__InitUnit__();
            CommonUnit_implementation______.CommonUnit_implementation______.InitializeLookupTables();
            CompilerUnit_implementation______.CompilerUnit_implementation______.__InitUnit__();
            GoToLineDialogUnit_implementation______.GoToLineDialogUnit_implementation______.__InitUnit__();
            ReplaceDialogUnit_implementation______.ReplaceDialogUnit_implementation______.__InitUnit__();
            FindDialogUnit_implementation______.FindDialogUnit_implementation______.__InitUnit__();
            AboutFormUnit_implementation______.AboutFormUnit_implementation______.__InitUnit__();
            SettingsFormUnit_implementation______.SettingsFormUnit_implementation______.__InitUnit__();
            CompilerIDE_implementation______.CompilerIDE_implementation______.__InitUnit__();
        }

        /// <summary>
        /// Windows Forms needs a single-threaded apartment, which this attribute gives the main
        /// thread for the /gui path.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            InitializeModules();
            RunCompiler();
        }
    }
    /// <summary>
    /// Marker attribute with no members, applied to GinCompiler.
    /// </summary>
    public class GinCompilerAttribute : System.Attribute { }
}
