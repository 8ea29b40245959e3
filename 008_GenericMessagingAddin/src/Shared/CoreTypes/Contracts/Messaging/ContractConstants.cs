namespace GenericMessagingAddin.Shared.CoreTypes.Contracts.Messaging
{
    public static class ContractConstants
    {
        public static class Get
        {
            public const string ContractName = "SystemManagement.Messaging";
            public const string CommandNameSetMessagingPreference = "Set-MessagingPreference";
            public const string CommandNameReceiveMessageAction = "Receive-MessageAction";
        }
    }
}
