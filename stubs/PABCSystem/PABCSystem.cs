// Stand-in for PascalABC.NET's runtime library (PABCSystem), which no package registry serves.
// Only the members that GinCompiler calls, written from their callers.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;

namespace PABCSystem
{
    public static class PABCSystem
    {
        public static bool IsConsoleApplication = true;

        public static Dictionary<string, object> __CONFIG__ = new Dictionary<string, object>();

        internal static Stopwatch StartTime = Stopwatch.StartNew();

        // аргументы командной строки без имени программы
        public static string[] CommandLineArgs
        {
            get
            {
                return Environment.GetCommandLineArgs().Skip(1).ToArray();
            }
        }

        public static void Writeln(params object[] args)
        {
            foreach (object a in args)
                Console.Write(a);
            Console.WriteLine();
        }

        public static void WritelnFormat(string format, params object[] args)
        {
            Console.WriteLine(format, args);
        }

        public static string Readln()
        {
            return Console.ReadLine();
        }

        public static string Format(string format, params object[] args)
        {
            return string.Format(format, args);
        }

        public static string IntToStr(int i)
        {
            return i.ToString();
        }

        public static int StrToInt(string s)
        {
            return int.Parse(s);
        }

        // десятичный разделитель - точка, как его читает сканер
        public static double StrToFloat(string s)
        {
            return double.Parse(s, CultureInfo.InvariantCulture);
        }

        public static int Length(string s)
        {
            return s.Length;
        }

        // index отсчитывается от 1; лишнее count обрезается по концу строки
        public static string Copy(string s, int index, int count)
        {
            if (index < 1)
                index = 1;
            if (index > s.Length || count <= 0)
                return "";
            return s.Substring(index - 1, Math.Min(count, s.Length - index + 1));
        }

        public static bool FileExists(string name)
        {
            return File.Exists(name);
        }

        public static void DeleteFile(string name)
        {
            File.Delete(name);
        }

        // ресурс программы: заглушка собрана в саму программу, которая и есть запущенная сборка
        public static Stream GetResourceStream(string ResourceFileName)
        {
            return typeof(PABCSystem).Assembly.GetManifestResourceStream(ResourceFileName);
        }

        /// <summary>
        /// Counts from when this class's static fields are initialised, not from program start as
        /// PascalABC.NET's Milliseconds does.
        /// </summary>
        public static int Milliseconds()
        {
            return (int)StartTime.ElapsedMilliseconds;
        }

        public static string ArrayToStr<T>(this T[] a, string delim)
        {
            return string.Join(delim, a);
        }
    }
}

namespace PABCSystem_implementation______
{
    public class PABCSystem_implementation______
    {
        /// <summary>
        /// Empty here, so none of the setup that PascalABC.NET's system unit runs on initialisation
        /// takes place.
        /// </summary>
        public static void __InitUnit__()
        {
        }
    }
}

namespace PABCExtensions_implementation______
{
    public class PABCExtensions_implementation______
    {
        /// <summary>
        /// Empty as well, so the extensions unit initialises nothing in this stub.
        /// </summary>
        public static void __InitUnit__()
        {
        }
    }
}
