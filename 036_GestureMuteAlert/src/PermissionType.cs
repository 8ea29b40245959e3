namespace GestureMuteAlert
{
    /// <summary>
    /// Permission dialog type
    /// </summary>
    public enum PermissionType : int
    {
        /// <summary>
        /// The explicit values keep the numbers stable if the members are cast to or from int.
        /// </summary>
        Camera = 0,
        Microphone = 1
    }

}
