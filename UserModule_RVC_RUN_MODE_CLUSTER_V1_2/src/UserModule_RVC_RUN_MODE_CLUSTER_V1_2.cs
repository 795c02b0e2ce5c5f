/*
 * Connects a control-system module to a Matter robot-vacuum run-mode cluster object. Setup runs in
 * three steps: LogosSplusInitialize builds the inputs, outputs and parameters,
 * LogosSimplSharpInitialize creates the cluster, and FunctionMain hooks the callbacks and then
 * binds the cluster to a device and endpoint. After setup, a change on the mode input sends a
 * change-mode request, and the cluster reports back through six callbacks, each of which writes
 * one output. Those outputs are the current, startup and on modes, each available mode name, and
 * the command result as a number and as text.
 */
using System;
using Crestron.SimplSharp;
using Crestron.Logos.SplusObjects;
using Crestron.Logos.SplusLibrary;

namespace UserModule_RVC_RUN_MODE_CLUSTER_V1_2
{
    public class UserModuleClass_RVC_RUN_MODE_CLUSTER_V1_2 : SplusObject
    {
        /// <summary>
        /// Static, so this one lock object is shared by every instance of the module.
        /// </summary>
        static CCriticalSection g_criticalSection = new CCriticalSection();
        
        
        
        
        Crestron.Logos.SplusObjects.AnalogInput MODE__POUND__;
        Crestron.Logos.SplusObjects.AnalogOutput CURRENTMODE_FB__POUND__;
        Crestron.Logos.SplusObjects.AnalogOutput STARTUPMODE_FB__POUND__;
        Crestron.Logos.SplusObjects.AnalogOutput ONMODE_FB__POUND__;
        Crestron.Logos.SplusObjects.AnalogOutput COMMANDRESULT_FB__POUND__;
        Crestron.Logos.SplusObjects.StringOutput COMMANDRESULT_FB__DOLLAR__;
        /// <summary>
        /// Indexed 1 to 50, not from 0; ONLISTMODE shifts its zero-based index by one to fit.
        /// </summary>
        InOutArray<Crestron.Logos.SplusObjects.StringOutput> AVAILABLEMODE;
        UShortParameter DEVICEID;
        UShortParameter ENDPOINTID;
        /// <summary>
        /// Created in LogosSimplSharpInitialize, so FunctionMain and the input handler count on it
        /// being non-null by the time they run.
        /// </summary>
        Zenvatix.SimplSharp.Matter.SimplRvcRunModeCluster G_CLUSTER;
        SplusNVRAM _SplusNVRAM;
        
        /// <summary>
        /// Join numbers. Analog outputs use keys 0 to 3, and string outputs use 4 and 5 to 54,
        /// since the fifty mode names start at 5. The parameters 10 and 11 go into a separate
        /// parameter list, so they do not collide with string keys 10 and 11.
        /// </summary>
        const uint MODE__POUND____AnalogSerialInput__ = 0;
        const uint CURRENTMODE_FB__POUND____AnalogSerialOutput__ = 0;
        const uint STARTUPMODE_FB__POUND____AnalogSerialOutput__ = 1;
        const uint ONMODE_FB__POUND____AnalogSerialOutput__ = 2;
        const uint COMMANDRESULT_FB__POUND____AnalogSerialOutput__ = 3;
        const uint COMMANDRESULT_FB__DOLLAR____AnalogSerialOutput__ = 4;
        const uint AVAILABLEMODE__AnalogSerialOutput__ = 5;
        const uint DEVICEID__Parameter__ = 10;
        const uint ENDPOINTID__Parameter__ = 11;
        /// <summary>
        /// Fires on every change of the mode input and passes its 16-bit value to
        /// ChangeToModeAsync. The call is not awaited, and nothing here reads its outcome. Any
        /// exception is handed to ObjectCatchHandler, and the finally block always releases the
        /// event.
        /// </summary>
        private object MODE__POUND___OnChange_0 (object __EventInfo__)
        
            { 
            SignalEventArgs __eventArgs__ = (SignalEventArgs)__EventInfo__;
            try 
            { 
            SplusExecutionContext __context__ = SplusThreadStartCode(__eventArgs__);
            
                __context__.SourceCodeLine = 102;
                ((Zenvatix.Matter.Control.Clusters.ModeBase.ModeBaseCluster)G_CLUSTER).ChangeToModeAsync( (MODE__POUND__  .UshortValue)) ; 
            
            } 
            catch(Exception e) { ObjectCatchHandler(e); }
            finally { ObjectFinallyHandler(__eventArgs__); }
            return this;
            
        }
        
    /// <summary>
    /// Set as CurrentModeDisplay in FunctionMain. It copies the reported mode straight to its
    /// output with no range check.
    /// </summary>
    public void ONCURRENTMODE ( ushort CURRENTMODE )
        { 
        try
        {
            SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
            
            __context__.SourceCodeLine = 108;
            CURRENTMODE_FB__POUND__  .Value = (ushort) ( CURRENTMODE ) ; 
            
        }
        finally { ObjectFinallyHandler(); }
        }
        
    /// <summary>
    /// Set as StartUpModeDisplay; same copy-through as ONCURRENTMODE.
    /// </summary>
    public void ONSTARTUPMODE ( ushort STARTUPMODE )
        { 
        try
        {
            SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
            
            __context__.SourceCodeLine = 113;
            STARTUPMODE_FB__POUND__  .Value = (ushort) ( STARTUPMODE ) ; 
            
        }
        finally { ObjectFinallyHandler(); }
        }
        
    /// <summary>
    /// Set as OnModeDisplay; same copy-through as ONCURRENTMODE.
    /// </summary>
    public void ONONMODE ( ushort ONMODE )
        { 
        try
        {
            SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
            
            __context__.SourceCodeLine = 118;
            ONMODE_FB__POUND__  .Value = (ushort) ( ONMODE ) ; 
            
        }
        finally { ObjectFinallyHandler(); }
        }
        
    /// <summary>
    /// Set as ModesDisplay and called once per reported mode with a zero-based IDX. Only IDX 0 to
    /// 49 is kept and shifted up by one: IDX 0 goes to AVAILABLEMODE[1], IDX 49 goes to
    /// AVAILABLEMODE[50], and IDX 50 or higher is silently dropped. Slots that are not reported
    /// keep whatever text they held before.
    /// </summary>
    public void ONLISTMODE ( Crestron.SimplSharp.SimplSharpString MODENAME , ushort IDX )
        { 
        CrestronString TEMP_MODE_NAME;
        // The name passes through this 255-character ANSI buffer before it reaches the output.
        TEMP_MODE_NAME  = new CrestronString( Crestron.Logos.SplusObjects.CrestronStringEncoding.eEncodingANSI, 255, this );
        
        try
        {
            SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
            
            __context__.SourceCodeLine = 124;
            if ( Functions.TestForTrue  ( ( Functions.BoolToInt (IDX < 50))  ) ) 
                { 
                __context__.SourceCodeLine = 126;
                TEMP_MODE_NAME  .UpdateValue ( ((object)((string)(MODENAME))) .ToString() ) ; 
                __context__.SourceCodeLine = 127;
                AVAILABLEMODE [ (IDX + 1) ]  .UpdateValue ( TEMP_MODE_NAME  ) ; 
                } 
            
        }
        finally { ObjectFinallyHandler(); }
        }
        
    /// <summary>
    /// Set as CommandResultDisplay; writes the result text to the string output.
    /// </summary>
    public void ONCOMMANDRESULT ( Crestron.SimplSharp.SimplSharpString RESULTMESSAGE )
        { 
        try
        {
            SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
            
            __context__.SourceCodeLine = 133;
            COMMANDRESULT_FB__DOLLAR__  .UpdateValue ( ((object)(RESULTMESSAGE)) .ToString() ) ; 
            
        }
        finally { ObjectFinallyHandler(); }
        }
        
    /// <summary>
    /// Set as CommandEnumDisplay; writes the numeric result code to the analog output.
    /// </summary>
    public void ONCOMMANDENUM ( ushort ENUM )
        { 
        try
        {
            SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
            
            __context__.SourceCodeLine = 138;
            COMMANDRESULT_FB__POUND__  .Value = (ushort) ( ENUM ) ; 
            
        }
        finally { ObjectFinallyHandler(); }
        }
        
    
    /// <summary>
    /// All six delegates are assigned before Initialise, so they are already in place when the
    /// cluster is bound to a device.
    /// </summary>
    public override object FunctionMain (  object __obj__ )
        { 
        try
        {
            SplusExecutionContext __context__ = SplusFunctionMainStartCode();
            
            __context__.SourceCodeLine = 149;
            G_CLUSTER . CurrentModeDisplay = new Zenvatix.SimplSharp.Matter.IntDisplayDelegate( ONCURRENTMODE ) ; 
            __context__.SourceCodeLine = 150;
            G_CLUSTER . StartUpModeDisplay = new Zenvatix.SimplSharp.Matter.IntDisplayDelegate( ONSTARTUPMODE ) ; 
            __context__.SourceCodeLine = 151;
            G_CLUSTER . OnModeDisplay = new Zenvatix.SimplSharp.Matter.IntDisplayDelegate( ONONMODE ) ; 
            __context__.SourceCodeLine = 152;
            G_CLUSTER . ModesDisplay = new Zenvatix.SimplSharp.Matter.ModeDisplayDelegate( ONLISTMODE ) ; 
            __context__.SourceCodeLine = 154;
            G_CLUSTER . CommandResultDisplay = new Zenvatix.SimplSharp.Matter.StringDisplayDelegate( ONCOMMANDRESULT ) ; 
            __context__.SourceCodeLine = 155;
            G_CLUSTER . CommandEnumDisplay = new Zenvatix.SimplSharp.Matter.IntDisplayDelegate( ONCOMMANDENUM ) ; 
            __context__.SourceCodeLine = 157;
            // Blocks until the module's own setup is complete, so the DEVICEID and ENDPOINTID
            // values are ready before Initialise reads them.
            WaitForInitializationComplete ( ) ; 
            __context__.SourceCodeLine = 158;
            ((Zenvatix.Matter.Control.AMatterCluster)G_CLUSTER).Initialise( (ushort)( DEVICEID.Value ), (ushort)( ENDPOINTID.Value )) ; 
            
        }
            
            
        catch (Exception e) { ObjectCatchHandler(e); }
        finally { ObjectFinallyHandler(); }
        return __obj__;
        }
        
    /// <summary>
    /// Each signal is constructed with its join number and then added to the matching list under
    /// that same number, which is how the runtime finds it.
    /// </summary>
    public override void LogosSplusInitialize()
    {
        _SplusNVRAM = new SplusNVRAM( this );
        
        MODE__POUND__ = new Crestron.Logos.SplusObjects.AnalogInput( MODE__POUND____AnalogSerialInput__, this );
        m_AnalogInputList.Add( MODE__POUND____AnalogSerialInput__, MODE__POUND__ );
        
        CURRENTMODE_FB__POUND__ = new Crestron.Logos.SplusObjects.AnalogOutput( CURRENTMODE_FB__POUND____AnalogSerialOutput__, this );
        m_AnalogOutputList.Add( CURRENTMODE_FB__POUND____AnalogSerialOutput__, CURRENTMODE_FB__POUND__ );
        
        STARTUPMODE_FB__POUND__ = new Crestron.Logos.SplusObjects.AnalogOutput( STARTUPMODE_FB__POUND____AnalogSerialOutput__, this );
        m_AnalogOutputList.Add( STARTUPMODE_FB__POUND____AnalogSerialOutput__, STARTUPMODE_FB__POUND__ );
        
        ONMODE_FB__POUND__ = new Crestron.Logos.SplusObjects.AnalogOutput( ONMODE_FB__POUND____AnalogSerialOutput__, this );
        m_AnalogOutputList.Add( ONMODE_FB__POUND____AnalogSerialOutput__, ONMODE_FB__POUND__ );
        
        COMMANDRESULT_FB__POUND__ = new Crestron.Logos.SplusObjects.AnalogOutput( COMMANDRESULT_FB__POUND____AnalogSerialOutput__, this );
        m_AnalogOutputList.Add( COMMANDRESULT_FB__POUND____AnalogSerialOutput__, COMMANDRESULT_FB__POUND__ );
        
        COMMANDRESULT_FB__DOLLAR__ = new Crestron.Logos.SplusObjects.StringOutput( COMMANDRESULT_FB__DOLLAR____AnalogSerialOutput__, this );
        m_StringOutputList.Add( COMMANDRESULT_FB__DOLLAR____AnalogSerialOutput__, COMMANDRESULT_FB__DOLLAR__ );
        
        // With i from 0 to 49, slot i+1 gets join 5+i. For example, i=0 gives slot 1 on join 5,
        // and i=49 gives slot 50 on join 54.
        AVAILABLEMODE = new InOutArray<StringOutput>( 50, this );
        for( uint i = 0; i < 50; i++ )
        {
            AVAILABLEMODE[i+1] = new Crestron.Logos.SplusObjects.StringOutput( AVAILABLEMODE__AnalogSerialOutput__ + i, this );
            m_StringOutputList.Add( AVAILABLEMODE__AnalogSerialOutput__ + i, AVAILABLEMODE[i+1] );
        }
        
        DEVICEID = new Crestron.Logos.SplusObjects.UShortParameter( DEVICEID__Parameter__, this );
        m_ParameterList.Add( DEVICEID__Parameter__, DEVICEID );
        
        ENDPOINTID = new Crestron.Logos.SplusObjects.UShortParameter( ENDPOINTID__Parameter__, this );
        m_ParameterList.Add( ENDPOINTID__Parameter__, ENDPOINTID );
        
        
        // The change handler is attached only after the input object exists.
        MODE__POUND__.OnAnalogChange.Add( new InputChangeHandlerWrapper( MODE__POUND___OnChange_0, false ) );
        _SplusNVRAM.PopulateCustomAttributeList( true );
        
        NVRAM = _SplusNVRAM;
    }
    
    /// <summary>
    /// Runs separately from LogosSplusInitialize. It only creates the cluster; the callbacks are
    /// hooked later in FunctionMain.
    /// </summary>
    public override void LogosSimplSharpInitialize()
    {
        G_CLUSTER  = new Zenvatix.SimplSharp.Matter.SimplRvcRunModeCluster();
        
        
    }
    
    /// <summary>
    /// Passes the instance name, reference ID and string encoding to the base class without doing
    /// anything else.
    /// </summary>
    public UserModuleClass_RVC_RUN_MODE_CLUSTER_V1_2 ( string InstanceName, string ReferenceID, Crestron.Logos.SplusObjects.CrestronStringEncoding nEncodingType ) : base( InstanceName, ReferenceID, nEncodingType ) {}
    
    /// <summary>
    /// Has no fields, so the module keeps no values in non-volatile memory.
    /// </summary>
    [SplusStructAttribute(-1, true, false)]
    public class SplusNVRAM : SplusStructureBase
    {
    
        public SplusNVRAM( SplusObject __caller__ ) : base ( __caller__ ) {}
        
    }
    
    
    /// <summary>
    /// Returns 1 for null and 0 otherwise, an integer rather than a bool.
    /// </summary>
    public int IsNull ( object obj )
    {
        return (obj == null) ? 1 : 0;
    }
    
    /// <summary>
    /// Wraps CEvent so that each bool result comes back as 1 or 0.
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
    /// Wraps CMutex the same way; WaitForMutex returns 1 or 0.
    /// </summary>
    public class __CMutex__ : CMutex
    {
        public __CMutex__() {}
        public void Close() { base.Close(); }
        public void ReleaseMutex() { base.ReleaseMutex(); }
        public int WaitForMutex() { return base.WaitForMutex() ? 1 : 0; }
     }
}
}
