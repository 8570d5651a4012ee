using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace FindDialogUnit
{
    [FindDialogUnitAttribute]
    public class FindDialogUnit
    {
    }

    public class FindDialogUnitAttribute : Attribute
    {
    }
}
