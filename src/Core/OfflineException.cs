namespace Core
{
    // Thrown by RestManager when the device has no network; callers take their offline path.
    public class OfflineException : Exception
    {
    }
}
