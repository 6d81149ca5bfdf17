/*
 * Declares the Win32 token and registry-hive imports, constants and structures that Main uses to
 * enable the restore and backup privileges on its own process token, then load and unload a hive
 * file under HKEY_USERS. The static fields hold state shared across those calls: the token handle,
 * and the two privilege blocks that must be filled in before each is passed to
 * AdjustTokenPrivileges.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.VisualBasic.CompilerServices;



namespace Vacuum
{
    [StandardModule]
    internal sealed class API
    {
        [DllImport("kernel32")]
        public static extern IntPtr GetCurrentProcess();

        [DllImport("advapi32",SetLastError =true)]
        public static extern int OpenProcessToken(IntPtr ProcessHandle, uint DesiredAccess, ref IntPtr TokenHandle);

        [DllImport("advapi32", CharSet = System.Runtime.InteropServices.CharSet.Ansi, SetLastError = true)]
        public static extern int LookupPrivilegeValue(string lpSystemName, string lpName, ref LUID lpLuid);

        [DllImport("advapi32", CharSet = System.Runtime.InteropServices.CharSet.Ansi, SetLastError = true)]
        public static extern int AdjustTokenPrivileges(IntPtr TokenHandle, int DisableAllPrivileges, ref TOKEN_PRIVILEGES NewState, int BufferLength, ref TOKEN_PRIVILEGES PreviousState, ref int ReturnLength);

        public const UInt32 TOKEN_ADJUST_PRIVILEGES = 0x20;
        public const UInt32 TOKEN_QUERY = 0x8;
        public const UInt32 SE_PRIVILEGE_ENABLED = 0x2;

        //--- Need to undo the key or it stays loaded after process close
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int RegLoadKey(int hKey, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpSubKey, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpFile);

        /// <summary>
        /// The predefined HKEY_USERS handle value is larger than int.MaxValue, so unchecked
        /// reinterprets its bits as a negative int to fit the int hKey parameter of RegLoadKey and
        /// RegUnLoadKey.
        /// </summary>
        public const int HKEY_USERS = unchecked((int)0x80000003);
        public const string SE_RESTORE_NAME = "SeRestorePrivilege";
        public const string SE_BACKUP_NAME = "SeBackupPrivilege";
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int RegUnLoadKey(int hKey, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpSubKey);

        public static string strKeyName;
        public static IntPtr MyToken;

        public struct LUID
        {
            uint lowPart;
            int highPart;
        }

        public struct LUID_AND_ATTRIBUTES
        {
            public LUID luid;
            public uint attributes;
        }
        /// <summary>
        /// Matches the native layout with room for exactly one privilege, so PrivilegeCount must be
        /// 1. Size() returns 16 bytes (4 for the count, 8 for the LUID, 4 for the attributes),
        /// which is passed as BufferLength.
        /// </summary>
        public struct TOKEN_PRIVILEGES
        {
            public uint PrivilegeCount;
            public LUID_AND_ATTRIBUTES Privileges;
            public int Size()
            {
                return Marshal.SizeOf(this);
            }
        }
        public static TOKEN_PRIVILEGES TP1;
        public static TOKEN_PRIVILEGES TP2;

        public static IntPtr hBlob;
    }
}
