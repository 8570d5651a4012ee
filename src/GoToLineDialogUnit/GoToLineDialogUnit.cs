using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace GoToLineDialogUnit
{
    [GoToLineDialogUnitAttribute]
    public class GoToLineDialogUnit
    {
    }

    public class GoToLineDialogUnitAttribute : Attribute
    {
    }
}
