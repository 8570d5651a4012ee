/*
 * Holds a unit initializer method, on a class tagged with an empty attribute; the method's body is
 * empty.
 */
using System.Windows.Forms;
using System;
using CommonUnit;
using GoToLineDialogUnit;
using ReplaceDialogUnit;

namespace FindDialogUnit_implementation______
{
    [FindDialogUnitImplementationAttribute]
    public class FindDialogUnit_implementation______
    {
        public static void __InitUnit__()
        {
        }
    }

    public class FindDialogUnitImplementationAttribute : Attribute
    {
    }
}
