program Arrays;
uses System;

const N = 5;

begin
  var a := new array[N] of integer;
  for var i := 0 to N - 1 do
    a[i] := i * i;
  var s := 0;
  for var i := 0 to N - 1 do
    s += a[i];
  Console.WriteLine('Сумма квадратов: ' + s.ToString());
  print Math.Max(a[2], a[3]);
end.
