/*
 * Declares an empty class tagged with an empty attribute type.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace SettingsFormUnit
{
    [SettingsFormUnitAttribute]
    public class SettingsFormUnit
    {
    }

    public class SettingsFormUnitAttribute : Attribute
    {
    }
}
