/*
 * Callback that receives subscription data as a raw byte array.
 */
using Zenvatix.Matter.Core.Connection;

namespace Zenvatix.Matter.Core.Utilities;

public delegate void SubscribeDataMessageDelegate(byte[] data);
