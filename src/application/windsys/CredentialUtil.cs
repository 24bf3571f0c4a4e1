/*
 * Stores, reads and deletes entries in the Windows credential store through the advapi32
 * CredWrite, CredRead and CredDelete functions. The public methods take or return
 * ManagedCredential. Private converters copy each field to or from the UnmanagedCredential layout
 * that the native calls use, turning the secret string into a UTF-16 byte block and the attribute
 * array into one contiguous native block. Write throws a WebException carrying the system error
 * text when the native call fails, Read returns null instead, and Delete reports nothing.
 */
using System;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using zentaLio.application.minezo;


namespace zentaLio.application.windsys {
    public static class CredentialUtil {
        private const string PROXY_ERROR_WRITE = "資格情報の登録に失敗しました。";
        private const string PROXY_ERROR_READ = "資格情報の取得に失敗しました。";
        private const string PROXY_ERROR_DELETE = "資格情報の削除に失敗しました。";

        [DllImport("kernel32.dll")]
        private static extern uint FormatMessage(uint dwFlags, IntPtr lpSource, uint dwMessageId, uint dwLanguageId, StringBuilder lpBuffer, int nSize, IntPtr Arguments);

        [DllImport("advapi32", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CredRead(string targetName, CRED_TYPE type, CRED_FLAGS flags, out IntPtr pCredential);

        [DllImport("advapi32", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CredWrite([In] ref UnmanagedCredential credential, [In] CRED_FLAGS flags);

        [DllImport("advapi32", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CredDelete(string targetName, CRED_TYPE type, CRED_FLAGS flags);

        public static void Write(ManagedCredential managedCred, CRED_FLAGS flags) {
            Write(ConvertToUnmanagedCredential(managedCred), flags);
        }

        private static void Write(UnmanagedCredential unmanagedCred, CRED_FLAGS flags) {
            // unmanagedCred is passed by reference because CredWrite takes a pointer to the
            // structure. The native blocks it points to were allocated in
            // ConvertToUnmanagedCredential.
            bool ret = CredWrite(ref unmanagedCred, flags);
            if (!ret) {
                throw new WebException(PROXY_ERROR_WRITE + "：" + GetErrorMessage(), WebExceptionStatus.ProxyNameResolutionFailure);
            }
        }

        public static void Delete(ManagedCredential cred) {
            Delete(cred.TargetName, cred.Type, cred.Flags);
        }

        private static void Delete(string targetName, CRED_TYPE type, CRED_FLAGS flags) {
            CredDelete(targetName, type, flags);
        }

        public static ManagedCredential Read(string targetName, CRED_TYPE type) {
            IntPtr credPtr = IntPtr.Zero;
            // Flags are passed as 0. Any failure, including an entry that does not exist, yields
            // null rather than an exception, so callers must test for null.
            bool ret = CredRead(targetName, type, 0, out credPtr);
            if (!ret) {
                return null;
            }

            return ConvertToManagedCredential(credPtr);
        }

        private static ManagedCredential ConvertToManagedCredential(IntPtr ptr) {
            UnmanagedCredential unmanagedCred = (UnmanagedCredential)Marshal.PtrToStructure(ptr, typeof(UnmanagedCredential));

            ManagedCredential managedCred = new ManagedCredential();

            managedCred.Flags = (CRED_FLAGS)unmanagedCred.Flags;
            managedCred.Type = (CRED_TYPE)unmanagedCred.Type;
            managedCred.TargetName = unmanagedCred.TargetName;
            managedCred.Comment = unmanagedCred.Comment;
            managedCred.LastWritten = unmanagedCred.LastWritten;
            // CredentialBlobSize counts bytes, and the blob holds UTF-16 text, so halving it gives
            // the character count. For example, a 10-byte blob reads back as a 5-character string.
            managedCred.CredentialBlob = Marshal.PtrToStringUni(unmanagedCred.CredentialBlob, (int)unmanagedCred.CredentialBlobSize / 2);
            managedCred.Persist = (CRED_PERSIST)unmanagedCred.Persist;
            // Attribute i is read from the base pointer plus i times the structure size. With a
            // count of 3 and size s, the reads happen at base, base+s and base+2s. A count of 0
            // gives an empty array, not null.
            managedCred.Attributes = Enumerable.Range(0, (int)unmanagedCred.AttributeCount)
                .Select(i => new IntPtr(unmanagedCred.Attributes.ToInt64() + (i * Marshal.SizeOf(typeof(CREDENTIAL_ATTRIBUTE)))))
                .Select(attr => (CREDENTIAL_ATTRIBUTE)Marshal.PtrToStructure(attr, typeof(CREDENTIAL_ATTRIBUTE))).ToArray();
            managedCred.TargetAlias = unmanagedCred.TargetAlias;
            managedCred.UserName = unmanagedCred.UserName;

            return managedCred;
        }

        private static UnmanagedCredential ConvertToUnmanagedCredential(ManagedCredential managedCred) {
            UnmanagedCredential unmanagedCred = new UnmanagedCredential();
            unmanagedCred.Flags = (uint)managedCred.Flags;
            unmanagedCred.Type = (uint)managedCred.Type;
            unmanagedCred.TargetName = managedCred.TargetName;
            unmanagedCred.Comment = managedCred.Comment;
            unmanagedCred.LastWritten = managedCred.LastWritten;
            // The size is the UTF-16 byte length without a terminator, so 'abc' gives 6, which
            // matches the halving done on read. A null CredentialBlob throws here.
            unmanagedCred.CredentialBlobSize = (uint)Encoding.Unicode.GetBytes(managedCred.CredentialBlob).Length;
            unmanagedCred.Persist = (uint)managedCred.Persist;
            unmanagedCred.TargetAlias = managedCred.TargetAlias;
            unmanagedCred.UserName = managedCred.UserName;
            unmanagedCred.AttributeCount = managedCred.Attributes != null ? (uint)managedCred.Attributes.Length : 0;
            unmanagedCred.Attributes = IntPtr.Zero;

            unmanagedCred.CredentialBlob = Marshal.StringToCoTaskMemUni(managedCred.CredentialBlob);
            // Attributes are copied into one CoTaskMem block laid out as an array of
            // CREDENTIAL_ATTRIBUTE, so the native side can index them. With null or empty
            // Attributes, the pointer stays IntPtr.Zero.
            if (unmanagedCred.AttributeCount != 0) {
                int attrSize = Marshal.SizeOf(typeof(CREDENTIAL_ATTRIBUTE));
                unmanagedCred.Attributes = Marshal.AllocCoTaskMem(attrSize * managedCred.Attributes.Length);
                for (int i = 0; i < managedCred.Attributes.Length; i++) {
                    Marshal.StructureToPtr(managedCred.Attributes[i], new IntPtr(unmanagedCred.Attributes.ToInt64() + (i * attrSize)), false);
                }
            }

            return unmanagedCred;
        }

        private static string GetErrorMessage() {
            // GetLastWin32Error returns the saved code because the imports set SetLastError =
            // true. It must be read before any other interop call can overwrite it.
            int errCode = Marshal.GetLastWin32Error();

            StringBuilder lpBuffer = new StringBuilder(255);
            FormatMessage(0x00001000, IntPtr.Zero, (uint)errCode, 0, lpBuffer, lpBuffer.Capacity, IntPtr.Zero);

            return lpBuffer.ToString();
        }
    }
}
