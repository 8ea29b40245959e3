namespace SecurityCenter.Services.WinProps
{
    public enum BitLockervolumeStatus
    {
        FullyDecrypted = 0,               // system is fully decrypted (encryption %: 0)
        FullyEncrypted = 1,               // system is fully encrypted (encryption %: 100)
        EncryptionInProgress = 2,         // system is currently being encrypted
        DecryptionInProgress = 3,         // system is currently being decrypted
        EncryptionSuspended = 4,          // system encryption is being suspended (may already be suspended)
        DecryptionSuspended = 5,          // system decryption is being suspended (may already be suspended)
        FullyEncryptedWipeInProgress = 6, // system is fully encrypted with wipe free space operation in progress
        FullyEncryptedWipeSuspended = 7   // system is fully encrypted with wipe free space operation suspended
    }
}
