namespace Core.Dism
{
    // Messages specific to progress reporting
    // dwParm1 = current
    // dwParm2 = total
    // dwUser = points to user data allocated
    public delegate void DismProgressCallback(
        uint current,
        uint total,
        System.IntPtr userData);
}
