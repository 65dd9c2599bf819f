using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Obtanix.Utility
{
    /// <summary>
    /// A native library loaded with the Windows loader; the library is freed when the handle is
    /// released. LoadLibrary gives an invalid handle (IsInvalid) when the library cannot be loaded.
    /// </summary>
    public sealed class Win32LibraryHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        private Win32LibraryHandle()
            : base(true)
        {
        }

        public static Win32LibraryHandle LoadLibrary(string path)
        {
            return LoadLibraryW(path);
        }

        /// <summary>
        /// The exported function as a delegate of the given type; null when the library does not
        /// export it.
        /// </summary>
        public Delegate GetFunction(string name, Type delegateType)
        {
            IntPtr function = GetProcAddress(this, name);
            return function == IntPtr.Zero ? null : Marshal.GetDelegateForFunctionPointer(function, delegateType);
        }

        protected override bool ReleaseHandle()
        {
            return FreeLibrary(handle);
        }

        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern Win32LibraryHandle LoadLibraryW(string path);

        [DllImport("kernel32", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        private static extern IntPtr GetProcAddress(Win32LibraryHandle library, string name);

        [DllImport("kernel32", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool FreeLibrary(IntPtr library);
    }
}
