namespace Interfaces.Dism
{
    /// <summary>
    /// Native DISM session handle, as handed out by <see cref="IDismSession.GetNative"/>.
    /// </summary>
    public interface IDismSessionNative
    {
    }
}
