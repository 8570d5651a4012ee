using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace AboutFormUnit
{
    [AboutFormUnitAttribute]
    public class AboutFormUnit
    {
    }

    public class AboutFormUnitAttribute : Attribute
    {
    }
}
