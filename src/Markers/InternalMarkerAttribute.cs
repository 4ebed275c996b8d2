/*
 * An empty marker attribute for classes and structs; it can be applied once per type and is not
 * inherited.
 */
using System;

namespace Markers
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
    internal sealed class InternalMarkerAttribute : Attribute
    {
    }
}
