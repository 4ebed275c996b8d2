/*
 * A repeatable attribute for almost any code element; it is not inherited by derived types. It
 * carries three flags, each read and written through a get/set method pair.
 */
using System;
using System.Runtime.InteropServices;

namespace Annotations
{
    [ComVisible(true)]
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum |
        AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event |
        AttributeTargets.Interface | AttributeTargets.Parameter | AttributeTargets.Delegate, AllowMultiple = true, Inherited = false)]
    internal sealed class ToggleAttribute : Attribute
    {
        private bool enabled;
        private bool authorized;
        private bool visible;

        public bool GetEnabled() { return enabled; }
        public void SetEnabled(bool value) { enabled = value; }
        public bool GetAuthorized() { return authorized; }
        public void SetAuthorized(bool value) { authorized = value; }
        public bool GetVisible() { return visible; }
        public void SetVisible(bool value) { visible = value; }

        /// <summary>
        /// All three flags start as true, so an instance reads false for a flag only after its
        /// setter was called with false.
        /// </summary>
        public ToggleAttribute()
        {
            this.enabled = true;
            this.authorized = true;
            this.visible = true;
        }
    }
}
