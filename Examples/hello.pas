program Hello;
begin
  print 'Привет, мир!';
end.
