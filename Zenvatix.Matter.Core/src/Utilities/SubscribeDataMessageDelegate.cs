/*
 * Callback that receives subscription data as a raw byte array.
 */

namespace Zenvatix.Matter.Core.Utilities;

public delegate void SubscribeDataMessageDelegate(byte[] data);
