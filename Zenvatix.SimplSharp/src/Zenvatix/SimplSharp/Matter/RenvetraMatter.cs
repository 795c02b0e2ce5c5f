/*
 * Subclass of MatterController whose constructor, after the base constructor runs, fills any unset
 * Logger sink and MatterPlatform licence and Thread route providers with Crestron implementations,
 * keeping ones already assigned.
 */
using Crestron.SimplSharp;
using Zenvatix.Matter.Control;
using Zenvatix.Matter.Shared;

namespace Zenvatix.SimplSharp.Matter
{
    public class RenvetraMatter : MatterController
    {
        public RenvetraMatter() : base()
        {
            if (Logger.Sink == null)
                Logger.Sink = new CrestronLogSink();

            if (MatterPlatform.Licence == null)
                MatterPlatform.Licence = new CrestronLicenceProvider();

            if (MatterPlatform.ThreadRouteConfigurator == null)
                MatterPlatform.ThreadRouteConfigurator = new CrestronThreadRouteConfigurator();
        }
    }
}
