namespace ASyntaxTree
{
	
}
