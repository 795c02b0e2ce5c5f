/*
 * Holds a vendor id and product id pair as two settable 16-bit values, with no validation.
 */
namespace Zenvatix.Matter.Core.Commissioning.DeviceInformation
{
    /// <summary>
    /// Basic product identifying information for the device -> Vendor specific
    /// </summary>
    public class Product
    {
        /// <summary>
        /// The Zigbee Alliance Assigned code for the vendor who created the device
        /// </summary>
        public ushort VendorId { get; set; }

        /// <summary>
        /// Vendor specific model -> there are usually multiple of these
        /// </summary>
        public ushort ProductId { get; set; }

        /// <summary>
        /// Constructor for this object
        /// </summary>
        /// <param name="vendorId"></param>
        /// <param name="productId"></param>
        public Product(ushort vendorId, ushort productId)
        {
            // The constructor copies both values unchanged. Because the setters are public, either
            // value can be changed afterwards.
            VendorId = vendorId;
            ProductId = productId;
        }
    }
}
