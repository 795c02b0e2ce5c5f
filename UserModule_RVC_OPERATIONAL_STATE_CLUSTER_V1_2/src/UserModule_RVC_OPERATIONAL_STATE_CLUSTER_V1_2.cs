/*
 * Bridges a control program's push inputs and feedback outputs to a cluster object for a robotic
 * vacuum's operational state. A rising push on PAUSE, STOP, START, RESUME or GOHOME runs a handler
 * that fires the matching asynchronous command on G_CLUSTER without waiting for a result. Reports
 * flow the other way: FunctionMain hands five public methods of this class to the cluster as
 * display callbacks, and each copies its argument straight onto an analog or string output.
 * FunctionMain relies on LogosSimplSharpInitialize having created G_CLUSTER, and it wires every
 * callback before calling Initialise with the device and endpoint parameters.
 */
using System;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronIO;
using Crestron.SimplSharp.Reflection;
using Crestron.Logos.SplusObjects;
using Crestron.Logos.SplusLibrary;

namespace UserModule_RVC_OPERATIONAL_STATE_CLUSTER_V1_2
{
    public class UserModuleClass_RVC_OPERATIONAL_STATE_CLUSTER_V1_2 : SplusObject
    {
        static CCriticalSection g_criticalSection = new CCriticalSection();
        
        
        
        /// <summary>
        /// Each digital input index is the key under which LogosSplusInitialize registers that
        /// input, so the five values must stay distinct within the digital input list.
        /// </summary>
        private const uint PAUSE__DigitalInput__ = 0;
        private const uint STOP__DigitalInput__ = 1;
        private const uint START__DigitalInput__ = 2;
        private const uint RESUME__DigitalInput__ = 3;
        private const uint GOHOME__DigitalInput__ = 4;
        /// <summary>
        /// One numbering covers both output kinds: analog outputs take 0, 1 and 3, and string
        /// outputs take 2 and 4, so no index is reused across the five outputs.
        /// </summary>
        private const uint ACTIVESTATE_FB__POUND____AnalogSerialOutput__ = 0;
        private const uint CURRENTERROR_FB__POUND____AnalogSerialOutput__ = 1;
        private const uint CURRENTPHASE_FB__DOLLAR____AnalogSerialOutput__ = 2;
        private const uint COMMANDRESULT_FB__POUND____AnalogSerialOutput__ = 3;
        private const uint COMMANDRESULT_FB__DOLLAR____AnalogSerialOutput__ = 4;
        /// <summary>
        /// These indices key the two ushort parameters in m_ParameterList; their values are read
        /// once, in FunctionMain.
        /// </summary>
        private const uint DEVICEID__Parameter__ = 10;
        private const uint ENDPOINTID__Parameter__ = 11;
        private DigitalInput PAUSE;
        private DigitalInput STOP;
        private DigitalInput START;
        private DigitalInput RESUME;
        private DigitalInput GOHOME;
        private AnalogOutput ACTIVESTATE_FB__POUND__;
        private AnalogOutput CURRENTERROR_FB__POUND__;
        private StringOutput CURRENTPHASE_FB__DOLLAR__;
        private AnalogOutput COMMANDRESULT_FB__POUND__;
        private StringOutput COMMANDRESULT_FB__DOLLAR__;
        private UShortParameter DEVICEID;
        private UShortParameter ENDPOINTID;
        /// <summary>
        /// Every command goes to this object, and it is the only source of feedback, through the
        /// callbacks assigned in FunctionMain.
        /// </summary>
        private Zenvatix.SimplSharp.Matter.SimplRvcOperationalStateCluster G_CLUSTER;
        private SplusNVRAM _SplusNVRAM;
        
        
        
        
        /// <summary>
        /// Runs on a rising edge of PAUSE and calls PauseAsync without waiting for a result;
        /// feedback can reach the outputs only through the callbacks assigned in FunctionMain.
        /// </summary>
        private object PAUSE_OnPush_0(object __EventInfo__)
        
            { 
            SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
            try
            {
                // An exception from the cluster call goes to ObjectCatchHandler instead of leaving
                // the event, and ObjectFinallyHandler runs for this event whether or not the call
                // throws.
                SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
                
                __context__.SourceCodeLine = 98;
                G_CLUSTER . PauseAsync ( ) ; 
                
                }
                
            catch (Exception e) { ObjectCatchHandler(e); }
            finally { ObjectFinallyHandler(__SignalEventArg__); }
            return this;
            
        }
        
    
    /// <summary>
    /// Same pattern as the pause handler, issuing StopAsync when STOP is pushed.
    /// </summary>
    private object STOP_OnPush_1(object __EventInfo__)
    
        { 
        SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
        try
        {
            SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
            
            __context__.SourceCodeLine = 103;
            G_CLUSTER . StopAsync ( ) ; 
            
            }
            
        catch (Exception e) { ObjectCatchHandler(e); }
        finally { ObjectFinallyHandler(__SignalEventArg__); }
        return this;
        
    }
    
/// <summary>
/// Same pattern, issuing StartAsync when START is pushed.
/// </summary>
private object START_OnPush_2(object __EventInfo__)

    { 
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
        SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        
        __context__.SourceCodeLine = 108;
        G_CLUSTER . StartAsync ( ) ; 
        
        }
        
    catch (Exception e) { ObjectCatchHandler(e); }
    finally { ObjectFinallyHandler(__SignalEventArg__); }
    return this;
    
}

/// <summary>
/// Same pattern, issuing ResumeAsync when RESUME is pushed.
/// </summary>
private object RESUME_OnPush_3(object __EventInfo__)

    { 
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
        SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        
        __context__.SourceCodeLine = 113;
        G_CLUSTER . ResumeAsync ( ) ; 
        
        }
        
    catch (Exception e) { ObjectCatchHandler(e); }
    finally { ObjectFinallyHandler(__SignalEventArg__); }
    return this;
    
}

/// <summary>
/// Same pattern, issuing GoHomeAsync when GOHOME is pushed.
/// </summary>
private object GOHOME_OnPush_4(object __EventInfo__)

    { 
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
        SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        
        __context__.SourceCodeLine = 118;
        G_CLUSTER . GoHomeAsync ( ) ; 
        
        }
        
    catch (Exception e) { ObjectCatchHandler(e); }
    finally { ObjectFinallyHandler(__SignalEventArg__); }
    return this;
    
}

/// <summary>
/// Callback assigned to OperationalStateDisplay; the value is copied with no mapping, so a state of
/// 3 appears as 3 on ACTIVESTATE_FB__POUND__.
/// </summary>
public void ONOPERATIONALSTATE ( ushort OPERATIONALSTATE )
{
    try
    {
        // Unlike the push handlers there is no catch block, so an exception here reaches whatever
        // invoked the callback, after ObjectFinallyHandler runs.
        SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
        __context__.SourceCodeLine = 123;
        ACTIVESTATE_FB__POUND__  .Value = (ushort) ( OPERATIONALSTATE ) ; 
        
        
    }
    finally { ObjectFinallyHandler(); }
}

/// <summary>
/// Callback assigned to OperationalErrorDisplay; the error code passes unchanged to
/// CURRENTERROR_FB__POUND__.
/// </summary>
public void ONOPERATIONALERROR ( ushort ERRORSTATE )
{
    try
    {
        SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
        __context__.SourceCodeLine = 128;
        CURRENTERROR_FB__POUND__  .Value = (ushort) ( ERRORSTATE ) ; 
        
        
    }
    finally { ObjectFinallyHandler(); }
}

/// <summary>
/// Callback assigned to CurrentPhaseDisplay; the SimplSharpString is converted with ToString before
/// it is written to the string output.
/// </summary>
public void ONCURRENTPHASE ( Crestron.SimplSharp.SimplSharpString CURRENTPHASE )
{
    try
    {
        SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
        __context__.SourceCodeLine = 133;
        CURRENTPHASE_FB__DOLLAR__  .UpdateValue ( CURRENTPHASE .ToString ( ) ) ; 
        
        
    }
    finally { ObjectFinallyHandler(); }
}

/// <summary>
/// Text form of a command result. ONCOMMANDENUM writes the numeric form to a separate output in its
/// own call, so between the two calls one output can hold a new result while the other still holds
/// the old one.
/// </summary>
public void ONCOMMANDRESULT ( Crestron.SimplSharp.SimplSharpString RESULTMESSAGE )
{
    try
    {
        SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
        __context__.SourceCodeLine = 138;
        COMMANDRESULT_FB__DOLLAR__  .UpdateValue ( RESULTMESSAGE .ToString ( ) ) ; 
        
        
    }
    finally { ObjectFinallyHandler(); }
}

/// <summary>
/// Callback assigned to CommandEnumDisplay; the number is copied unchanged to
/// COMMANDRESULT_FB__POUND__.
/// </summary>
public void ONCOMMANDENUM ( ushort ENUM )
{
    try
    {
        SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
        __context__.SourceCodeLine = 143;
        COMMANDRESULT_FB__POUND__  .Value = (ushort) ( ENUM ) ; 
        
        
    }
    finally { ObjectFinallyHandler(); }
}

/// <summary>
/// Callbacks are assigned before Initialise so that any feedback raised from Initialise onward
/// already has an output to reach. WaitForInitializationComplete comes before the parameters are
/// read.
/// </summary>
public override object FunctionMain (  object __obj__ ) 
    { 
    try
    {
        SplusExecutionContext __context__ = SplusFunctionMainStartCode();
        
        __context__.SourceCodeLine = 154;
        G_CLUSTER . OperationalStateDisplay = ONOPERATIONALSTATE;
        __context__.SourceCodeLine = 155;
        G_CLUSTER . CurrentPhaseDisplay = ONCURRENTPHASE;
        __context__.SourceCodeLine = 156;
        G_CLUSTER . OperationalErrorDisplay = ONOPERATIONALERROR;
        __context__.SourceCodeLine = 158;
        G_CLUSTER . CommandResultDisplay = ONCOMMANDRESULT;
        __context__.SourceCodeLine = 159;
        G_CLUSTER . CommandEnumDisplay = ONCOMMANDENUM;
        __context__.SourceCodeLine = 161;
        WaitForInitializationComplete ( ) ; 
        __context__.SourceCodeLine = 162;
        G_CLUSTER . Initialise ( (ushort) ( DEVICEID  .Value ), (ushort) ( ENDPOINTID  .Value ) ) ; 
        
        
    }
    catch (Exception e) { ObjectCatchHandler(e); }
    finally { ObjectFinallyHandler(); }
    return __obj__;
    }
    
    
/// <summary>
/// Creates each input, output and parameter and registers it under its index constant, then
/// attaches the push handlers; each index appears only once in its list.
/// </summary>
public override void LogosSplusInitialize()
{
    
    _SplusNVRAM = new SplusNVRAM( this );
    
    PAUSE = new DigitalInput( PAUSE__DigitalInput__, this );
    m_DigitalInputList.Add( PAUSE__DigitalInput__, PAUSE );
    
    STOP = new DigitalInput( STOP__DigitalInput__, this );
    m_DigitalInputList.Add( STOP__DigitalInput__, STOP );
    
    START = new DigitalInput( START__DigitalInput__, this );
    m_DigitalInputList.Add( START__DigitalInput__, START );
    
    RESUME = new DigitalInput( RESUME__DigitalInput__, this );
    m_DigitalInputList.Add( RESUME__DigitalInput__, RESUME );
    
    GOHOME = new DigitalInput( GOHOME__DigitalInput__, this );
    m_DigitalInputList.Add( GOHOME__DigitalInput__, GOHOME );
    
    ACTIVESTATE_FB__POUND__ = new AnalogOutput( ACTIVESTATE_FB__POUND____AnalogSerialOutput__, this );
    m_AnalogOutputList.Add( ACTIVESTATE_FB__POUND____AnalogSerialOutput__, ACTIVESTATE_FB__POUND__ );
    
    CURRENTERROR_FB__POUND__ = new AnalogOutput( CURRENTERROR_FB__POUND____AnalogSerialOutput__, this );
    m_AnalogOutputList.Add( CURRENTERROR_FB__POUND____AnalogSerialOutput__, CURRENTERROR_FB__POUND__ );
    
    COMMANDRESULT_FB__POUND__ = new AnalogOutput( COMMANDRESULT_FB__POUND____AnalogSerialOutput__, this );
    m_AnalogOutputList.Add( COMMANDRESULT_FB__POUND____AnalogSerialOutput__, COMMANDRESULT_FB__POUND__ );
    
    CURRENTPHASE_FB__DOLLAR__ = new StringOutput( CURRENTPHASE_FB__DOLLAR____AnalogSerialOutput__, this );
    m_StringOutputList.Add( CURRENTPHASE_FB__DOLLAR____AnalogSerialOutput__, CURRENTPHASE_FB__DOLLAR__ );
    
    COMMANDRESULT_FB__DOLLAR__ = new StringOutput( COMMANDRESULT_FB__DOLLAR____AnalogSerialOutput__, this );
    m_StringOutputList.Add( COMMANDRESULT_FB__DOLLAR____AnalogSerialOutput__, COMMANDRESULT_FB__DOLLAR__ );
    
    DEVICEID = new UShortParameter( DEVICEID__Parameter__, this );
    m_ParameterList.Add( DEVICEID__Parameter__, DEVICEID );
    
    ENDPOINTID = new UShortParameter( ENDPOINTID__Parameter__, this );
    m_ParameterList.Add( ENDPOINTID__Parameter__, ENDPOINTID );
    
    
    // Handlers are attached only to push events, so releasing an input sends nothing to the
    // cluster.
    PAUSE.OnDigitalPush.Add( new InputChangeHandlerWrapper( PAUSE_OnPush_0, false ) );
    STOP.OnDigitalPush.Add( new InputChangeHandlerWrapper( STOP_OnPush_1, false ) );
    START.OnDigitalPush.Add( new InputChangeHandlerWrapper( START_OnPush_2, false ) );
    RESUME.OnDigitalPush.Add( new InputChangeHandlerWrapper( RESUME_OnPush_3, false ) );
    GOHOME.OnDigitalPush.Add( new InputChangeHandlerWrapper( GOHOME_OnPush_4, false ) );
    
    // SplusNVRAM declares no fields, so the structure assigned to NVRAM holds no stored values.
    _SplusNVRAM.PopulateCustomAttributeList( true );
    
    NVRAM = _SplusNVRAM;
    
}

/// <summary>
/// Creates the cluster object that FunctionMain and every push handler dereference.
/// </summary>
public override void LogosSimplSharpInitialize()
{
    G_CLUSTER  = new Zenvatix.SimplSharp.Matter.SimplRvcOperationalStateCluster();
    
    
}

public UserModuleClass_RVC_OPERATIONAL_STATE_CLUSTER_V1_2 ( string InstanceName, string ReferenceID, Crestron.Logos.SplusObjects.CrestronStringEncoding nEncodingType ) : base( InstanceName, ReferenceID, nEncodingType ) {}




/// <summary>
/// Wraps CEvent so that Reset, Set and Wait return 1 or 0 instead of bool; for example, a Wait that
/// times out returns 0.
/// </summary>
public class __CEvent__ : CEvent
{
    public __CEvent__() {}
    public void Close() { base.Close(); }
    public int Reset() { return base.Reset() ? 1 : 0; }
    public int Set() { return base.Set() ? 1 : 0; }
    public int Wait( int timeOutInMs ) { return base.Wait( timeOutInMs ) ? 1 : 0; }
    
    
}

/// <summary>
/// Wraps CMutex the same way, so WaitForMutex reports success as 1 and failure as 0.
/// </summary>
public class __CMutex__ : CMutex
{
    public __CMutex__() {}
    public void Close() { base.Close(); }
    public void ReleaseMutex() { base.ReleaseMutex(); }
    public int WaitForMutex() { return base.WaitForMutex() ? 1 : 0; }
}
 /// <summary>
 /// Gives an integer null test: 1 for null, 0 for any object.
 /// </summary>
 public int IsNull( object obj ){ return (obj == null) ? 1 : 0; }

/// <summary>
/// Empty persistent structure: it has only a constructor that passes the owning module to the base
/// class.
/// </summary>
[SplusStructAttribute(-1, true, false)]
public class SplusNVRAM : SplusStructureBase
{

    public SplusNVRAM( SplusObject __caller__ ) : base( __caller__ ) {}
}
    

    
    
    
}

}
