namespace ASyntaxTree
{

}
