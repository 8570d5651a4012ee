/*
 * Checks language rules by passing Pascal-like source text to Gin. Some tests compile and run a
 * program and compare its printed output. Others compile a faulty program and check that the
 * result fails and carries an expected error message.
 */
using Xunit;

// Правила, на которых стоят задачи компилятора: приоритет операций, литералы, ветви ошибок
public class LanguageRuleTests
{
    [Fact]
    public void OperatorsGroupByPascalPrecedenceLeftToRight()
    {
        // Each print is traced by precedence: 10 - 4 - 3 gives 3 because it groups left to right,
        // and not false and true gives True because not binds tighter than and. a - - -5 is 10 - 5
        // = 5, and 7 mod 4 * 2 div 3 is 3 * 2 div 3 = 2. After a *= b - 2, a becomes 10 * 2 = 20.
        Assert.Equal(Gin.Lines(14, 3, 2, 20, "True", "True", "True", "True", -5, 5, "False", "True", 2, 20), Gin.CompileAndRun(@"begin
  var a := 10;
  var b := 4;
  print 2 + 3 * 4;
  print 10 - 4 - 3;
  print 100 div 10 div 5;
  print (2 + 3) * 4;
  print 6 = a - b;
  print not false and true;
  print true or false and false;
  print a - b > 5;
  print -2 * 3 + 1;
  print a - - -5;
  print not (1 < 2) xor false;
  print a mod 3 + 1 = 2;
  print 7 mod 4 * 2 div 3;
  a *= b - 2;
  print a;
end."));
    }

    [Fact]
    public void StringLiteralsMayBeEmptyButMustEnd()
    {
        // Adding 'x' to an empty literal must print just x.
        Assert.Equal("x", Gin.CompileAndRun("begin\n  var s := '';\n  print s + 'x';\nend.\n"));
        // The quote opened before x is never closed, so the compile must report an unterminated
        // string.
        Assert.Contains("Обнаружена незаканчивающаяся строка!", Gin.Compile("begin\n  print 'x;\nend.\n").Errors);
    }

    /// <summary>
    /// Each case pairs a faulty source with text that must appear among the errors. The unknown
    /// goto label is tested twice, once inside a procedure body and once in the main block.
    /// </summary>
    [Theory]
    [InlineData("begin\n  print 1 + ;\nend.\n", "Для операции требуется 2 операнда")]
    [InlineData("{$define X}\n{$define x}\nbegin\nend.\n", "имя x уже было определено")]
    [InlineData("{$undef Y}\nbegin\nend.\n", "стирание не существоющего имени y")]
    [InlineData("begin\nend.\n{$endif}\n", "endif без ifdef")]
    [InlineData("begin\n  var x: Foo;\nend.\n", "не cуществует такого типа Foo")]
    [InlineData("type T = integer;\ntype t = real;\nbegin\nend.\n", "повторное обьявление t")]
    [InlineData("procedure P(x: integer);\nbegin\nend;\nbegin\n  P('s');\nend.\n", "не найдено подходящей процедуры P")]
    [InlineData("procedure P;\nbegin\n  goto nowhere;\nend;\nbegin\n  P;\nend.\n", "Label nowhere нигде не обьявлен")]
    [InlineData("procedure P;\nbegin\nend;\nbegin\n  goto nowhere;\n  P;\nend.\n", "Label nowhere нигде не обьявлен")]
    [InlineData("begin\n  var x := 1;\n  var x := 2;\nend.\n", "Повторное обьявление переменной x")]
    [InlineData("uses NoSuchUnit;\nbegin\nend.\n", "LibSource/NoSuchUnit.pas")]
    [InlineData("{$reference 'NoSuch.dll'}\nbegin\nend.\n", "Не найдена сборка NoSuch.dll")]
    [InlineData("begin\n  break;\nend.\n", "Нельзя вставлять процедуру break вне тела цикла")]
    [InlineData("procedure P;\nbegin\n  return 1;\nend;\nbegin\n  P;\nend.\n", "Нельзя использовать функцию return в процедуре")]
    [InlineData("begin\n  var x := 1;\n  x := 'one';\nend.\n", "переменная \"x\" обьявлена как Int32 , но присваивается к типу String")]
    public void ErrorsStopTheCompile(string source, string message)
    {
        // The error alone is not enough, because Ok must also be false.
        Gin.Result r = Gin.Compile(source);
        Assert.False(r.Ok);
        Assert.Contains(message, r.Errors);
    }
}
