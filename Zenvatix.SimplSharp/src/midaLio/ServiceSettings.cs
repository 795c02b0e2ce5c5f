/*
 * Plain holder for three strings and two flags, each with a getter and setter and no validation;
 * unset strings read as null and flags as false. LicenceManager's settings constructor reads them
 * as OEM code, firmware version, model name and the SIMPL and console flags.
 */
namespace midaLio
{
    internal sealed class ServiceSettings
    {
        private string primaryValue;
        private string secondaryValue;
        private string tertiaryValue;
        private bool flagOne;
        private bool flagTwo;

        public string GetPrimaryValue()
        {
            return primaryValue;
        }

        /// <summary>
        /// Setters overwrite without checks; LicenceManager only sees the values present when it is
        /// constructed.
        /// </summary>
        public void SetPrimaryValue(string value)
        {
            primaryValue = value;
        }

        public string GetSecondaryValue()
        {
            return secondaryValue;
        }

        public void SetSecondaryValue(string value)
        {
            secondaryValue = value;
        }

        public string GetTertiaryValue()
        {
            return tertiaryValue;
        }

        public void SetTertiaryValue(string value)
        {
            tertiaryValue = value;
        }

        public bool GetFlagOne()
        {
            return flagOne;
        }

        public void SetFlagOne(bool value)
        {
            flagOne = value;
        }

        public bool GetFlagTwo()
        {
            return flagTwo;
        }

        public void SetFlagTwo(bool value)
        {
            flagTwo = value;
        }
    }
}
