/*
 * Declares an empty class tagged with an empty attribute type.
 */
using System;

namespace ScannerUnit
{
    [ScannerUnitAttribute]
    public class ScannerUnit
    {
    }

    public class ScannerUnitAttribute : Attribute
    {
    }
}
