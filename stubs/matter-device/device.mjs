// Stand-in for a real Matter device (one matter.js server node), for the tests and the start (stubs/SimplHost/start.sh).
// Usage: node device.mjs [--port 5540] [--passcode 20202021] [--discriminator 3840] [--storage DIR]
// Prints "READY <port>" once online; stdin takes one command a line, each answered by one line
// (OK | VALUE <json> | ERR <message>): set <ep> <behavior> <attr> <json>, get <ep> <behavior> <attr>,
// event <ep> <behavior> <event> <json>, fabrics, window, quit.
import { mkdtempSync } from "node:fs";
import { tmpdir } from "node:os";
import { join } from "node:path";
import { createInterface } from "node:readline";
for (const k of ["log", "info", "debug"]) console[k] = console.error;
const { Bytes, Environment, Logger, ServerNode, VendorId } = await import("@matter/main");
const D = await import("@matter/main/devices");
const B = await import("@matter/main/behaviors");
const { PowerSourceEndpoint } = await import("@matter/main/endpoints");

const arg = (n, d) => { const i = process.argv.indexOf(`--${n}`); return i > 0 ? process.argv[i + 1] : d; };
const port = +arg("port", process.env.MATTER_PORT ?? 5540);
const storage = arg("storage") ?? mkdtempSync(join(tmpdir(), "matter-device-"));
Logger.level = "warn";
const env = Environment.default;
env.vars.set("mdns.networkInterface", "lo");
env.vars.set("storage", { path: storage });

const modes = (...m) => m.map(([label, mode, tag]) => ({ label, mode, modeTags: [{ value: tag }] }));
const area = (areaId, name) => ({ areaId, mapId: 1, areaInfo: { locationInfo: { locationName: name, floorNumber: 0, areaType: null }, landmarkInfo: null } });

class AlarmServer extends B.BooleanStateConfigurationServer.with("Visual", "Audible", "AlarmSuppress", "SensitivityLevel") {
    suppressAlarm({ alarmsToSuppress }) { this.state.alarmsSuppressed = alarmsToSuppress; }
    enableDisableAlarm({ alarmsToEnableDisable }) { this.state.alarmsEnabled = alarmsToEnableDisable; }
}

// Wi-Fi network commissioning on the root: one stand-in network; joining it reports loopback as the Wi-Fi interface.
const wifi = { networkingStatus: 0 }, ssid = Bytes.fromString("StandInWiFi");
class WiFiServer extends B.NetworkCommissioningServer.with("WiFiNetworkInterface") {
    scanNetworks(r) { return { ...wifi, wiFiScanResults: r.ssid && !Bytes.areEqual(r.ssid, ssid) ? [] : [{ security: { wpa2Personal: true }, ssid, bssid: new Uint8Array(6), channel: 6, wiFiBand: 0, rssi: -40 }] }; }
    addOrUpdateWiFiNetwork(r) { this.state.networks = [{ networkId: r.ssid, connected: false }]; return { ...wifi, networkIndex: 0 }; }
    connectNetwork(r) {
        Object.assign(this.state, { networks: this.state.networks.map(n => ({ ...n, connected: true })), lastNetworkingStatus: 0, lastNetworkId: r.networkId, lastConnectErrorValue: null });
        this.agent.get(B.GeneralDiagnosticsServer).state.networkInterfaces = [{ name: "wlan0", isOperational: true, offPremiseServicesReachableIPv4: null, offPremiseServicesReachableIPv6: null,
            hardwareAddress: new Uint8Array(6), iPv4Addresses: [Uint8Array.of(127, 0, 0, 1)], iPv6Addresses: [], type: 1 }];
        return { ...wifi, errorValue: null };
    }
}

// Step moves speedSetting by one, wrapping or stopping at either end (lowest: 0 with lowestOff, else 1); percentSetting follows.
class FanServer extends B.FanControlServer.with("MultiSpeed", "AirflowDirection", "Step") {
    step({ direction, wrap, lowestOff }) {
        const low = lowestOff ? 0 : 1, max = this.state.speedMax, next = this.state.speedSetting + (direction === 0 ? 1 : -1);
        const speed = next > max ? (wrap ? low : max) : next < low ? (wrap ? max : low) : next;
        Object.assign(this.state, { speedSetting: speed, percentSetting: Math.floor(speed * 100 / max) });
    }
}

const opState = id => function () { this.state.operationalState = id; return { commandResponseState: { errorStateId: 0 } }; };
class RvcStateServer extends B.RvcOperationalStateServer.enable({ commands: { pause: true, resume: true } }) {}
Object.assign(RvcStateServer.prototype, { pause: opState(2), resume: opState(1), goHome: opState(64) });

// [endpoint number, device type, initial state]
const endpoints = [
    [1, D.OnOffLightDevice, {}],
    [2, D.DimmableLightDevice, {}],
    [3, D.ExtendedColorLightDevice.with(B.ColorControlServer.with("HueSaturation", "Xy", "ColorTemperature")), {
        colorControl: { colorMode: 2, enhancedColorMode: 2, colorTemperatureMireds: 250, colorTempPhysicalMinMireds: 153, colorTempPhysicalMaxMireds: 500, coupleColorTempToLevelMinMireds: 153, startUpColorTemperatureMireds: null } }],
    [4, D.DoorLockDevice.with(B.DoorLockServer.with("PinCredential", "User", "CredentialOverTheAirAccess")), {
        doorLock: { lockState: 1, lockType: 0, actuatorEnabled: true, operatingMode: 0, wrongCodeEntryLimit: 3, userCodeTemporaryDisableTime: 10,
            numberOfTotalUsersSupported: 10, numberOfPinUsersSupported: 10, maxPinCodeLength: 8, minPinCodeLength: 4, credentialRulesSupport: { single: true },
            numberOfCredentialsSupportedPerUser: 2, requirePinForRemoteOperation: false, autoRelockTime: 0 } }],
    [5, D.RoboticVacuumCleanerDevice.with(RvcStateServer, B.RvcCleanModeServer, B.ServiceAreaServer.with("Maps")), {
        rvcRunMode: { supportedModes: modes(["Idle", 0, 16384], ["Cleaning", 1, 16385]), currentMode: 0 },
        rvcCleanMode: { supportedModes: modes(["Vacuum", 0, 16385], ["Mop", 1, 16386]), currentMode: 0 },
        rvcOperationalState: { operationalStateList: [0, 1, 2, 3, 64, 65, 66].map(operationalStateId => ({ operationalStateId })),
            operationalState: 66, operationalError: { errorStateId: 0 } },
        serviceArea: { supportedMaps: [{ mapId: 1, name: "Ground floor" }], supportedAreas: [area(1, "Kitchen"), area(2, "Living room"), area(3, "Bedroom"), { areaId: 4, mapId: 1, areaInfo: { locationInfo: null, landmarkInfo: { landmarkTag: 0x11, relativePositionTag: null } } }], selectedAreas: [], currentArea: null } }],
    [6, D.ContactSensorDevice, { booleanState: { stateValue: false } }],
    [7, D.WaterLeakDetectorDevice.with(AlarmServer), {
        booleanState: { stateValue: false },
        booleanStateConfiguration: { supportedSensitivityLevels: 3, currentSensitivityLevel: 1, defaultSensitivityLevel: 1,
            alarmsActive: {}, alarmsSuppressed: {}, alarmsEnabled: { visual: true, audible: true }, alarmsSupported: { visual: true, audible: true } } }],
    [8, D.FanDevice.with(FanServer), { fanControl: { fanMode: 0, fanModeSequence: 0, percentSetting: 0, percentCurrent: 0, airflowDirection: 0, speedMax: 10, speedSetting: 0, speedCurrent: 0 } }],
    [9, D.HumiditySensorDevice, { relativeHumidityMeasurement: { measuredValue: 4500, minMeasuredValue: 0, maxMeasuredValue: 10000 } }],
    [10, D.TemperatureSensorDevice, { temperatureMeasurement: { measuredValue: 2150, minMeasuredValue: -4000, maxMeasuredValue: 8000 } }],
    [11, D.LightSensorDevice, { illuminanceMeasurement: { measuredValue: 10000, minMeasuredValue: 1, maxMeasuredValue: 65534 } }],
    [12, D.OccupancySensorDevice.with(B.OccupancySensingServer.with("PassiveInfrared")), { occupancySensing: { occupancy: { occupied: false }, occupancySensorType: 0, occupancySensorTypeBitmap: { pir: true } } }],
    [13, D.ThermostatDevice.with(B.ThermostatServer.with("Heating", "Cooling")), {
        thermostat: { localTemperature: 2100, outdoorTemperature: 1000, systemMode: 4, controlSequenceOfOperation: 4,
            occupiedHeatingSetpoint: 2000, occupiedCoolingSetpoint: 2600 } }],
    [14, D.WindowCoveringDevice.with(B.WindowCoveringServer.with("Lift", "PositionAwareLift", "Tilt", "PositionAwareTilt")), {
        windowCovering: { type: 8, endProductType: 0, currentPositionLiftPercent100ths: 0, targetPositionLiftPercent100ths: 0,
            currentPositionTiltPercent100ths: 0, targetPositionTiltPercent100ths: 0 } }],
    [15, D.GenericSwitchDevice.with(B.SwitchServer.with("MomentarySwitch", "MomentarySwitchRelease", "MomentarySwitchLongPress", "MomentarySwitchMultiPress")), {
        switch: { numberOfPositions: 2, currentPosition: 0, multiPressMax: 2 } }],
    [16, PowerSourceEndpoint.with(B.PowerSourceServer.with("Battery", "Rechargeable")), {
        powerSource: { status: 1, order: 0, description: "Battery", batChargeLevel: 0, batPercentRemaining: 180, batReplacementNeeded: false,
            batReplaceability: 1, batPresent: true, batChargeState: 3, batFunctionalWhileCharging: true, endpointList: [] } }],
];

const node = await ServerNode.create(ServerNode.RootEndpoint.with(WiFiServer), {
    id: "device",
    networkCommissioning: { maxNetworks: 1, networks: [], supportedWiFiBands: [0] },
    network: { port },
    commissioning: { passcode: +arg("passcode", 20202021), discriminator: +arg("discriminator", 3840) },
    productDescription: { name: "Stand-in device", deviceType: 0x0100 },
    basicInformation: { vendorName: "Test", vendorId: VendorId(0xfff1), productName: "Stand-in", productId: 0x8000, hardwareVersion: 1, softwareVersion: 1,
        nodeLabel: "Stand-in", serialNumber: "0001", uniqueId: "stand-in-0001" },
});
const eps = new Map();
for (const [number, type, state] of endpoints) eps.set(number, await node.add(type, { id: `ep${number}`, number, ...state }));
await node.start();
process.stdout.write(`READY ${port}\n`);

const json = v => JSON.stringify(v, function (k, x) { x = this[k]; return typeof x === "bigint" ? x.toString() : x instanceof Uint8Array ? Buffer.from(x).toString("hex") : x; });
const ep = n => (+n === 0 ? node : eps.get(+n)) ?? (() => { throw new Error(`no endpoint ${n}`); })();
const commands = {
    set: async (n, b, a, v) => { await ep(n).set({ [b]: { [a]: JSON.parse(v) } }); },
    get: async (n, b, a) => ep(n).stateOf(b)[a],
    event: async (n, b, e, v) => { await ep(n).act(agent => agent[b].events[e].emit(JSON.parse(v ?? "{}"), agent.context)); },
    fabrics: async () => node.stateOf(B.OperationalCredentialsServer).commissionedFabrics,
    window: async () => node.stateOf(B.AdministratorCommissioningServer).windowStatus,
    quit: async () => { process.stdout.write("OK\n"); await node.close(); process.exit(0); },
};
for await (const line of createInterface({ input: process.stdin })) {
    const [c, n, b, a, ...rest] = line.trim().split(/\s+/);
    try {
        if (!commands[c]) throw new Error(`unknown command ${c}`);
        const r = await commands[c](n, b, a, rest.join(" ") || undefined);
        process.stdout.write(r === undefined && c !== "get" ? "OK\n" : `VALUE ${json(r ?? null)}\n`);
    } catch (e) { process.stdout.write(`ERR ${String(e?.message ?? e).split("\n")[0]}\n`); }
}
await node.close();
