namespace WirelessWizard
{
    /// <summary>
    /// Where Spy writes its trace, warning, error and dump lines (Log is one).
    /// </summary>
    public interface SpyTarget
    {
        void Write(string text);
    }
}
