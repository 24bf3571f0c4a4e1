/*
 * Holds one credential's fields as managed, settable properties, with the secret kept as plain
 * string text in CredentialBlob.
 */
using System;
using System.Runtime.InteropServices.ComTypes;
using zentaLio.application.windsys;

namespace zentaLio.application.minezo
{
    public class ManagedCredential
    {
        public CRED_FLAGS Flags { get; set; }
        public CRED_TYPE Type { get; set; }
        public string? TargetName { get; set; }
        public string? Comment { get; set; }
        public FILETIME LastWritten { get; set; }
        public string? CredentialBlob { get; set; }
        public CRED_PERSIST Persist { get; set; }
        public CREDENTIAL_ATTRIBUTE[]? Attributes { get; set; }
        public string? TargetAlias { get; set; }
        public string? UserName { get; set; }

        public void SetPassword(string? password)
        {
            // Null or empty input is ignored, so an earlier password stays in place rather than
            // being cleared.
            if (!string.IsNullOrEmpty(password))
            {
                CredentialBlob = password;
            }
        }
    }
}
