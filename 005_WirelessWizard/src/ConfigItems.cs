namespace WirelessWizard
{
    /// <summary>
    /// One entry of the list ConfigureForm offers: the item's id and the caption shown for it.
    /// </summary>
    public class ConfigItems
    {
        private ConfigItemIds id;
        private string caption;

        public ConfigItems(ConfigItemIds id, string caption)
        {
            this.id = id;
            this.caption = caption;
        }

        public ConfigItemIds Id
        {
            get { return id; }
        }

        // a list box shows the caption
        public override string ToString()
        {
            return caption;
        }
    }
}
