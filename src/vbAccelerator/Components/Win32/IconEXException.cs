/*
 * Defines an exception type with no members of its own; its three constructors pass their
 * arguments unchanged to Exception.
 */
using System;
using System.Windows.Forms;
using vbAccelerator.Components.Win32;

namespace vbAccelerator.Components.Win32
{
    class IconExException : Exception
    {
        public IconExException() : base() { }

        public IconExException(string message) : base(message) { }

        public IconExException(string message, Exception innerException) : base(message, innerException) { }
    }

}
