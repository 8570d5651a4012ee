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
        public static void OpenReplaceDialog()
        {
        }
    }

    public class ReplaceDialogUnitImplementationAttribute : Attribute
    {
    }
}
