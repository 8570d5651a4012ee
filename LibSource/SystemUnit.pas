unit SystemUnit;

type
  integer = System.Int32;
  real = System.Double;
  boolean = System.Boolean;
  char = System.Char;
  string = System.String;
