program Factorial;

function Fact(n: integer): integer;
begin
  if n <= 1 then
    result := 1
  else
    result := n * Fact(n - 1);
end;

begin
  for var i := 1 to 5 do
    print Fact(i);
end.
