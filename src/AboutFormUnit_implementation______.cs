/*
 * Holds a unit initializer method, on a class tagged with an empty attribute; the method's body is
 * empty.
 */
using System.Windows.Forms;
using System;
using CommonUnit;
using GoToLineDialogUnit;
using ReplaceDialogUnit;

namespace AboutFormUnit_implementation______
{
    [AboutFormUnitImplementationAttribute]
    public class AboutFormUnit_implementation______
    {
        /// <summary>
        /// The body is empty, so calling it changes nothing.
        /// </summary>
        public static void __InitUnit__()
        {
        }
    }

    public class AboutFormUnitImplementationAttribute : Attribute
    {
    }
}
