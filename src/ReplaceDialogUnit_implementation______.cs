/*
 * Holds a unit initializer method, on a class tagged with an empty attribute; the method's body is
 * empty.
 */
using System.Windows.Forms;
using System;
using CommonUnit;
using GoToLineDialogUnit;
using ReplaceDialogUnit;

namespace ReplaceDialogUnit_implementation______
{
    [ReplaceDialogUnitImplementationAttribute]
    public class ReplaceDialogUnit_implementation______
    {
        public static void __InitUnit__()
        {
        }
    }

    public class ReplaceDialogUnitImplementationAttribute : Attribute
    {
    }
}
