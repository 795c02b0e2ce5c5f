using Zenvatix.Matter.Core.Commissioning.Case;
using Zenvatix.Matter.Core.Commissioning.Case.Status;
using Zenvatix.Matter.Core.Utilities;
using Zenvatix.Matter.Core.Connection.Exchange;
using Zenvatix.Matter.Core.Pase.Connection.Management;
using Zenvatix.Matter.Core.Pase.Connection.Transport;
using Zenvatix.Matter.Shared;
using Zenvatix.Matter.Core.Utilities.Serialisation.Tlv;
