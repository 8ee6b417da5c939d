// Stand-in for the web admin of a Linksys WRT310N router (as the 006 driver LinksysWRT310N reads and posts it):
// the same pages and apply.cgi form as the WRT300N stand-in, under its own model name and firmware.
namespace Routers
{
    public class LinksysWRT310N : LinksysWRT300N
    {
        public override string Model { get { return "WRT310N"; } }
        public override string Firmware { get { return "v1.0.09"; } }
        protected override string ModelTitle { get { return "Wireless-N Gigabit Router"; } }
    }
}
