namespace GALTENEX.Optimization.IOS
{
    public enum Win32Error
    {
        ERROR_SUCCESS = 0
    }
}
