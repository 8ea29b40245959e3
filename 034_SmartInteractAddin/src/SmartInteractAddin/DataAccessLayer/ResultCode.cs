namespace SmartInteractAddin.DataAccessLayer
{
    /// <summary>
    /// Return codes of the GestureInner.dll calls (SmartGestureWrapper): 0 is success.
    /// </summary>
    public enum ResultCode
    {
        MESSAGE_OK = 0
    }
}
