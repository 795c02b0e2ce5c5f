/*
 * Stands in for Crestron SDK namespaces that the code imports but takes nothing from: one
 * placeholder type each, so that the namespace exists.
 */
namespace Crestron.SimplSharp.CrestronIO { internal static class Placeholder { } }
namespace Crestron.SimplSharp.CrestronSockets { internal static class Placeholder { } }
namespace Crestron.SimplSharp.Reflection { internal static class Placeholder { } }
namespace Crestron.SimplSharpPro { internal static class Placeholder { } }
namespace Crestron.SimplSharpPro.DeviceSupport { internal static class Placeholder { } }
namespace Crestron.SimplSharpPro.Diagnostics { internal static class Placeholder { } }
namespace Crestron.SimplSharpPro.CrestronThread { internal static class Placeholder { } }
namespace Crestron.SimplSharpPro.DM { internal static class Placeholder { } }
namespace Crestron.SimplSharpPro.UI { internal static class Placeholder { } }
namespace Crestron.SimplSharpPro.Keypads { internal static class Placeholder { } }
namespace Crestron.SimplSharpPro.EthernetCommunication { internal static class Placeholder { } }
