/*
 * Tests that compile Pascal-like programs with the Gin helpers and run the resulting executables
 * under mono. Each test compares the program's output, the exit code or the compiler messages with
 * expected values. Expected output is built with Gin.Lines, which joins with a line feed to match
 * the normalised and trimmed text that Gin returns. The tests cover language features, .NET
 * interop, units, libraries, directives, command-line options, PE subsystem, debug info, resources
 * and error locations.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using CommonUnit;
using Xunit;

// Задачи компилятора командной строки: каждая программа компилируется и её .exe запускается в mono
public class CommandLineCompilerTests
{
    [Fact]
    public void CompiledProgramRunsUnderMono()
    {
        // Twice(3) gives 3 * 2 = 6, printed after the greeting.
        Assert.Equal(Gin.Lines("Привет", 6), Gin.CompileAndRun(@"program Hello;
function Twice(x: integer): integer;
begin
  result := x * 2;
end;
begin
  print 'Привет';
  print Twice(3);
end."));
    }

    [Fact]
    public void HelpPrintsUsageAndExitsWithCode2()
    {
        // Both an empty argument list and /help must end with exit code 2 and print the usage
        // text.
        foreach (string args in new string[] { "", "/help" })
        {
            var run = Gin.RunCompiler(args, Gin.NewDir());
            Assert.Equal(2, run.Item1);
            Assert.Contains("Использование:", run.Item2);
        }
    }

    [Fact]
    public void CommandLineWritesTheExeWhereOutSays()
    {
        string dir = Gin.NewDir();
        File.WriteAllText(Path.Combine(dir, "prog.pas"), "begin\n  print 42;\nend.\n");
        // /out names the executable, so other.exe is written instead of prog.exe; this first run
        // has no /nologo, so its output starts with the logo line.
        var run = Gin.RunCompiler("/out:other.exe prog.pas", dir);
        Assert.Equal(0, run.Item1);
        Assert.StartsWith("GinCompiler 0.6", run.Item2);
        Assert.Equal("42", Gin.Run(Path.Combine(dir, "other.exe")));
        Assert.DoesNotContain("GinCompiler 0.6", Gin.RunCompiler("/nologo prog.pas", dir).Item2);
        // Without /out the executable takes the source name, prog.exe, beside the source.
        Assert.True(File.Exists(Path.Combine(dir, "prog.exe")));
        Directory.CreateDirectory(Path.Combine(dir, "a:b"));
        // Only the first colon separates the option from its value, so a:b/colon.exe is kept whole
        // as a path inside the folder a:b.
        Assert.Equal(0, Gin.RunCompiler("/nologo /out:a:b/colon.exe prog.pas", dir).Item1);
        Assert.Equal("42", Gin.Run(Path.Combine(dir, "a:b", "colon.exe")));
        File.WriteAllText(Path.Combine(dir, "bad.pas"), "begin\n  print y;\nend.\n");
        // An undefined identifier makes the command-line compiler exit with ERROR_OTHER.
        Assert.Equal(GinCompiler.GinCompiler.ERROR_OTHER, Gin.RunCompiler("/nologo bad.pas", dir).Item1);
    }

    [Fact]
    public void DeclarationsAssignmentsAndConstants()
    {
        // Trace: g = 10 + 5 - 3 = 12, then 12 * 2 = 24, so x = 24 - 10 = 14; r = 11.0 / 2 = 5.5;
        // var a, b := 1 sets both to 1, giving 2; 5 / 2 is real division, printing 2.5.
        Assert.Equal(Gin.Lines(14, 5.5, 2, "MyInt", 3, 2.5), Gin.CompileAndRun(@"program Decl;
type MyInt = integer;
const Max = 3;
var g: MyInt;
begin
  g := 10;
  g += 5;
  g -= 3;
  g *= 2;
  var x: integer;
  x := g - 10;
  print x;
  var r: real;
  r := 11.0;
  r /= 2;
  print r;
  var a, b := 1;
  print a + b;
  print 'MyInt';
  print Max;
  print 5 / 2;
end."));
    }

    [Fact]
    public void StatementsControlTheFlow()
    {
        // s sums 1 to 6 but skips 3: 1+2+4+5+6 = 18. In the second repeat, continue must jump to
        // the until test: at k = 2 it exits with 2, otherwise the loop never ends. The goto and
        // exit keep 'skipped' and 'after exit' out of the output.
        Assert.Equal(Gin.Lines(18, 3, 2, 1, 3, 0, "zero", 2, "after label"), Gin.CompileAndRun(@"program Flow;
begin
  var s := 0;
  for var i := 1 to 10 do
  begin
    if i = 3 then continue;
    if i > 6 then break;
    s += i;
  end;
  print s;
  var j: integer;
  for j := 3 downto 1 do print j;
  var k := 0;
  while k < 3 do k += 1;
  print k;
  repeat
    k -= 1;
  until k = 0;
  print k;
  if k <> 0 then print 'nonzero' else print 'zero';
  repeat
    k += 1;
    if k = 2 then continue;
  until k >= 2;
  print k;
  goto skip;
  print 'skipped';
  skip: print 'after label';
  exit;
  print 'after exit';
end."));
    }

    [Fact]
    public void ProceduresAndFunctionsWithParametersResultReturnAndRecursion()
    {
        // Fact(5) = 120, Quad(3) = Twice(6) = 12 and Twice(5) = 10. Sign returns 1 through exit
        // for 5 and -1 for -5. Signs prints those two values before its caller prints its result,
        // 'signs'.
        Assert.Equal(Gin.Lines(120, "sum=5", "Hello, world", 12, 10, 1, -1, "signs"), Gin.CompileAndRun(@"program Funcs;
function Fact(n: integer): integer;
begin
  if n <= 1 then result := 1 else result := n * Fact(n - 1);
end;
function Sum(a, b: integer; s: string): string;
begin
  var c := a + b;
  return s + c.ToString();
end;
procedure Hello(name: string);
begin
  print 'Hello, ' + name;
end;
function Twice(x: integer): integer;
begin
  for var i := 1 to 1 do result := x * 2;
end;
function Quad(x: integer): integer;
begin
  result := Twice(Twice(x));
end;
function Sign(x: integer): integer;
begin
  result := 1;
  if x > 0 then exit;
  result := -1;
end;
function Signs(x: integer): string;
begin
  result := 'signs';
  print Sign(x);
  print Sign(-x);
end;
begin
  print Fact(5);
  print Sum(2, 3, 'sum=');
  Hello('world');
  var i := 3;
  print Quad(i);
  var x := 5;
  print Twice(x);
  print Signs(5);
end."));
    }

    [Fact]
    public void DotNetMembersObjectsAndArrays()
    {
        // Expected values: NewLine has length 1, a single line feed; t = 0+1+4+9+16 = 30 and b[3]
        // = 9. The format call gets i - 38 = 4. Math.Round(314.159...) gives 314 and
        // ConsoleColor.Blue converts to 9. s.ToUpper without parentheses still calls the method,
        // giving "BC". a[4] = 16 has 2 digits.
        Assert.Equal(Gin.Lines("x", 7, 1, 3, "ABC", "b", 42, 42, "xy", 30, 5, 9, "System.String", 4, "True",
            "3 + 4 = 7", 1, "5 элементов", "True", "7!", 314, 2147483647, 9, "BC", "abc", 9223372036854775807, 2), Gin.CompileAndRun(@"program Net;
uses System, Txt = System.Text;
type IntArr = array of integer;
var g: integer;
begin
  Console.WriteLine('x');
  print Math.Max(3, 7);
  print Environment.NewLine.Length;
  var s := 'abc';
  print s.Length;
  print s.ToUpper();
  print s.ToCharArray()[1];
  var i := 42;
  print i.ToString();
  print i;
  var sb := new Txt.StringBuilder('x');
  sb.Append('y');
  print sb.ToString();
  var a := new array[5] of integer;
  for var k := 0 to 4 do a[k] := k * k;
  var t := 0;
  for var k := 0 to 4 do t += a[k];
  print t;
  var b: IntArr;
  b := a;
  print b.Length;
  print b[3];
  print typeof(String);
  print sizeof(integer);
  var o: Object;
  o := nil;
  print o = nil;
  Console.WriteLine('{0} + {1} = {2}', 3, i - 38, 7);
  print new Collections.DictionaryEntry(1, 'v').Key;
  print a.Length.ToString() + ' элементов';
  print DateTime.Now.Year > 2000;
  g := 7;
  print g.ToString() + '!';
  print Math.Round(Math.PI * 100);
  print Int32.MaxValue;
  Console.ForegroundColor := ConsoleColor.Blue;
  print Convert.ToInt32(ConsoleColor.Blue);
  print s.ToUpper.Substring(1);
  print String.Empty + s;
  print Int64.MaxValue;
  print a[4].ToString().Length;
end."));
    }

    [Fact]
    public void ExceptionsAreCaughtFinallyRunsAndRaiseThrows()
    {
        // Each except block picks the handler whose exception type matches. The last block skips
        // the DivideByZeroException handler and prints 'index'.
        Assert.Equal(Gin.Lines("boom", "in try", "in finally", "div by zero", "index"), Gin.CompileAndRun(@"program Exc;
uses System;
begin
  try
    raise new Exception('boom');
  except
    on e: System.Exception do print e.Message;
  end;
  try
    print 'in try';
  finally
    print 'in finally';
  end;
  try
    var z := 0;
    print 1 div z;
  except
    on e: DivideByZeroException do print 'div by zero';
  end;
  try
    var a := new array[2] of integer;
    a[5] := 1;
  except
    on e: DivideByZeroException do
      print 'div by zero';
    on e: IndexOutOfRangeException do
      print 'index';
  end;
end."));
    }

    [Fact]
    public void NativeFunctionIsCalledFromItsLibrary()
    {
        // The external declaration binds getpid to the native libc function, whose result must
        // equal the managed process id.
        Assert.Equal("True", Gin.CompileAndRun(@"program Native;
{$reference 'System.dll'}
function getpid: integer; external 'libc.so.6' name 'getpid';
begin
  print getpid() = System.Diagnostics.Process.GetCurrentProcess().Id;
end."));
    }

    [Fact]
    public void UnitFunctionsConstantsAndGlobalsReachTheProgram()
    {
        string dir = Gin.NewDir();
        // The unit exports a constant, a global and two routines; the program sets counter to 5,
        // Bump makes it 6, and Square(7) = 49.
        File.WriteAllText(Path.Combine(dir, "MyUnit.pas"), @"unit MyUnit;
const Greeting = 'hi';
var counter: integer;
function Square(x: integer): integer;
begin
  result := x * x;
end;
procedure Bump;
begin
  counter += 1;
end;
begin
end.");
        Gin.Result r = Gin.Compile(@"program UseUnit;
uses MyUnit;
var own: integer;
begin
  counter := 5;
  Bump;
  print counter;
  print Square(7);
  print Greeting;
end.", dir);
        Assert.True(r.Ok, r.Errors);
        Assert.Equal(Gin.Lines(6, 49, "hi"), Gin.Run(r.Exe));
        // модули, использующие друг друга
        File.WriteAllText(Path.Combine(dir, "UnitA.pas"), "unit UnitA;\nuses UnitB;\nfunction F: integer;\nbegin\n  result := G + 1;\nend;\nbegin\nend.\n");
        File.WriteAllText(Path.Combine(dir, "UnitB.pas"), "unit UnitB;\nuses UnitA;\nfunction G: integer;\nbegin\n  result := 41;\nend;\nbegin\nend.\n");
        File.WriteAllText(Path.Combine(dir, "both.pas"), "uses UnitA;\nbegin\n  print F;\nend.\n");
        Assert.Equal(0, Gin.RunCompiler("/nologo both.pas", dir).Item1);
        Assert.Equal("42", Gin.Run(Path.Combine(dir, "both.exe")));
    }

    [Fact]
    public void LibraryIsCalledThroughReferenceOptionAndDirective()
    {
        string dir = Gin.NewDir();
        // A library source is compiled to MyLib.dll, not to the .exe name that Compile first sets.
        Gin.Result lib = Gin.Compile(@"library MyLib;
function Twice(x: integer): integer;
begin
  result := x * 2;
end;", dir, "MyLib.pas");
        Assert.True(lib.Ok, lib.Errors);
        Assert.Equal(Path.Combine(dir, "MyLib.dll"), lib.Exe);
        // The library is reached first through the /reference option (21 * 2 = 42) and then
        // through the reference directive (4 * 2 = 8), both with the qualified name
        // MyLib.MyLib.Twice.
        File.WriteAllText(Path.Combine(dir, "opt.pas"), "begin\n  print MyLib.MyLib.Twice(21);\nend.\n");
        Assert.Equal(0, Gin.RunCompiler("/nologo /reference:MyLib.dll opt.pas", dir).Item1);
        Assert.Equal("42", Gin.Run(Path.Combine(dir, "opt.exe")));
        Gin.Result r = Gin.Compile("{$reference 'MyLib.dll'}\nbegin\n  print MyLib.MyLib.Twice(4);\nend.\n", dir);
        Assert.True(r.Ok, r.Errors);
        Assert.Equal("8", Gin.Run(r.Exe));
        // сборка с типами вне пространства имён (как эта)
        File.Copy(typeof(LanguageRuleTests).Assembly.Location, Path.Combine(dir, "GinCompiler.Tests.dll"));
        r = Gin.Compile("{$reference 'GinCompiler.Tests.dll'}\nbegin\n  print typeof(LanguageRuleTests);\nend.\n", dir);
        Assert.True(r.Ok, r.Errors);
        Assert.Equal("LanguageRuleTests", Gin.Run(r.Exe));
    }

    [Fact]
    public void ConditionalDirectivesAndDefineOption()
    {
        // BAR is defined through the option as "bar", so define names match regardless of case.
        // The nested ifdef inside a skipped block must not make its inner else print, and only
        // 'outer else' comes from the last block.
        Gin.Result r = Gin.Compile(@"program Cond;
{$define FOO}
begin
{$ifdef FOO}
  print 'foo';
{$else}
  print 'no foo';
{$endif}
{$undef FOO}
{$ifndef FOO}
  print 'foo undefined';
{$endif}
{$ifdef BAR}
  print 'bar';
{$else}
  print 'no bar';
{$endif}
{$ifdef NOPE}
  {$ifdef NOPE2}
  {$else}
  print 'in a skipped block';
  {$endif}
{$else}
  {$ifdef BAR}
  {$endif}
  print 'outer else';
{$endif}
end.", options: o => o.DefineList.Add("bar"));
        Assert.True(r.Ok, r.Errors);
        Assert.Equal(Gin.Lines("foo", "foo undefined", "bar", "outer else"), Gin.Run(r.Exe));
    }

    [Fact]
    public void IncludeWarningAndErrorDirectives()
    {
        string dir = Gin.NewDir();
        File.WriteAllText(Path.Combine(dir, "inc.pas"), "print 'included';\n");
        Gin.Result r = Gin.Compile("begin\n{$include 'inc.pas'}\n{$warning 'careful'}\nend.\n", dir);
        Assert.True(r.Ok, r.Errors);
        Assert.Equal("included", Gin.Run(r.Exe));
        Assert.Contains(r.Messages, m => m.MType == MessageType.Warning && m.Text.EndsWith("<3,1> warning: careful"));
        // An error directive makes compilation fail and is reported at its position in prog.pas.
        r = Gin.Compile("begin\n{$error 'stop here'}\nend.\n");
        Assert.False(r.Ok);
        Assert.EndsWith("prog.pas<2,1> error: stop here", r.Errors);
    }

    // поле Subsystem PE-заголовка: 2 - windows, 3 - console
    internal static int Subsystem(string exe)
    {
        byte[] pe = File.ReadAllBytes(exe);
        return BitConverter.ToUInt16(pe, BitConverter.ToInt32(pe, 0x3C) + 0x5C);
    }

    [Fact]
    public void AppTypeDirectiveAndOptionChooseTheSubsystem()
    {
        // By default the executable is a console one (3); the windows apptype gives 2, and a
        // directive added through the options with an unknown value is rejected like one in the
        // source.
        Assert.Equal(3, Subsystem(Gin.Compile("begin\nend.\n").Exe));
        Assert.Equal(2, Subsystem(Gin.Compile("{$apptype windows}\nbegin\nend.\n").Exe));
        Gin.Result r = Gin.Compile("begin\nend.\n", options: o => o.CompilerDirectives.Add(new CompilerDirective("apptype", "gui", new Location())));
        Assert.False(r.Ok);
        Assert.Contains("ожидалось значение \"windows\" или \"console\" для директивы \"apptype\"", r.Errors);
    }

    [Fact]
    public void CodepageOptionReadsTheSourceAndRefusesAnUnknownName()
    {
        string dir = Gin.NewDir();
        // The source is written in code page 1251, and /codepage:ansi must read it back so that
        // the program prints the same word.
        File.WriteAllBytes(Path.Combine(dir, "cp.pas"), Encoding.GetEncoding(1251).GetBytes("begin\n  print 'Привет';\nend.\n"));
        Assert.Equal(0, Gin.RunCompiler("/nologo /codepage:ansi cp.pas", dir).Item1);
        Assert.Equal("Привет", Gin.Run(Path.Combine(dir, "cp.exe")));
        // An unknown code-page name gives a nonzero exit code and the encoding error message.
        var run = Gin.RunCompiler("/nologo /codepage:bogus cp.pas", dir);
        Assert.NotEqual(0, run.Item1);
        Assert.Contains("кодировка, связанная с идентификатором \"bogus\" не существует", run.Item2);
    }

    /// <summary>
    /// Returns false when the assembly carries no DebuggableAttribute.
    /// </summary>
    static bool JitOptimizerDisabled(string exe)
    {
        var attr = (DebuggableAttribute)Attribute.GetCustomAttribute(Assembly.Load(File.ReadAllBytes(exe)), typeof(DebuggableAttribute));
        return attr != null && attr.IsJITOptimizerDisabled;
    }

    [Fact]
    public void DebugWritesSymbolsAndOptimizeLeavesTheJitOptimizing()
    {
        Gin.Result r = Gin.Compile("uses System;\nbegin\n  print 1;\n  raise new Exception('x');\nend.\n", options: o => o.Debug = true);
        Assert.True(r.Ok, r.Errors);
        Assert.True(File.Exists(r.Exe + ".mdb"));
        Assert.True(JitOptimizerDisabled(r.Exe));
        Assert.Contains("prog.pas:4", Gin.Run(r.Exe, "--debug"));
        // With Optimize also set, the JIT optimizer stays enabled even in a debug build.
        r = Gin.Compile("begin\nend.\n", options: o => { o.Debug = true; o.Optimize = true; });
        Assert.False(JitOptimizerDisabled(r.Exe));
    }

    [Fact]
    public void ResourcesAndVersionInformation()
    {
        string dir = Gin.NewDir();
        File.WriteAllText(Path.Combine(dir, "data.txt"), "hello");
        File.WriteAllText(Path.Combine(dir, "res.pas"), "begin\n  print System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceNames()[0];\nend.\n");
        // /res embeds data.txt as a manifest resource under its file name.
        Assert.Equal(0, Gin.RunCompiler("/nologo /res:data.txt res.pas", dir).Item1);
        Assert.Equal("data.txt", Gin.Run(Path.Combine(dir, "res.exe")));
        // Each version directive must land in the matching field of the file's version
        // information.
        Gin.Result r = Gin.Compile("{$product 'Gin'}\n{$company 'GinCo'}\n{$copyright 'Me'}\n{$trademark 'TM'}\n{$productversion 'One'}\nbegin\nend.\n");
        FileVersionInfo info = FileVersionInfo.GetVersionInfo(r.Exe);
        Assert.Equal("Gin|GinCo|Me|TM|One", string.Join("|", info.ProductName, info.CompanyName, info.LegalCopyright, info.LegalTrademarks, info.ProductVersion));
    }

    [Theory]
    [InlineData("begin\n  var x := 1;\n  print x ? 1;\nend.\n", 3, 11, "Сканнер обнаружил непредвиденный символ \"?\"")]
    [InlineData("begin\n  var x := 1\n  print x;\nend.\n", 3, 3, "ожидалось \";\"")]
    [InlineData("begin\n  var x := 1;\n  x := y + 1;\nend.\n", 3, 8, "Неизвестный идентификатор y")]
    [InlineData("begin\n  print 1;\nend.\n{$apptype gui}\n", 4, 1, "ожидалось значение \"windows\" или \"console\"")]
    [InlineData("function F: integer;\nbegin\n  result := k;\nend;\nbegin\n  var k := 1;\n  print F;\nend.\n", 3, 13, "Неизвестный идентификатор k")]
    [InlineData("begin\n  raise 'oops';\nend.\n", 2, 9, "Тип исключения должен быть System.Exception или его потомком")]
    public void ErrorsNameTheFileLineAndColumn(string source, int line, int column, string message)
    {
        Gin.Result r = Gin.Compile(source);
        Assert.False(r.Ok);
        // Exactly one error is expected; its file is the .pas path derived from the executable
        // name.
        MessageInfo error = Assert.Single(r.Messages, m => m.MType == MessageType.Error);
        Assert.Equal(new object[] { r.Exe.Replace(".exe", ".pas"), line, column }, new object[] { error.Loc.FileName, error.Loc.BeginLine, error.Loc.BeginColumn });
        Assert.StartsWith(string.Format("{0}<{1},{2}> error: {3}", error.Loc.FileName, line, column, message), error.Text);
    }

    [Theory]
    [InlineData("\n")]
    [InlineData("\r\n")]
    public void LinesEndWithLfOrCrLf(string eol)
    {
        Gin.Result r = Gin.Compile(string.Join(eol, "begin {} // comment", "  print 1; // print 2;", "  print 3;", "  print y;", "end."));
        Assert.Equal("prog.pas<4,9> error: Неизвестный идентификатор y", Path.GetFileName(r.Errors));
    }
}
