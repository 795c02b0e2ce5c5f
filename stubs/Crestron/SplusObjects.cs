/*
 * Stands in for the Crestron SDK's SIMPL+ runtime (Crestron.Logos.SplusObjects, SplusLibrary) and
 * the control system that hosts a module. A host builds the module, calls LogosSplusInitialize,
 * sets parameters (m_ParameterList[n].Value), calls LogosSimplSharpInitialize, runs FunctionMain
 * on a thread of its own and calls InitializationComplete. It then drives inputs through their
 * SetValue, which calls the handlers, and sees outputs through Value and Changed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Crestron.SimplSharp;

namespace Crestron.Logos.SplusObjects
{
    public enum CrestronStringEncoding
    {
        eEncodingASCII,
        eEncodingANSI,
    }

    public class SignalEventArgs : EventArgs
    {
        public SignalEventArgs(object signal) { Signal = signal; }

        public object Signal { get; }
    }

    public class InputChangeHandlerWrapper
    {
        private readonly Func<object, object> handler;

        public InputChangeHandlerWrapper(Func<object, object> handler, bool isAsync) { this.handler = handler; }

        internal void Invoke(SignalEventArgs args) => handler(args);
    }

    /// <summary>A join of a module, numbered as in the module's lists.</summary>
    public abstract class Signal
    {
        protected Signal(uint number, SplusObject owner) { Number = number; }

        public uint Number { get; }

        /// <summary>Calls the handlers in order on the caller's thread.</summary>
        protected void Fire(List<InputChangeHandlerWrapper> handlers)
        {
            foreach (InputChangeHandlerWrapper handler in handlers.ToArray())
                handler.Invoke(new SignalEventArgs(this));
        }
    }

    public class DigitalInput : Signal
    {
        public DigitalInput(uint number, SplusObject owner) : base(number, owner) { }

        public List<InputChangeHandlerWrapper> OnDigitalPush { get; } = new List<InputChangeHandlerWrapper>();

        public List<InputChangeHandlerWrapper> OnDigitalRelease { get; } = new List<InputChangeHandlerWrapper>();

        public ushort Value { get; private set; }

        /// <summary>Host side: a rise calls the push handlers, a fall the release handlers.</summary>
        public void SetValue(bool high)
        {
            if (Value == (high ? 1 : 0))
                return;
            Value = (ushort)(high ? 1 : 0);
            Fire(high ? OnDigitalPush : OnDigitalRelease);
        }
    }

    public class AnalogInput : Signal
    {
        public AnalogInput(uint number, SplusObject owner) : base(number, owner) { }

        public List<InputChangeHandlerWrapper> OnAnalogChange { get; } = new List<InputChangeHandlerWrapper>();

        public ushort UshortValue { get; private set; }

        /// <summary>Host side: sets the value and calls the change handlers.</summary>
        public void SetValue(ushort value)
        {
            UshortValue = value;
            Fire(OnAnalogChange);
        }
    }

    public class StringInput : Signal
    {
        private readonly int maxLength;
        private string value = string.Empty;

        public StringInput(uint number, int maxLength, SplusObject owner) : base(number, owner) { this.maxLength = maxLength; }

        public List<InputChangeHandlerWrapper> OnSerialChange { get; } = new List<InputChangeHandlerWrapper>();

        /// <summary>Host side: sets the text, cut to the input's length, and calls the change handlers.</summary>
        public void SetValue(string text)
        {
            value = text.Length > maxLength ? text.Substring(0, maxLength) : text;
            Fire(OnSerialChange);
        }

        public override string ToString() => value;
    }

    /// <summary>An output: the module sets it, the host reads Value or listens to Changed.</summary>
    public abstract class OutputSignal<T> : Signal
    {
        private T value;

        protected OutputSignal(uint number, SplusObject owner) : base(number, owner) { }

        public event Action<T> Changed;

        public T Value
        {
            get => value;
            set
            {
                this.value = value;
                Changed?.Invoke(value);
            }
        }
    }

    public class DigitalOutput : OutputSignal<int>
    {
        public DigitalOutput(uint number, SplusObject owner) : base(number, owner) { }
    }

    public class AnalogOutput : OutputSignal<ushort>
    {
        public AnalogOutput(uint number, SplusObject owner) : base(number, owner) { }
    }

    public class StringOutput : OutputSignal<string>
    {
        public StringOutput(uint number, SplusObject owner) : base(number, owner) { }

        public void UpdateValue(string value) => Value = value;

        public void UpdateValue(CrestronString value) => Value = value.ToString();
    }

    /// <summary>A parameter of the module's instance, set by the host before the start.</summary>
    public class UShortParameter : Signal
    {
        public UShortParameter(uint number, SplusObject owner) : base(number, owner) { }

        public ushort Value { get; set; }
    }

    public class CrestronString
    {
        private readonly int maxLength;
        private string value = string.Empty;

        public CrestronString(CrestronStringEncoding encoding, int maxLength, SplusObject owner) { this.maxLength = maxLength; }

        public void UpdateValue(string text) => value = text.Length > maxLength ? text.Substring(0, maxLength) : text;

        public override string ToString() => value;
    }

    /// <summary>Signals indexed from 1 to count, as SIMPL+ arrays are.</summary>
    public class InOutArray<T>
    {
        private readonly T[] items;

        public InOutArray(int count, SplusObject owner) { items = new T[count + 1]; }

        public T this[int index] { get => items[index]; set => items[index] = value; }

        public T this[uint index] { get => items[index]; set => items[index] = value; }
    }

    public class SplusExecutionContext
    {
        public int SourceCodeLine { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class SplusStructAttribute : Attribute
    {
        public SplusStructAttribute(int size, bool a, bool b) { }
    }

    public abstract class SplusStructureBase
    {
        protected SplusStructureBase(SplusObject caller) { }

        public void PopulateCustomAttributeList(bool value) { }
    }

    /// <summary>A SIMPL+ module instance; its signal lists are keyed by join number.</summary>
    public abstract class SplusObject
    {
        private readonly ManualResetEventSlim initialised = new ManualResetEventSlim(false);

        public readonly Dictionary<uint, DigitalInput> m_DigitalInputList = new Dictionary<uint, DigitalInput>();
        public readonly Dictionary<uint, DigitalOutput> m_DigitalOutputList = new Dictionary<uint, DigitalOutput>();
        public readonly Dictionary<uint, AnalogInput> m_AnalogInputList = new Dictionary<uint, AnalogInput>();
        public readonly Dictionary<uint, AnalogOutput> m_AnalogOutputList = new Dictionary<uint, AnalogOutput>();
        public readonly Dictionary<uint, StringInput> m_StringInputList = new Dictionary<uint, StringInput>();
        public readonly Dictionary<uint, StringOutput> m_StringOutputList = new Dictionary<uint, StringOutput>();
        public readonly Dictionary<uint, UShortParameter> m_ParameterList = new Dictionary<uint, UShortParameter>();

        protected SplusObject(string instanceName, string referenceId, CrestronStringEncoding encodingType) { }

        public SplusStructureBase NVRAM { get; set; }

        public virtual object FunctionMain(object obj) => obj;

        public virtual void LogosSplusInitialize() { }

        public virtual void LogosSimplSharpInitialize() { }

        /// <summary>Host side: the program's start-up is done; releases WaitForInitializationComplete.</summary>
        public void InitializationComplete() => initialised.Set();

        protected void WaitForInitializationComplete() => initialised.Wait();

        protected SplusExecutionContext SplusThreadStartCode(SignalEventArgs args) => new SplusExecutionContext();

        protected SplusExecutionContext SplusSimplSharpDelegateThreadStartCode() => new SplusExecutionContext();

        protected SplusExecutionContext SplusFunctionMainStartCode() => new SplusExecutionContext();

        protected void ObjectCatchHandler(Exception e) => ErrorLog.Error(GetType().Name + ": " + e);

        protected void ObjectFinallyHandler() { }

        protected void ObjectFinallyHandler(SignalEventArgs args) { }
    }
}

namespace Crestron.Logos.SplusLibrary
{
    public static class Functions
    {
        public static bool TestForTrue(int value) => value != 0;

        public static int BoolToInt(bool value) => value ? 1 : 0;
    }
}
