/*
 * Catalogue types that describe an onboarded device: which network medium it joins and which
 * device type codes it can report.
 */
namespace Zenvatix.Matter.Core.Commissioning.DeviceInformation
{
    /// <summary>
    /// The members take the default values 0 and 1, so any persisted or serialised value depends on
    /// this order; reordering them would swap WiFi and Thread in stored data.
    /// </summary>
    public enum CommunicationType
    {
        WiFi,
        Thread
    }

    /// <summary>
    /// Backed by ushort, so a 16-bit code read from a device casts straight to this type. A code
    /// not listed here still casts without error, but it has no name and Enum.IsDefined returns
    /// false for it.
    /// </summary>
    public enum DeviceType : ushort
    {
        /// <summary>
        /// Members are grouped by kind rather than sorted by value, so check that a new value is
        /// not already in use. Duplicate values compile, but ToString then gives no defined choice
        /// between the two names.
        /// </summary>
        OnOffLight = 0x0100,
        DimmableLight = 0x0101,
        ColorTemperatureLight = 0x010C,
        ExtendedColorLight = 0x010D,
        OnOffPlugInUnit = 0x010A,
        DimmablePlugInUnit = 0x010B,
        MountedOnOffControl = 0x010F,
        MountedDimmableLoadControl = 0x0110,
        Pump = 0x0303,
        WaterValve = 0x0042,
        IrrigationSystem = 0x0040,
        OnOffLightSwitch = 0x0103,
        DimmerSwitch = 0x0104,
        ColorDimmerSwitch = 0x0105,
        ControlBridge = 0x0840,
        PumpController = 0x0304,
        GenericSwitch = 0x000F,
        ContactSensor = 0x0015,
        LightSensor = 0x0106,
        OccupancySensor = 0x0107,
        TemperatureSensor = 0x0302,
        PressureSensor = 0x0305,
        FlowSensor = 0x0306,
        HumiditySensor = 0x0307,
        OnOffSensor = 0x0850,
        SmokeCoAlarm = 0x0076,
        AirQualitySensor = 0x002C,
        WaterFreezeDetector = 0x0041,
        WaterLeakDetector = 0x0043,
        RainSensor = 0x0044,
        SoilSensor = 0x0045,
        DoorLock = 0x000A,
        DoorLockController = 0x000B,
        WindowCovering = 0x0202,
        WindowCoveringController = 0x0203,
        Closure = 0x0230,
        ClosurePanel = 0x0231,
        ClosureController = 0x023E,
        Thermostat = 0x0301,
        Fan = 0x002B,
        AirPurifier = 0x002D,
        ThermostatController = 0x030A,
        BasicVideoPlayer = 0x0028,
        CastingVideoPlayer = 0x0023,
        Speaker = 0x0022,
        ContentApp = 0x0024,
        CastingVideoClient = 0x0029,
        VideoRemoteControl = 0x002A,
        ModeSelect = 0x0027,
        Aggregator = 0x000E,
        RoboticVacuumCleaner = 0x0074,
        Refrigerator = 0x0070,
        TemperatureControlledCabinet = 0x0071,
        RoomAirConditioner = 0x0072,
        LaundryWasher = 0x0073,
        Dishwasher = 0x0075,
        CookSurface = 0x0077,
        Cooktop = 0x0078,
        MicrowaveOven = 0x0079,
        ExtractorHood = 0x007A,
        Oven = 0x007B,
        LaundryDryer = 0x007C,
        EVSE = 0x050C,
        WaterHeater = 0x050F,
        SolarPower = 0x0017,
        BatteryStorage = 0x0018,
        HeatPump = 0x0309,
        MeterReferencePoint = 0x0512,
        ElectricalEnergyTariff = 0x0513,
        ElectricalMeter = 0x0514,
        ElectricalUtilityMeter = 0x0511,
        NetworkInfrastructureManager = 0x0090,
        ThreadBorderRouter = 0x0091,
        Camera = 0x0142,
        FloodlightCamera = 0x0144,
        VideoDoorbell = 0x0143,
        Intercom = 0x0140,
        AudioDoorbell = 0x0141,
        SnapshotCamera = 0x0145,
        Chime = 0x0146,
        CameraController = 0x0147,
        Doorbell = 0x0148,
        /// <summary>
        /// From here on the entries name utility roles, such as root node, power source, update
        /// requestor and provider, and bridged node, rather than end products. Lookups treat them
        /// like any other code.
        /// </summary>
        RootNode = 0x0016,
        PowerSource = 0x0011,
        OTARequestor = 0x0012,
        OTAProvider = 0x0014,
        BridgedNode = 0x0013,
        ElectricalSensor = 0x0510,
        DeviceEnergyManagement = 0x050D,
        SecondaryNetworkInterface = 0x0019,
        JointFabricAdministrator = 0x0130
    }
}
