/*
 * Declares an empty class tagged with an empty attribute type.
 */
using System;

namespace ScannerUnit_implementation______
{
    [ScannerUnitImplementationAttribute]
    public class ScannerUnit_implementation______
    {
    }

    public class ScannerUnitImplementationAttribute : Attribute
    {
    }
}
