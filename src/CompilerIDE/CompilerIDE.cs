/*
 * Declares an empty class and three void delegate types: one taking a file name and two taking no
 * arguments.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace CompilerIDE
{
    [CompilerIDEAttribute]
    public class CompilerIDE
    {
    }

    public delegate void RecentOpenFile(string FileName);

    public delegate void AddStringCallback();

    public delegate void ProcessExitCallback();

    public class CompilerIDEAttribute : Attribute
    {
    }
}
