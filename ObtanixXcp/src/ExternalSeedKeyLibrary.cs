/*
 * Loads a native seed-key library, binds its exported key-from-seed function through a cdecl
 * delegate, and uses it to turn a privilege and seed into a key. GetKey hands the native function
 * a fixed buffer and its capacity by reference. The function writes the key and reports its real
 * length, and only that many bytes are returned. A load failure or a non-success status is raised
 * as an exception.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Obtanix.Utility;

namespace Obtanix.Xcp
{
    public class ExternalSeedKeyLibrary
    {
        /// <summary>
        /// Sizes cross the native boundary as single bytes, so the key buffer is capped at the
        /// largest byte value.
        /// </summary>
        private const byte MaxKeySize = 255;
        private const string GetKeyFunctionName = "XCP_ComputeKeyFromSeed";

        /// <summary>
        /// Status codes returned by the native function; any value other than Success makes GetKey
        /// throw.
        /// </summary>
        private enum KeyFromSeedStatus : uint
        {
            Success = 0,
            PrivilegeNotAvailable = 1,
            InvalidSeedLength = 2,
            InsufficientKeyLength = 3,
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate KeyFromSeedStatus KeyFromSeedDelegate(
            byte privilege,
            byte seedSize, 
            byte[] seed,
            ref byte keySize,
            byte[] key);

        public ExternalSeedKeyLibrary(string path)
        {
            _library = Win32LibraryHandle.LoadLibrary(path);
            if (_library.IsInvalid == true)
                throw new ArgumentException(string.Format("Failed to load specified seed-key library ({0})", path), new Win32Exception());

            // SupportsStandardXcpGetKey reports whether this delegate was bound; GetKey invokes it
            // directly.
            _getKey = (KeyFromSeedDelegate)_library.GetFunction(GetKeyFunctionName, typeof(KeyFromSeedDelegate));
        }

        /// <summary>
        /// False when the library does not export XCP_ComputeKeyFromSeed.
        /// </summary>
        public bool SupportsStandardXcpGetKey
        {
            get { return _getKey != null; }
        }

        public byte[] GetKey(byte privilege, byte[] seed)
        {
            byte[] key = new byte[MaxKeySize];
            // Starts as the buffer capacity; the native side overwrites it with the number of key
            // bytes it wrote.
            byte keyLength = (byte) key.Length;

            KeyFromSeedStatus status = _getKey(privilege, (byte) seed.Length, seed, ref keyLength, key);
            if (status != KeyFromSeedStatus.Success)
                throw new Exception("XCP_ComputeKeyFromSeed failed: error " + status);

            // Trims the 255-byte buffer to the reported length, e.g. a reported length of 4 yields
            // a 4-byte key.
            byte[] result = new byte[keyLength];
            Buffer.BlockCopy(key, 0, result, 0, keyLength);
            return result;
        }

        private readonly Win32LibraryHandle _library;
        private readonly KeyFromSeedDelegate _getKey;
    }
}
