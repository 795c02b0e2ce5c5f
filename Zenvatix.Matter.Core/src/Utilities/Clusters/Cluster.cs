/*
 * Numeric cluster ids. The per-cluster attribute and command enums in this namespace give the ids
 * inside each cluster, and this enum says which cluster an id belongs to.
 */

namespace Zenvatix.Matter.Core.Utilities.Clusters;

    /// <summary>
    /// Left with the default int base because the ids run well above 0xFF, up to 0xBBCC, which a
    /// byte cannot hold. An unlisted id still casts in and keeps its number, but it has no name.
    /// </summary>
    public enum Cluster
        {
            /// <summary>
            /// Zero is the default of any Cluster field, so an unset value reads as Unknown rather
            /// than as a real cluster.
            /// </summary>
            Unknown = 0x0,

            /// <summary>
            /// Members are listed in ascending value order. Keeping that order when adding ids
            /// makes gaps visible and a duplicate value easy to spot.
            /// </summary>
            Identify = 0x03,
            Groups = 0x04,

            Scenes = 0x05,

            OnOff = 0x06,

            LevelControl = 0x08,

            /// <summary>
            /// Pairs with the DescriptorAttributes ids elsewhere in this namespace.
            /// </summary>
            Descriptor = 0x1D,

            Binding = 0x1E,

            AccessControl = 0x1F,

            Actions = 0x25,

            BasicInformation = 0x28,

            OtaSoftwareUpdateProvider = 0x29,

            OtaSoftwareUpdateRequestor = 0x2A,

            LocalisationConfiguration = 0x2B,

            TimeFormatLocalisation = 0x2C,

            UnitLocalisation = 0x2D,

            PowerSourceConfiguration = 0x2E,

            PowerSource = 0x2F,

            /// <summary>
            /// General and network commissioning pair with the attribute and command enums of the
            /// same names.
            /// </summary>
            GeneralCommissioning = 0x30,

            NetworkCommissioning = 0x31,

            DiagnosticLogs = 0x32,

            GeneralDiagnostics = 0x33,

            SoftwareDiagnostics = 0x34,

            ThreadNetworkDiagnostics = 0x35,

            WiFiNetworkDiagnostics = 0x36,

            EthernetNetworkDiagnostics = 0x37,

            TimeSynchronisation = 0x38,

            BridgedDeviceBasicInformation = 0x39,

            Switch = 0x3B,

            AdministratorCommissioning = 0x3C,

            OperationalCredentials = 0x3E,

            GroupkeyManagement = 0x3F,

            FixedLabel = 0x40,

            UserLabel = 0x41,

            ProxyConfiguration = 0x42,

            ProxyDiscovery = 0x43,

            ValidProxies = 0x44,

            BooleanState = 0x45,

            IcdManagement = 0x46,

            OvenOperationalState = 0x48,

            OvenMode = 0x49,

            LaundryDryerControl = 0x4A,

            ModeSelect = 0x50,

            LaundryWasherMode = 0x51,

            RefrigeratorAndTemperatureControlledCabinetMode = 0x52,

            LaundryWasherControls = 0x53,

            RobotVacuumRunMode = 0x54,

            RobotVacuumCleanMode = 0x55,

            TemperatureControl = 0x56,

            RefrigeratorAlarm = 0x57,

            DishwasherMode = 0x59,

            AirQualityMeasurement = 0x5B,

            SmokeAndCoAlarm = 0x5C,

            DishwasherAlarm = 0x5D,

            MicrowaveOvenMode = 0x5E,

            MicrowaveOvenControl = 0x5F,

            RobotVacuumOperationalState = 0x61,

            SceneManagement = 0x62,

            BooleanStateConfiguration = 0x80,

            ValveConfigurationAndControl = 0x81,

            ElectricalPowerMeasurement = 0x90,

            ElectricalEnergyMeasurement = 0x91,

            WaterHeaterManagement = 0x94,

            Messages = 0x97,

            DeviceEnergyManagement = 0x98,

            EnergyEvse = 0x99,

            EnergyPreference = 0x9B,

            PowerTopology = 0x9C,

            EnergyEvseMode = 0x9D,

            WaterHeaterMode = 0x9E,

            DeviceEnergyManagementMode = 0x9F,

            /// <summary>
            /// From here on the ids need more than one byte, unlike the byte-backed attribute and
            /// command enums.
            /// </summary>
            DoorLock = 0x101,

            WindowCovering = 0x102,

            ServiceArea = 0x150,

            PumpConfigurationAndControl = 0x200,

            Thermostat = 0x201,

            FanControl = 0x202,

            ThermostatUserInterfaceConfiguration = 0x204,

            ColourControl = 0x300,

            IlluminanceMeasurement = 0x400,

            TemperatureMeasurement = 0x402,

            PressureMeasurement = 0x403,

            FlowMeasurement = 0x404,

            RelativeHumidityMeasurement = 0x405,

            OccupancySensing = 0x406,

            WiFiNetworkManagement = 0x451,

            ThreadBorderRouterManagement = 0x452,

            ThreadNetworkDirectoryCluster = 0x453,

            WakeOnLan = 0x503,

            Channel = 0x504,

            TargetNavigator = 0x505,

            MediaPlayback = 0x506,

            MediaInput = 0x507,

            LowPower = 0x508,

            KeypadInput = 0x509,

            ContentLauncher = 0x50A,

            AudioOutput = 0x50B,

            ApplicationLauncher = 0x50C,

            ApplicationBasic = 0x50D,

            AccountLogin = 0x50E,

            ContentControl = 0x50F,

            ContentAppObserver = 0x510,

            EcoSystemInformation = 0x750,

            CommissionerControl = 0x751,

            JointFabricDatastore = 0x752,

            JointFabricPki = 0x753,

            DiscoBall = 0x00003456,

            SuperDiscoBall = 0x0000BBCC
        }
