/*
 * Declares an assembly-only attribute that stores one patch-level string, given to the constructor
 * and readable afterwards.
 */
using System;
using System.Runtime.InteropServices;

[ComVisible(true)]
[AttributeUsage(AttributeTargets.Assembly, Inherited = false)]
public sealed class AssemblyPatchLevelAttribute : Attribute
{
    public AssemblyPatchLevelAttribute(string patchLevel)
    {
        // Stored as given, with no check for null or empty.
        PatchLevel = patchLevel;
    }

    public string PatchLevel { get; }
}
