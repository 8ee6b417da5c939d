using System.Windows.Forms;

namespace WirelessWizard
{
    /// <summary>
    /// Base form of the console's dialogs (PresetPassPhrase).
    /// </summary>
    public class XpForm : Form
    {
    }
}
