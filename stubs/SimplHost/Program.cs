/*
 * Stands in for the SIMPL program on a processor: it starts RenvetraMatter, starts instances of the six SIMPL+
 * modules as the SIMPL runtime does, drives their inputs from commands on stdin (one a line) and prints each
 * output when it changes. Signals are named as in the module (TURNON, ONTIME#, PINCODE, AREAID[2]) or numbered.
 *   commission <address> <port> <passcode> <deviceId>          module <name> <kind> <deviceId> <endpointId>
 *   push|release <name> <input>     analog <name> <input> <0-65535>     string <name> <input> <text>
 *   wrapper <name> <SimplXxxCluster> <deviceId> <endpointId>    call <name> <method> [args]     quit
 * Kinds: onoff, rvcstate, rvcmode, servicearea, colour, doorlock. A wrapper prints each of its delegates' calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Reflection;
using System.Threading;
using Crestron.Logos.SplusObjects;
using Zenvatix.Matter.Control;
using Zenvatix.Matter.Core.Commissioning;
using Zenvatix.Matter.Core.Fabric;
using Zenvatix.SimplSharp.Matter;

namespace Zenvatix.Stubs.SimplHost
{
    public static class Program
    {
        private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

        private static readonly Dictionary<string, Type> Kinds = new Dictionary<string, Type>
        {
            { "onoff", typeof(UserModule_ON_OFF_CLUSTER_V1_2.UserModuleClass_ON_OFF_CLUSTER_V1_2) },
            { "rvcstate", typeof(UserModule_RVC_OPERATIONAL_STATE_CLUSTER_V1_2.UserModuleClass_RVC_OPERATIONAL_STATE_CLUSTER_V1_2) },
            { "rvcmode", typeof(UserModule_RVC_RUN_MODE_CLUSTER_V1_2.UserModuleClass_RVC_RUN_MODE_CLUSTER_V1_2) },
            { "servicearea", typeof(UserModule_SERVICE_AREA_CLUSTER_V1_2.UserModuleClass_SERVICE_AREA_CLUSTER_V1_2) },
            { "colour", typeof(UserModule_COLOUR_CONTROL_CLUSTER_V1_2.UserModuleClass_COLOUR_CONTROL_CLUSTER_V1_2) },
            { "doorlock", typeof(UserModule_DOOR_LOCK_CLUSTER_V1_2.UserModuleClass_DOOR_LOCK_CLUSTER_V1_2) },
        };

        private static readonly Dictionary<string, object> Instances = new Dictionary<string, object>();

        /// <summary>The optional argument is the fabric's data folder.</summary>
        public static void Main(string[] args)
        {
            if (args.Length > 0)
                FabricManager.SetDataDirectory(args[0]);
            new RenvetraMatter().Init();
            for (string line; (line = Console.ReadLine()) != null && line.Trim() != "quit";)
            {
                string[] a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    if (a.Length > 0)
                        Run(a);
                }
                catch (Exception e)
                {
                    Console.WriteLine("ERR " + e.GetBaseException().Message);
                }
            }
        }

        private static void Run(string[] a)
        {
            SplusObject m = a.Length > 1 ? Instances.GetValueOrDefault(a[1]) as SplusObject : null;
            switch (a[0])
            {
                case "commission":
                    CommissionedDevice device = new CommissionManager().CommissionDeviceAsync(IPAddress.Parse(a[1]), ushort.Parse(a[2]), a[3]).Result;
                    device.DeviceId = device.CrestronDeviceId = ushort.Parse(a[4]);
                    FabricManager.SaveCommissionedDevice(device);
                    Console.WriteLine("commissioned " + a[4] + (MatterHub.Current.ResumeAsync(device).Result ? " and connected" : ", not connected"));
                    break;
                case "module":
                    Start(a[1], (SplusObject)Activator.CreateInstance(Kinds[a[2]], a[1], a[1], CrestronStringEncoding.eEncodingASCII), ushort.Parse(a[3]), ushort.Parse(a[4]));
                    break;
                case "push":
                case "release":
                    m.m_DigitalInputList[Join(m, a[2], "__DigitalInput__")].SetValue(a[0] == "push");
                    break;
                case "analog":
                    m.m_AnalogInputList[Join(m, a[2], "__AnalogSerialInput__")].SetValue(ushort.Parse(a[3]));
                    break;
                case "string":
                    m.m_StringInputList[Join(m, a[2], "__AnalogSerialInput__")].SetValue(string.Join(" ", a.Skip(3)));
                    break;
                case "wrapper":
                    AMatterCluster cluster = (AMatterCluster)Activator.CreateInstance(typeof(RenvetraMatter).Assembly.GetType("Zenvatix.SimplSharp.Matter." + a[2], true));
                    foreach (PropertyInfo p in cluster.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).Where(p => p.PropertyType.IsSubclassOf(typeof(Delegate))))
                    {
                        ParameterExpression[] ps = p.PropertyType.GetMethod("Invoke").GetParameters().Select(x => Expression.Parameter(x.ParameterType)).ToArray();
                        Expression values = Expression.NewArrayInit(typeof(object), ps.Select(x => Expression.Convert(x, typeof(object))));
                        p.SetValue(cluster, Expression.Lambda(p.PropertyType, Expression.Call(typeof(Program).GetMethod(nameof(Print), Any), Expression.Constant(a[1] + " " + p.Name), values), ps).Compile());
                    }
                    cluster.Initialise(ushort.Parse(a[3]), ushort.Parse(a[4]));
                    Instances[a[1]] = cluster;
                    Attach(ushort.Parse(a[3]));
                    break;
                case "call":
                    object target = Instances[a[1]];
                    MethodInfo method = target.GetType().GetMethods().First(x => x.Name == a[2] && x.GetParameters().Length == a.Length - 3);
                    object result = method.Invoke(target, method.GetParameters().Select((p, i) => Convert.ChangeType(a[i + 3], p.ParameterType)).ToArray());
                    if (method.ReturnType != typeof(void))
                        Print(a[1] + " " + a[2], result);
                    break;
                default:
                    throw new ArgumentException("unknown command " + a[0]);
            }
        }

        /// <summary>The host's part of a module's start-up; each output is printed when it changes.</summary>
        private static void Start(string name, SplusObject m, ushort deviceId, ushort endpointId)
        {
            m.LogosSplusInitialize();
            m.m_ParameterList[Join(m, "DEVICEID", "__Parameter__")].Value = deviceId;
            m.m_ParameterList[Join(m, "ENDPOINTID", "__Parameter__")].Value = endpointId;
            foreach (DigitalOutput o in m.m_DigitalOutputList.Values)
                o.Changed += v => Print(name + " " + Name(m, o.Number, "__DigitalOutput__"), v);
            foreach (AnalogOutput o in m.m_AnalogOutputList.Values)
                o.Changed += v => Print(name + " " + Name(m, o.Number, "__AnalogSerialOutput__"), v);
            foreach (StringOutput o in m.m_StringOutputList.Values)
                o.Changed += v => Print(name + " " + Name(m, o.Number, "__AnalogSerialOutput__"), v);
            m.LogosSimplSharpInitialize();
            Thread main = new Thread(() => m.FunctionMain(null)) { IsBackground = true };
            main.Start();
            m.InitializationComplete();
            main.Join();
            Instances[name] = m;
            Attach(deviceId);
        }

        /// <summary>A device already connected takes on a new module's or wrapper's cluster when it is resumed.</summary>
        private static void Attach(ushort deviceId)
        {
            CommissionedDevice saved = FabricManager.LoadCommissionedDevices().Find(d => d.CrestronDeviceId == deviceId);
            if (saved != null && MatterHub.Current.TryGetDevice(saved.DeviceId, out _))
                MatterHub.Current.ResumeAsync(saved).Wait();
        }

        private static IEnumerable<FieldInfo> Joins(SplusObject m, string kind) =>
            m.GetType().GetFields(Any).Where(f => f.IsLiteral && f.Name.EndsWith(kind, StringComparison.Ordinal));

        private static uint Join(SplusObject m, string name, string kind)
        {
            if (uint.TryParse(name, out uint number))
                return number;
            int i = name.IndexOf('[');
            string field = (i < 0 ? name : name.Substring(0, i)).Replace("#", "__POUND__").Replace("$", "__DOLLAR__") + kind;
            return (uint)Joins(m, kind).First(f => f.Name == field).GetValue(null) + (i < 0 ? 0 : uint.Parse(name.Substring(i + 1).TrimEnd(']')) - 1);
        }

        private static string Name(SplusObject m, uint number, string kind)
        {
            FieldInfo f = Joins(m, kind).Where(x => (uint)x.GetValue(null) <= number).OrderBy(x => (uint)x.GetValue(null)).Last();
            string field = f.Name.Substring(0, f.Name.Length - kind.Length);
            bool array = m.GetType().GetField(field, Any)?.FieldType.IsGenericType == true;
            return field.Replace("__POUND__", "#").Replace("__DOLLAR__", "$") + (array ? "[" + (number - (uint)f.GetValue(null) + 1) + "]" : "");
        }

        private static void Print(string name, params object[] values) => Console.WriteLine(name + " " + string.Join(" ", values));
    }
}
