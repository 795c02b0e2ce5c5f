/*
 * Supplies the device library with licence checks by returning a new midaLio.LicenceChecker on
 * every call.
 */
using Zenvatix.Matter.Control;
namespace Zenvatix.SimplSharp.Matter
{
    public class CrestronLicenceProvider : ILicenceProvider
    {
        public CrestronLicenceProvider() { }
        public IDeviceLicence CreateDeviceLicence()
        {
            return new midaLio.LicenceChecker();
        }
    }
}
