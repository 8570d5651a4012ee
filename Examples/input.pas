program Input;
uses System;

begin
  Console.WriteLine('Как вас зовут?');
  var name := Console.ReadLine();
  Console.WriteLine('Привет, ' + name + '!');
end.
