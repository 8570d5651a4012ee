/*
 * Holds a unit initializer method, on a class tagged with an empty attribute; the method's body is
 * empty.
 */
using System.Windows.Forms;
using System;
using CommonUnit;
using GoToLineDialogUnit;

namespace GoToLineDialogUnit_implementation______
{
    [GoToLineDialogUnitImplementationAttribute]
    public class GoToLineDialogUnit_implementation______
    {
        public static void __InitUnit__()
        {
        }
    }

    public class GoToLineDialogUnitImplementationAttribute : Attribute
    {
    }
}
