using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace ReplaceDialogUnit
{
    [ReplaceDialogUnitAttribute]
    public class ReplaceDialogUnit
    {
    }

    public class ReplaceDialogUnitAttribute : Attribute
    {
    }
}
