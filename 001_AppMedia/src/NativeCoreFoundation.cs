/*
 * Converts values between CoreFoundation objects and managed .NET values through P/Invoke, and
 * reads and writes property lists as byte arrays or through an AfcFileStream. Reading goes through
 * CFObjectToManagedObject. It picks a converter by the object's CoreFoundation type ID and
 * recurses through dictionaries and arrays. Writing goes through ManagedObjectToCFObject, which
 * picks a creator by the managed runtime type and recurses the same way. Most readers take a
 * release flag: when it is true they release the object passed in, while nested elements are
 * converted with release false because their container still owns them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Common.WinInterop;

namespace App.Media
{
    /// <summary>
    /// Contains native methods for working with CoreFoundation, MobileDevice and associated types.
    /// </summary>
    public sealed class NativeCoreFoundation
    {
        #region CoreFoundation Methods

        /// <summary>
        /// Takes a zero-terminated byte string; CreateCFStringUni builds one with
        /// GetNullTerminatedUtf8Bytes before calling it.
        /// </summary>
        [DllImport("CoreFoundation.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern IntPtr __CFStringMakeConstantString([MarshalAs(UnmanagedType.LPArray)]byte[] cstr);

        /// <summary>
        /// Creates an immutable string with the specified encoding interpretation.
        /// </summary>
        /// <param name="alloc">The CoreFoundation heap to use to allocate memory for the CFString. Typically, you accept the default memory type provided by the IntPtr.Zero parameter.</param>
        /// <param name="bytes">The bytes to copy for the new string.</param>
        /// <param name="numBytes">The number of bytes to be used from bytes to create the string.</param>
        /// <param name="encoding">The encoding of the bytes parameter.</param>
        /// <param name="isExternalRepresentation">If true, bytes may contain a byte-order mark that is honored for endian-specific encodings.</param>
        [DllImport("CoreFoundation.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern IntPtr
            CFStringCreateWithBytes(
            IntPtr alloc,
            [MarshalAs (UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1, SizeParamIndex = 2)]byte[] bytes,
            int numBytes,
            CFStringEncoding encoding,
            bool isExternalRepresentation);

        /// <summary>
        /// Reads cStr up to its first zero byte, so the array passed must end in a zero, which
        /// CreateCFStringUnique supplies.
        /// </summary>
        [DllImport("CoreFoundation.dll", EntryPoint = "CFStringCreateWithCString", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern IntPtr
            CFStringCreateWithCString(
            IntPtr alloc,
            [MarshalAsAttribute(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1)] Byte[] cStr,
            CFStringEncoding encoding);


        /// <summary>
        /// Returns the count of UTF-16 code units, not bytes; the string readers size their UTF-8
        /// buffers from it as three bytes per unit plus one.
        /// </summary>
        [DllImport("CoreFoundation.dll", EntryPoint = "CFStringGetLength", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int CFStringGetLength(IntPtr theString);

        /// <summary>
        /// Writes a zero-terminated string into buffer and returns false if it does not fit in
        /// bufferSize bytes or cannot be converted; both callers turn false into an empty string.
        /// </summary>
        [DllImport("CoreFoundation.dll", EntryPoint = "CFStringGetCString", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern bool CFStringGetCString(IntPtr theString, IntPtr buffer, int bufferSize, CFStringEncoding encoding);

        /// <summary>
        /// Returns the number of characters converted and reports in usedBufLen how many bytes were
        /// written; CFStringToString copies exactly usedBufLen bytes, so no terminator is needed.
        /// </summary>
        [DllImport("CoreFoundation.dll", EntryPoint = "CFStringGetBytes", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int CFStringGetBytes(
            IntPtr theString,
            CFRange range,
            CFStringEncoding encoding,
            byte lossByte,
            bool isExternalRepresentation,
            IntPtr buffer,
            int maxBufLen,
            out int usedBufLen);

        [DllImport("CoreFoundation.dll", EntryPoint = "CFStringGetCStringPtr", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern IntPtr CFStringGetCStringPtr(IntPtr theString, CFStringEncoding encoding);

        /// <summary>
        /// Together with CFDictionaryGetKeysAndValues below, lets the dictionary readers size two
        /// parallel arrays from the count and then have them filled in one call.
        /// </summary>
        [DllImport("CoreFoundation.dll", EntryPoint = "CFDictionaryGetCount", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int CFDictionaryGetCount(IntPtr theDict);

        /// <summary>
        /// Fills keys and values at matching indexes, so both arrays must hold at least as many
        /// entries as the dictionary's count.
        /// </summary>
        [DllImport("CoreFoundation.dll", EntryPoint = "CFDictionaryGetKeysAndValues", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern void CFDictionaryGetKeysAndValues(IntPtr theDict, IntPtr[] keys, IntPtr[] values);

        [DllImport("CoreFoundation.dll", EntryPoint = "CFDictionaryCreate", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern IntPtr CFDictionaryCreate(IntPtr allocator, IntPtr[] keys, IntPtr[] values, int numValues, IntPtr keyCB, IntPtr valueCB);

        [DllImport("CoreFoundation.dll", EntryPoint = "CFBooleanGetValue", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern IntPtr CFBooleanGetValue(IntPtr boolean);

        [DllImport("CoreFoundation.dll", EntryPoint = "CFNumberGetType", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern CFNumberType CFNumberGetType(IntPtr number);

        /// <summary>
        /// Writes the number's value, in the representation named by theType, to valueptr;
        /// CFNumberToManagedNumber passes an 8-byte buffer.
        /// </summary>
        [DllImport("CoreFoundation.dll", EntryPoint = "CFNumberGetValue", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern bool CFNumberGetValue(IntPtr number, CFNumberType theType, IntPtr valueptr);

        /// <summary>
        /// Reads the value from valueptr in the representation named by theType;
        /// CreateCFNumber(object, CFNumberType) points it at a pinned boxed value.
        /// </summary>
        [DllImport("CoreFoundation.dll", EntryPoint = "CFNumberCreate", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern IntPtr CFNumberCreate(IntPtr allocator, CFNumberType theType, IntPtr valueptr);

        [DllImport("CoreFoundation.dll", EntryPoint = "CFArrayGetCount", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int CFArrayGetCount(IntPtr theArray);

        /// <summary>
        /// Copies the element pointers in range into values, which must have room for range.Length
        /// entries.
        /// </summary>
        [DllImport("CoreFoundation.dll", EntryPoint = "CFArrayGetValues", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern void CFArrayGetValues(IntPtr theArray, CFRange range, IntPtr[] values);

        /// <summary>
        /// The callbacks argument decides how elements are retained; CreateCFArrayFromArray passes
        /// the address of the exported kCFTypeArrayCallBacks table.
        /// </summary>
        [DllImport("CoreFoundation.dll", EntryPoint = "CFArrayCreate", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern IntPtr CFArrayCreate(IntPtr allocator, IntPtr[] values, int numValues, IntPtr callbacks);

        /// <summary>
        /// The managed array is marshaled with length as its size, so only the first length bytes
        /// reach native code.
        /// </summary>
        [DllImport("CoreFoundation.dll", EntryPoint = "CFDataCreate", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern IntPtr
            CFDataCreate(
            IntPtr allocator,
            [MarshalAsAttribute(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1, SizeParamIndex = 2)] Byte[] bytes,
            int length);

        [DllImport("CoreFoundation.dll", EntryPoint = "CFDataGetLength", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int CFDataGetLength(IntPtr theData);

        /// <summary>
        /// The returned pointer points into the data object's own storage and is valid only while
        /// that object lives, which is why CFDataToByteArray copies the bytes before releasing.
        /// </summary>
        [DllImport("CoreFoundation.dll", EntryPoint = "CFDataGetBytePtr", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern IntPtr CFDataGetBytePtr(IntPtr theData);

        /// <summary>
        /// The callers pass zero for format and error, so the detected format is not reported and a
        /// parse failure shows up only as a zero return.
        /// </summary>
        [DllImport("CoreFoundation.dll", EntryPoint = "CFPropertyListCreateWithData", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern IntPtr
            CFPropertyListCreateWithData(
            IntPtr allocator,
            IntPtr data,
            PropertyListMutability options,
            IntPtr format,
            IntPtr error);

        /// <summary>
        /// Returns a new data object owning the serialized bytes, or zero on failure; the callers
        /// hand it to CFDataToByteArray with release true.
        /// </summary>
        [DllImport("CoreFoundation.dll", EntryPoint = "CFPropertyListCreateData", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern IntPtr
            CFPropertyListCreateData(
            IntPtr allocator,
            IntPtr propertyList,
            PropertyListFormat format,
            int options,
            IntPtr error);

        /// <summary>
        /// The returned ID is compared with the per-type IDs below to choose a conversion; those
        /// IDs are fetched again on each comparison rather than cached.
        /// </summary>
        [DllImport("CoreFoundation.dll", EntryPoint = "CFGetTypeID", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int CFGetTypeID(IntPtr pointer);

        [DllImport("CoreFoundation.dll", EntryPoint = "CFStringGetTypeID", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int CFStringGetTypeID();

        [DllImport("CoreFoundation.dll", EntryPoint = "CFNumberGetTypeID", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int CFNumberGetTypeID();

        [DllImport("CoreFoundation.dll", EntryPoint = "CFBooleanGetTypeID", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int CFBooleanGetTypeID();

        [DllImport("CoreFoundation.dll", EntryPoint = "CFDictionaryGetTypeID", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int CFDictionaryGetTypeID();

        [DllImport("CoreFoundation.dll", EntryPoint = "CFArrayGetTypeID", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int CFArrayGetTypeID();

        [DllImport("CoreFoundation.dll", EntryPoint = "CFDataGetTypeID", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int CFDataGetTypeID();

        /// <summary>
        /// Wrapped by ReleaseCFObject, which skips zero pointers.
        /// </summary>
        [DllImport("CoreFoundation.dll", EntryPoint = "CFRelease", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern void CFRelease(IntPtr pointer);

        #endregion   ///PInvoke CoreFoundation Methods    


        #region MobileDevice Methods

        /// <summary>
        /// CFDictionaryToStringDictionary calls this repeatedly on a handle and treats a return of
        /// 0 as one pair read, whose key and value pointers it reads as zero-terminated UTF-8
        /// bytes.
        /// </summary>
        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int AFCKeyValueRead(IntPtr h, out IntPtr key, out IntPtr dataType);

        /// <summary>
        /// Called from a finally block, so the handle is closed whether the reading loop ends
        /// normally or throws.
        /// </summary>
        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int AFCKeyValueClose(IntPtr h);  

        #endregion   //PInvoke MobileDevice Methods

        #region Utility Methods

        /// <summary>
        /// Builds the UTF-8 bytes of cstr followed by one zero byte, as the C-string entry points
        /// require.
        /// </summary>
        private static Byte[] GetNullTerminatedUtf8Bytes(string cstr)
        {
            var temp = System.Text.Encoding.UTF8.GetBytes(cstr);
            // A new array is zero-filled, so the extra last slot is the terminator; "abc" gives 4
            // bytes, the last being 0.
            var result = new byte[temp.Length + 1];
            Buffer.BlockCopy(temp, 0, result, 0, temp.Length);
            return result;
        }
        /// <summary>
        /// Encodes a string as UTF-8 bytes
        /// </summary>        
        public static Byte[] GetUtf8Bytes(string cstr)
        {
            // No terminator is added; callers that need one use GetNullTerminatedUtf8Bytes
            // instead.
            return System.Text.Encoding.UTF8.GetBytes(cstr);
        }
        /// <summary>
        /// Creates a CFStringRef 
        /// </summary>        
        public static IntPtr CreateCFString(string cstr)
        {
            // The exact byte count is passed, so the input needs no terminator; the returned
            // string comes from a Create function and the caller must release it.
            var temp = GetUtf8Bytes(cstr);                  
            return CFStringCreateWithBytes(IntPtr.Zero, temp, temp.Length, CFStringEncoding.UTF8, false);
        }
        private static IntPtr CreateCFStringUni(string cstr)
        {
            // __CFStringMakeConstantString reads up to the first zero byte, so the terminator
            // added here is required.
            Byte[] bytes = GetNullTerminatedUtf8Bytes(cstr);
            return __CFStringMakeConstantString(bytes);
        }
        private static IntPtr CreateCFStringUnique(string cstr)
        {
            Byte[] bytes = GetNullTerminatedUtf8Bytes(cstr);
            // Same zero-terminated UTF-8 bytes, but through CFStringCreateWithCString, which
            // returns a new string the caller owns.
            return CFStringCreateWithCString(IntPtr.Zero, bytes, CFStringEncoding.UTF8);
        }

        /// <summary>
        /// Converts a CFStringRef to a managed string
        /// </summary>
        public static String CFStringToString(IntPtr cfstr, bool release = true)
        {
            // A zero pointer returns null at once; the release flag has no effect in that case.
            if (cfstr != IntPtr.Zero)
            {
                String managed_str = null;
                IntPtr overflow_buffer = IntPtr.Zero;
                try
                {
                    int length = CFStringGetLength(cfstr);
                    // CFStringGetLength counts UTF-16 units, not bytes. One unit takes at most 3
                    // bytes in UTF-8, so "大" has length 1 and gets a 4-byte buffer.
                    overflow_buffer = Marshal.AllocHGlobal(sizeof(byte) * length * 3 + 1);
                    int usedBufLen;
                    // Converts the whole string to UTF-8 in one call; usedBufLen reports the bytes
                    // actually written, which can be fewer than the buffer holds, e.g. "abc" uses
                    // 3 of 10 bytes.
                    int result = CFStringGetBytes(cfstr, new CFRange { Length = length, Location = 0 }, CFStringEncoding.UTF8, 95, false, overflow_buffer, length * 3 + 1, out usedBufLen);

                    // A result of zero means no characters were converted, as for an empty string,
                    // and yields "" rather than null.
                    if (result > 0)
                    {
                        byte[] managedStrBytes = new byte[usedBufLen];
                        Marshal.Copy(overflow_buffer, managedStrBytes, 0, usedBufLen);
                        managed_str = System.Text.Encoding.UTF8.GetString(managedStrBytes);
                    }
                    else
                    {
                        managed_str = "";
                    }
                    // The release sits inside the try, so if any earlier step throws, the catch
                    // returns null and cfstr is not released.
                    if(release == true)
                        ReleaseCFObject(cfstr);
                }
                catch
                {
                    // Any exception, including a failed AllocHGlobal, becomes a null result
                    // instead of propagating.
                    managed_str = null;
                }
                finally
                {
                    // The unmanaged buffer is freed on every path, including after an exception.
                    if (overflow_buffer != IntPtr.Zero)
                        Marshal.FreeHGlobal(overflow_buffer);
                }
                return managed_str;
            }
            return null;
        }

        /// <summary>
        /// Converts a CFStringRef to a managed string
        /// </summary>
        public static String CFStringToStringViaCString(IntPtr cfstr, bool release = true)
        {
            if (cfstr != IntPtr.Zero)
            {
                String managed_str = null;
                IntPtr buffer = IntPtr.Zero;
                try
                {
                    int length = CFStringGetLength(cfstr);
                    // Same sizing as CFStringToString: three bytes per UTF-16 unit plus one for
                    // the terminator CFStringGetCString writes, so a 4-unit string gets 13 bytes.
                    int bufferSize = length * 3 + 1;
                    buffer = Marshal.AllocHGlobal(bufferSize);

                    if (CFStringGetCString(cfstr, buffer, bufferSize, CFStringEncoding.UTF8))
                    {
                        // Passing bufferSize bounds the terminator scan in CFStringBytesToString
                        // to the allocated buffer; the scan stops at the zero CFStringGetCString
                        // wrote.
                        managed_str = CFStringBytesToString(buffer, bufferSize);
                    }
                    else
                    {
                        managed_str = "";
                    }
                    // As in CFStringToString, the release is skipped when an earlier step in the
                    // try throws.
                    if (release == true)
                        ReleaseCFObject(cfstr);
                }
                catch
                {
                    managed_str = null;
                }
                finally
                {
                    if (buffer != IntPtr.Zero)
                        Marshal.FreeHGlobal(buffer);
                }
                return managed_str;
            }
            return null;
        }
        /// <summary>
        /// Converts a CFStringRef to a managed string without releasing it
        /// </summary>
        public static String CFStringToStringWithoutRelease(IntPtr cfstr)
        {
            // Works like CFStringToStringViaCString but never releases cfstr, so ownership stays
            // with the caller.
            if (cfstr != IntPtr.Zero)
            {
                String managed_str = null;
                IntPtr buffer = IntPtr.Zero;
                try
                {
                    int length = CFStringGetLength(cfstr);
                    buffer = Marshal.AllocHGlobal(length * 3 + 1);

                    if (CFStringGetCString(cfstr, buffer, length * 3 + 1, CFStringEncoding.UTF8))
                    {
                        // A length of -1 makes CFStringBytesToString scan for the terminator
                        // without a bound, relying on the terminator CFStringGetCString has just
                        // written.
                        managed_str = CFStringBytesToString(buffer, -1);
                    }
                    else
                    {
                        managed_str = "";
                    }
                }
                catch
                {
                    managed_str = null;
                }
                finally
                {
                    if (buffer != IntPtr.Zero)
                        Marshal.FreeHGlobal(buffer);
                }
                return managed_str;
            }
            return null;
        }
        /// <summary>
        /// Reads the character bytes stored inside a CFString object as UTF-8
        /// </summary>
        private static string ReadInlineCFString(IntPtr cfstr)
        {
            // Reads the characters straight out of the object's memory at a fixed offset from
            // cfstr instead of asking CoreFoundation for them, using the UTF-16 length as the byte
            // count.
            if (cfstr != IntPtr.Zero)
            {
                String managed_str;
                int length = CFStringGetLength(cfstr);
                // For length zero the array is empty and the result is "" without any memory read.
                Byte[] c = new byte[length];
                if (length > 0)
                {
                    Marshal.Copy(new IntPtr(cfstr.ToInt64() + 9), c, 0, length);
                    managed_str = System.Text.Encoding.UTF8.GetString(c);
                }
                else
                {
                    managed_str = "";
                }

                return managed_str;
            }
            return null;            
        }
        /// <summary>
        /// Converts a NULL terminated UTF-8 buffer to a C# string
        /// </summary>        
        public static String CFStringBytesToString(IntPtr buffer, int length = -1)
        {            
            // A zero buffer gives null in either mode.
            if (buffer != IntPtr.Zero)
            {
                // With a non-negative length the copy is bounded and decoding stops at the first
                // zero; "ab\0xyz" with length 6 gives "ab", and with no zero in range all length
                // bytes are decoded.
                if (length >= 0)
                {
                    byte[] bytes = new byte[length];
                    Marshal.Copy(buffer, bytes, 0, bytes.Length);
                    int size = 0;
                    while (size < bytes.Length && bytes[size] != 0)
                        size++;
                    return System.Text.Encoding.UTF8.GetString(bytes, 0, size);
                }
                else
                {
                    // With a negative length the bytes are counted up to the first zero before
                    // copying, so the buffer must be terminated.
                    int size = 0;
                    while(Marshal.ReadByte(buffer, size) != 0)                    
                        size++;
                            
                    byte[] bytes = new byte[size];
                    Marshal.Copy(buffer, bytes, 0, bytes.Length);
                    return System.Text.Encoding.UTF8.GetString(bytes);
                }

            }
            return null;
        }
        /// <summary>
        /// Reads key and value pairs from the handle with AFCKeyValueRead rather than the
        /// CFDictionary functions, collects them as strings, and closes the handle afterwards.
        /// </summary>
        public static Dictionary<string, string> CFDictionaryToStringDictionary(IntPtr inCFDict)
        {
            if (inCFDict != IntPtr.Zero)
            {
                try
                {
                    var outDict = new Dictionary<string, string>();
                    IntPtr key, value;
                    while (AFCKeyValueRead(inCFDict, out key, out value) == 0)
                    {
                        string keyString, valueString;
                        // An empty or whitespace key, or a zero key pointer, ends the loop early;
                        // the pairs read so far are still returned.
                        if (string.IsNullOrWhiteSpace(keyString = CFStringBytesToString(key, -1)))
                            break;
                        // A zero value pointer also stops reading, while an empty value string is
                        // kept.
                        if ((valueString = CFStringBytesToString(value, -1)) == null)
                            break;
                        // Add throws ArgumentException on a repeated key; the finally still closes
                        // the handle before the exception propagates.
                        outDict.Add(keyString, valueString);
                    }
                    return outDict;
                }
                finally
                {
                    int success = AFCKeyValueClose(inCFDict);
                }
            }
            return null;            
        }
        /// <summary>
        /// Converts a CFDictionary to a dictionary keyed by string, keeping only entries whose key
        /// is a CFString, and converts values recursively with CFObjectToManagedObject.
        /// </summary>
        public static Dictionary<string, object> CFDictionaryToStringObjectDictionary(IntPtr inCFDict, bool releasePlist = true)
        {
            if(inCFDict != IntPtr.Zero)
            {
                int dCount = CFDictionaryGetCount(inCFDict);

                // dCount presizes the dictionary and both pointer arrays, which
                // CFDictionaryGetKeysAndValues fills at matching indexes.
                var outDict = new Dictionary<string, object>(dCount);

                IntPtr[] keys = new IntPtr[dCount];
                IntPtr[] values = new IntPtr[dCount];

                CFDictionaryGetKeysAndValues(inCFDict, keys, values);
                for(int i = 0; i < dCount; i++)
                {
                    // Keys of any other type, such as a CFNumber key, are skipped without error.
                    if(CFGetTypeID(keys[i]) == CFStringGetTypeID())
                    {
                        // Keys and values obtained through CFDictionaryGetKeysAndValues are not
                        // owned by the caller, so they are converted with release false; only the
                        // dictionary itself is released.
                        string keyString = CFStringToString(keys[i], false);
                        if(keyString != null)
                        {
                            // A value of an unsupported type converts to null and is still stored
                            // under its key.
                            object valueObject = CFObjectToManagedObject(values[i], false);
                            outDict.Add(keyString, valueObject);
                        }                           
                    }
                }
                // When releasePlist is false, the caller keeps ownership of inCFDict.
                if(releasePlist)
                    ReleaseCFObject(inCFDict);

                return outDict;
            }
            return null;        
        }
        /// <summary>
        /// Works like CFDictionaryToStringObjectDictionary, but keys of any supported type are
        /// converted, so keys may be strings, boxed numbers, bools, byte arrays or nested
        /// collections.
        /// </summary>
        public static Dictionary<object, object> CFDictionaryToObjectDictionary(IntPtr inCFDict, bool releasePlist = true)
        {
            if (inCFDict != IntPtr.Zero)
            {
                int dCount = CFDictionaryGetCount(inCFDict);

                var outDict = new Dictionary<object, object>(dCount);

                IntPtr[] keys = new IntPtr[dCount];
                IntPtr[] values = new IntPtr[dCount];

                CFDictionaryGetKeysAndValues(inCFDict, keys, values);
                for (int i = 0; i < dCount; i++)
                {
                    object keyObject = CFObjectToManagedObject(keys[i], false);
                    // A key that converts to null, including one of an unsupported type, drops the
                    // whole entry.
                    if (keyObject != null)
                    {
                        var valueObject = CFObjectToManagedObject(values[i], false);
                        // Byte-array and collection keys compare by reference, so they never
                        // collide, while two keys that convert to equal managed values make Add
                        // throw.
                        outDict.Add(keyObject, valueObject);
                    }
                }
                if (releasePlist)
                    ReleaseCFObject(inCFDict);

                return outDict;
            }
            return null;
        }
        /// <summary>
        /// Builds a CFDictionary from any non-generic IDictionary, converting each key and value
        /// with ManagedObjectToCFObject.
        /// </summary>
        public static IntPtr CreateCFDictionaryFromDictionary(IDictionary dictionary)
        {
            if (dictionary != null)
            {
                List<IntPtr> keys = new List<IntPtr>();
                List<IntPtr> values = new List<IntPtr>();
                foreach (System.Collections.DictionaryEntry d in dictionary)
                {
                    IntPtr keyptr, valueptr;
                    // A pair is kept only if both key and value convert to a non-zero pointer; a
                    // null value or an unsupported type such as char drops the pair.
                    if ((keyptr = ManagedObjectToCFObject(d.Key)) != IntPtr.Zero)
                    {
                        if ((valueptr = ManagedObjectToCFObject(d.Value)) != IntPtr.Zero)
                        {
                            keys.Add(keyptr);
                            values.Add(valueptr);
                        }
                    }

                }
                // The kCFType callback tables make the new dictionary retain and release its keys
                // and values; an input with no convertible pairs gives an empty dictionary, not
                // zero.
                return CFDictionaryCreate(IntPtr.Zero, keys.ToArray(), values.ToArray(), keys.Count, GetCoreFoundationSymbol("kCFTypeDictionaryKeyCallBacks"), GetCoreFoundationSymbol("kCFTypeDictionaryValueCallBacks"));
            }
            return IntPtr.Zero;
        }
        /// <summary>
        /// Selects a converter by comparing the object's type ID with each supported type's ID and
        /// forwards the release flag; nested containers recurse back through here.
        /// </summary>
        public static Object CFObjectToManagedObject(IntPtr ptr, bool release = true)
        {
            if (ptr != IntPtr.Zero)
            {
                Object outObject;
                int plistType = CFGetTypeID(ptr);
                if (plistType == CFStringGetTypeID())
                {
                    outObject = CFStringToString(ptr, release);
                }
                else if (plistType == CFNumberGetTypeID())
                {
                    outObject = CFNumberToManagedNumber(ptr, release);
                }
                else if (plistType == CFBooleanGetTypeID())
                {
                    outObject = CFBooleanToNullableBool(ptr, release);
                }
                else if (plistType == CFDictionaryGetTypeID())
                {
                    outObject = CFDictionaryToObjectDictionary(ptr, release);
                }
                else if (plistType == CFArrayGetTypeID())
                {
                    outObject = CFArrayToObjectArray(ptr, release);
                }
                else if (plistType == CFDataGetTypeID())
                {
                    outObject = CFDataToByteArray(ptr, release);
                }
                else
                {
                    // Any other type ID, such as that of a CFDate, yields null, and in this branch
                    // ptr is not released even when release is true.
                    outObject = null;
                }
                return outObject;
            }
            return null;
        }
        /// <summary>
        /// Picks a creator by runtime type and returns a new CF object the caller must release, or
        /// zero for null or unsupported input.
        /// </summary>
        public static IntPtr ManagedObjectToCFObject(object inObject)
        {
            if (inObject != null)
            {
                // These are exact type tests, so a boxed enum, char or decimal matches none of
                // them; byte[] is tested before System.Array because a byte array is also an Array
                // and would otherwise become a CFArray of numbers instead of CFData.
                if (inObject is string) return CreateCFString((string)inObject);
                else if (inObject is byte) return CreateCFNumber((byte)inObject);
                else if (inObject is Int16) return CreateCFNumber((Int16)inObject);
                else if (inObject is UInt16) return CreateCFNumber((UInt16)inObject);
                else if (inObject is Int32) return CreateCFNumber((Int32)inObject);
                else if (inObject is UInt32) return CreateCFNumber((UInt32)inObject);
                else if (inObject is Int64) return CreateCFNumber((Int64)inObject);
                else if (inObject is UInt64) return CreateCFNumber((UInt64)inObject);
                else if (inObject is Single) return CreateCFNumber((Single)inObject);
                else if (inObject is Double) return CreateCFNumber((Double)inObject);
                else if (inObject is Boolean) return CreateCFBoolean((Boolean)inObject);
                else if (inObject is byte[]) return CreateCFDataFromBytes((byte[])inObject, -1);
                else if (inObject is System.Array) return CreateCFArrayFromArray((System.Array)inObject);
                else if (inObject is IDictionary) return CreateCFDictionaryFromDictionary((IDictionary)inObject);
                // Reached for any type not listed above, e.g. a List<T>, which is neither an Array
                // nor an IDictionary.
                return IntPtr.Zero;
            }
            return IntPtr.Zero;
        }
        /// <summary>
        /// Copies a CFData's bytes into a new managed array, giving an empty array for zero length
        /// and null when the byte pointer is zero.
        /// </summary>
        public static byte[] CFDataToByteArray(IntPtr ptr, bool release = true)
        {
            if (ptr != IntPtr.Zero)
            {
                byte[] outBytes;
                var byteLen = CFDataGetLength(ptr);
                if (byteLen == 0)
                {
                    outBytes = new byte[0];
                }
                else
                {
                    // The bytes are copied before the optional release because this pointer
                    // belongs to the data object.
                    var bytePtr = CFDataGetBytePtr(ptr);
                    if (bytePtr != IntPtr.Zero)
                    {
                        outBytes = new Byte[byteLen];
                        Marshal.Copy(bytePtr, outBytes, 0, byteLen);
                    }
                    else
                    {
                        outBytes = null;
                    }
                }
                if (release)
                    ReleaseCFObject(ptr);
                return outBytes;
            }
            return null;
        }

        /// <summary>
        /// Wraps bytes in a new CFData; a length of -1 means the whole array.
        /// </summary>
        public static IntPtr CreateCFDataFromBytes(byte[] bytes, int length = -1)
        {
            if (bytes != null)
            {
                // Any negative length passes this test and is replaced by bytes.Length; for a
                // 10-byte array, length 4 copies the first 4 bytes and length 12 returns zero.
                if (bytes.Length >= length)
                {
                    return CFDataCreate(IntPtr.Zero, bytes, length >= 0 ? length : bytes.Length);
                }
            }
            return IntPtr.Zero;
        }
        /// <summary>
        /// Converts a CFArray to an object[] of the same count, converting each element recursively
        /// without releasing it because the array owns its elements.
        /// </summary>
        public static Object[] CFArrayToObjectArray(IntPtr ptr, bool release = true)
        {
            if (ptr != IntPtr.Zero)
            {
                var arrayCount = CFArrayGetCount(ptr);
                Object[] outArray = new object[arrayCount];
                IntPtr[] array = new IntPtr[arrayCount];
                CFArrayGetValues(ptr, new CFRange { Location = 0, Length = arrayCount }, array);

                for (int i = 0; i < arrayCount; i++)
                {                    
                    // Unsupported elements become null entries, so indexes keep matching the CF
                    // array.
                    outArray[i] = CFObjectToManagedObject(array[i], false);
                }
               
                if (release)
                    ReleaseCFObject(ptr);

                return outArray;
            }
            return null;
        }
        public static IntPtr CreateCFArrayFromArray(Array array)
        {
            // Only one-dimensional arrays are accepted; a two-dimensional array returns zero.
            if (array != null && array.Rank == 1)
            {
                List<IntPtr> outArray = new List<IntPtr>();
                for (int i = 0; i < array.Length; i++)
                {
                    IntPtr ptr = ManagedObjectToCFObject(array.GetValue(i));
                    // Elements that fail to convert, nulls included, are left out, so the CFArray
                    // can be shorter; {1, null, 2} becomes a two-element array.
                    if (ptr != IntPtr.Zero)
                        outArray.Add(ptr);
                }
                
                // kCFTypeArrayCallBacks makes the new array retain its elements.
                return CFArrayCreate(IntPtr.Zero, outArray.ToArray(), outArray.Count, GetCoreFoundationSymbol("kCFTypeArrayCallBacks"));
            }
            return IntPtr.Zero;
        }
        /// <summary>
        /// Maps a CFBoolean to true or false by pointer identity with the shared kCFBooleanTrue and
        /// kCFBooleanFalse objects; any other pointer gives null.
        /// </summary>
        public static Nullable<bool> CFBooleanToNullableBool(IntPtr ptr, bool release = true)
        {
            Nullable<bool> outBool;
            if (ptr != IntPtr.Zero)
            {
                // CreateCFBoolean reads the shared constants instead of allocating, so these two
                // pointers need no release.
                IntPtr cfTrue = CreateCFBoolean(true);
                IntPtr cfFalse = CreateCFBoolean(false);
                if (ptr == cfTrue)
                {
                    outBool = true;
                }
                else if (ptr == cfFalse)
                {
                    outBool = false;
                }
                else
                {
                    outBool = null;
                }

                if (release)
                    ReleaseCFObject(ptr);
            }
            else
            {
                outBool = null;
            }

            return outBool;
        }
        public static IntPtr CreateCFBoolean(bool inbool)
        {
            // Returns the shared boolean object read from the exported constant, or zero if the
            // symbol cannot be found; no new reference is created.
            String str = (inbool == true) ? "kCFBooleanTrue" : "kCFBooleanFalse";                       
            IntPtr out_ptr = ReadCoreFoundationConstant(str);
            return out_ptr;
        }
        public static object CFNumberToManagedNumber(IntPtr ptr, bool release = true)
        {
            if (ptr != IntPtr.Zero)
            {
                try
                {
                    // Asks the number for its own stored type, fetches the value in that type into
                    // an 8-byte unmanaged buffer, and returns it boxed as the managed type the
                    // switch chooses.
                    var type = CFNumberGetType(ptr);
                    var bytes = Marshal.AllocHGlobal(8);

                    // If CFNumberGetValue returns false, control falls through to the final return
                    // null.
                    if (CFNumberGetValue(ptr, type, bytes))
                    {
                        byte[] num = new byte[8];
                        Marshal.Copy(bytes, num, 0, num.Length);
                        Marshal.FreeHGlobal(bytes);

                        switch (type)
                        {
                            case CFNumberType.Int8:
                            case CFNumberType.SInt8:
                                return num[0];
                            case CFNumberType.Int16:
                            case CFNumberType.SInt16:
                                return BitConverter.ToInt16(num, 0);
                            case CFNumberType.Int32:
                            case CFNumberType.SInt32:
                            case CFNumberType.SInt64:
                            case CFNumberType.NSInteger:
                            case CFNumberType.CGFloat:
                                return BitConverter.ToInt32(num, 0);
                            case CFNumberType.Int64:
                            case CFNumberType.Float:
                                return BitConverter.ToInt64(num, 0);

                            case CFNumberType.Float32:
                            case CFNumberType.Double:
                            case CFNumberType.Float80:
                                return BitConverter.ToSingle(num, 0);
                            case CFNumberType.Float64:
                            case CFNumberType.CFIndex:
                                return BitConverter.ToDouble(num, 0);

                            default:
                                return BitConverter.ToInt32(num, 0);
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    // The finally runs after every return inside the try, so with release true the
                    // number is released on success, failure and exception alike.
                    if (release)
                        ReleaseCFObject(ptr);
                }
            }
            return null;
        }
        public static IntPtr CreateCFNumber(double value)
        {
            // The public overloads box the value and name the CFNumberType it is to be read as;
            // the private overload makes the native call.
            return CreateCFNumber((object)value, CFNumberType.Float64);
        }
        public static IntPtr CreateCFNumber(float value)
        {
            return CreateCFNumber((object)value, CFNumberType.Float32);
        }
        public static IntPtr CreateCFNumber(long value)
        {
            return CreateCFNumber((object)value, CFNumberType.Int64);
        }
        public static IntPtr CreateCFNumber(ulong value)
        {
            return CreateCFNumber((object)value, CFNumberType.Int64);
        }
        public static IntPtr CreateCFNumber(int value)
        {
            return CreateCFNumber((object)value, CFNumberType.Int32);
        }
        public static IntPtr CreateCFNumber(uint value)
        {
            return CreateCFNumber((object)value, CFNumberType.Int32);
        }
        public static IntPtr CreateCFNumber(short value)
        {
            return CreateCFNumber((object)value, CFNumberType.Int16);
        }
        public static IntPtr CreateCFNumber(ushort value)
        {
            return CreateCFNumber((object)value, CFNumberType.Int16);
        }
        public static IntPtr CreateCFNumber(byte value)
        {
            return CreateCFNumber((object)value, CFNumberType.Int8);
        }
        /// <summary>
        /// Pins the boxed value so its address stays fixed while CFNumberCreate reads from it, and
        /// frees the handle in finally once the call returns.
        /// </summary>
        private static IntPtr CreateCFNumber(object value, CFNumberType type)
        {
            IntPtr result;
            GCHandle handle = default(GCHandle);
            try
            {
                handle = GCHandle.Alloc(value, GCHandleType.Pinned);
                result = CFNumberCreate(IntPtr.Zero, type, handle.AddrOfPinnedObject());
            }
            catch
            {
                // An exception while pinning or creating gives zero.
                result = IntPtr.Zero;
            }
            finally
            {
                handle.Free();
            }
            return result;
        }
        /// <summary>
        /// Serializes a CF property-list object to binary bytes; the intermediate CFData is always
        /// released inside CFDataToByteArray, and cfData itself only when release is true.
        /// </summary>
        public static byte[] SerializeToBinaryPropertyList(IntPtr cfData, bool release = true)
        {
            if (cfData != IntPtr.Zero)
            {
                byte[] outBytes = CFDataToByteArray(CFPropertyListCreateData(IntPtr.Zero, cfData, PropertyListFormat.Binary, 0, IntPtr.Zero), true);
                if(release)
                    ReleaseCFObject(cfData);
                return outBytes;
                    
            }                       
            return null;            
        }  
        /// <summary>
        /// Parses property-list bytes into a new immutable CF object the caller owns; the temporary
        /// CFData is released right after parsing, and bytes that fail to parse give zero.
        /// </summary>
        public static IntPtr CreatePropertyListFromBytes(byte[] bytes)
        {
            var dataPtr = CreateCFDataFromBytes(bytes, -1);
            if (dataPtr != IntPtr.Zero)
            {
                IntPtr plist = CFPropertyListCreateWithData(IntPtr.Zero, dataPtr, PropertyListMutability.Immutable, IntPtr.Zero, IntPtr.Zero);
                ReleaseCFObject(dataPtr);
                return plist;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Collects the stream's whole content in a MemoryStream, then parses the bytes through
        /// ReadPropertyListFromData, which releases the temporary CFData.
        /// </summary>
        public static Object ReadPropertyListFromStream(AfcFileStream input)
        {
            Object result;
            MemoryStream plist = new MemoryStream();
            try
            {
                if(input != null)
                {
                    // A false result from CopyTo, like a null stream, gives null without parsing.
                    if (input.CopyTo(plist, 4096, false) == true)
                    {
                        IntPtr plistPtr = CreateCFDataFromBytes(plist.ToArray(), -1);
                        result = ReadPropertyListFromData(plistPtr, true);
                    }
                    else
                    {
                        result = null;
                    }
                }
                else
                {
                    result = null;
                }
            }
            finally
            {
                // The memory stream is closed on every path, exceptions included.
                plist.Close();
            }
            return result;
        }
        /// <summary>
        /// Parses a CFData as a property list and converts the result to managed objects, always
        /// releasing the parsed object; a failed parse yields a zero pointer and so null.
        /// </summary>
        public static Object ReadPropertyListFromData(IntPtr cfData, bool release = true)
        {
            if (cfData != IntPtr.Zero)
            {
                Object outArray = CFObjectToManagedObject(CFPropertyListCreateWithData(IntPtr.Zero, cfData, PropertyListMutability.Immutable, IntPtr.Zero, IntPtr.Zero), true);
                if(release)
                    ReleaseCFObject(cfData);
                return outArray;
            }                        
            return null;
        }
        /// <summary>
        /// Serializes inObject as XML unless binaryVersion is true and copies the bytes into the
        /// stream; returns false for a null stream or when serialization produced nothing.
        /// </summary>
        public static bool WritePropertyListToStream(AfcFileStream input, object inObject, bool binaryVersion = false)
        {
            if (input != null)
            {
                IntPtr plistPtr = CreatePropertyListData(inObject, binaryVersion);
                Byte[] bytes = CFDataToByteArray(plistPtr, true);
                // bytes is null when CreatePropertyListData returned zero, because
                // CFDataToByteArray returns null for a zero pointer.
                if (bytes != null)
                    return input.CopyFrom(new MemoryStream(bytes), 4096, true);
            }
            return false;
        }           
        /// <summary>
        /// Converts inObject to a temporary CF object, serializes it to a new CFData that the
        /// caller owns, and releases the temporary object right after.
        /// </summary>
        public static IntPtr CreatePropertyListData(object inObject, bool binaryVersion = false)
        {
            IntPtr plistPtr = ManagedObjectToCFObject(inObject);
            if (plistPtr != IntPtr.Zero)
            {
                PropertyListFormat format = binaryVersion ? PropertyListFormat.Binary : PropertyListFormat.Xml;
                IntPtr data = CFPropertyListCreateData(IntPtr.Zero, plistPtr, format, 0, IntPtr.Zero);
                ReleaseCFObject(plistPtr);
                return data;
            }
            return IntPtr.Zero;
        }
        /// <summary>
        /// The exported constant is a variable that holds an object pointer, so the symbol address
        /// is dereferenced once to reach the object itself.
        /// </summary>
        private static IntPtr ReadCoreFoundationConstant(string symbolName)
        {
            IntPtr symbol = GetCoreFoundationSymbol(symbolName);
            if (symbol != IntPtr.Zero)
            {
                return Marshal.ReadIntPtr(symbol);
            }
            return IntPtr.Zero;
        }
        /// <summary>
        /// Loads the library named by the string table entry and looks the exported symbol up by
        /// name; returns zero if either step fails.
        /// </summary>
        private static IntPtr GetCoreFoundationSymbol(string symbolName)
        {
            IntPtr module = NativeMethods.LoadLibrary(StringTable.Get(26533));
            if (module != IntPtr.Zero)
            {
                return NativeMethods.GetProcAddress(module, symbolName);
            }
            return IntPtr.Zero;
        }
        public static void ReleaseCFObject(IntPtr pointer)
        {
            if (pointer != IntPtr.Zero)
            {
                CFRelease(pointer);
            }
        }
        /// <summary>
        /// Reads the constant whose symbol name comes from the string table, through the same
        /// dereferencing path as the boolean constants.
        /// </summary>
        internal static IntPtr GetCFStringDefaultConstant()
        {
            return ReadCoreFoundationConstant(StringTable.Get(27671));
        }
        #endregion        

        /// <summary>
        /// Passed across the native boundary as int; Unicode and UTF16 share the value 256, so
        /// either name selects the same encoding.
        /// </summary>
        private enum CFStringEncoding : int
        {
            InvalidId = -1,
            MacRoman = 0,
            WindowsLatin1 = 1280,
            ISOLatin1 = 513,
            NextStepLatin = 2817,
            ASCII = 1536,
            Unicode = 256,
            UTF8 = 134217984,
            NonLossyASCII = 3071,
            UTF16 = 256,
            UTF16BE = 268435712,
            UTF16LE = 335544576,
            UTF32 = 201326848,
            UTF32BE = 402653440,
            UTF32LE = 469762304,
        }

        /// <summary>
        /// Both property-list parsers here pass only Immutable.
        /// </summary>
        private enum PropertyListMutability : int
        {
            Immutable = 0,
            MutableContainers = 1,
            MutableContainersAndLeaves = 2,
        }

        /// <summary>
        /// Laid out as two ints in declaration order and passed by value to CFStringGetBytes and
        /// CFArrayGetValues; Location is the first index and Length the count.
        /// </summary>
        private struct CFRange
        {
            public int Location;
            public int Length;
        }

        /// <summary>
        /// CFNumberGetType's result is read as this enum; Float80Alias repeats the value 16 of
        /// Float80, so the two names compare equal.
        /// </summary>
        private enum CFNumberType : int
        {
            Int8 = 1,
            Int16 = 2,
            Int32 = 3,
            Int64 = 4,
            Float32 = 5,
            Float64 = 6,
            SInt8 = 7,
            SInt16 = 8,
            SInt32 = 9,
            SInt64 = 10,
            Float = 11,
            Double = 12,
            CFIndex = 13,
            NSInteger = 14,
            CGFloat = 15,
            Float80 = 16,
            Float80Alias = 16,
        }

        /// <summary>
        /// CreatePropertyListData and SerializeToBinaryPropertyList choose only Xml or Binary.
        /// </summary>
        private enum PropertyListFormat : int
        {
            OpenStep = 1,
            Xml = 100,
            Binary = 200,
        }
    }
}
