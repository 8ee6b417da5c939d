/*
 * Abstract logging contract with plain, error and warning text methods; Log implements all three.
 */
namespace WirelessWizard
{
    public abstract class GenericLog
    {
        abstract public void Write(string text);

        abstract public void Error(string text);

        abstract public void Warn(string text);
    }

} // end of namespace WirelessWizard
