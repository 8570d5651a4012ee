using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace CompilerIDE
{
    [CompilerIDEAttribute]
    public class CompilerIDE
    {
    }

    public class CompilerIDEAttribute : Attribute
    {
    }
}
