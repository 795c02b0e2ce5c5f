/*
 * Connects control-program signals to one on/off endpoint through G_CLUSTER, a SimplOnOffCluster
 * created in LogosSimplSharpInitialize. LogosSplusInitialize builds every input, output and
 * parameter, and attaches a push handler to each digital input. Each handler forwards one command
 * to the cluster, taking effect and timing arguments from the analog inputs as they stand at that
 * moment. FunctionMain points the cluster's display delegates at the ON* methods, waits for
 * start-up to finish, then initialises the cluster with the DEVICEID and ENDPOINTID parameters.
 * From then on the cluster calls those methods to copy state, timers, start-up behaviour and
 * command results onto the outputs.
 */
using System;
using Crestron.SimplSharp;
using Crestron.SimplSharpPro.DeviceSupport;
using Crestron.SimplSharpPro.DM;
using Crestron.SimplSharpPro.UI;
using Crestron.SimplSharpPro.Keypads;
using Crestron.SimplSharp.CrestronSockets;
using Crestron.SimplSharp.CrestronIO;
using Crestron.SimplSharpPro.EthernetCommunication;
using Crestron.SimplSharpPro.Diagnostics;
using Crestron.SimplSharpPro.CrestronThread;
using Crestron.Logos.SplusObjects;
using Crestron.Logos.SplusLibrary;
using Zenvatix.Matter.Control;
using Zenvatix.Matter.Control.Clusters.Thermostat;
using Zenvatix.Matter.Control.Clusters.OnOff;
using Zenvatix.Matter.Control.Clusters.LevelControl;
using Zenvatix.Matter.Control.Clusters.ColourControl;
using Zenvatix.Matter.Control.Clusters.DoorLock;

namespace UserModule_ON_OFF_CLUSTER_V1_2
{
    /// <summary>
    /// Each placed module gets its own instance with its own signals and cluster, so several
    /// modules can each drive a different device and endpoint pair.
    /// </summary>
    public class UserModuleClass_ON_OFF_CLUSTER_V1_2 : SplusObject
    {
        
        /// <summary>
        /// Static, so one object is shared by every instance of this module in the program rather
        /// than one per instance.
        /// </summary>
        static CCriticalSection g_criticalSection = new CCriticalSection();
        
        
        
        /// <summary>
        /// Commands are wired to the push event, so only the rising edge of each digital input
        /// sends a command; releasing it sends nothing.
        /// </summary>
        Crestron.Logos.SplusObjects.DigitalInput TURNON;
        Crestron.Logos.SplusObjects.DigitalInput TURNOFF;
        Crestron.Logos.SplusObjects.DigitalInput OFFWITHEFFECT;
        Crestron.Logos.SplusObjects.DigitalInput TOGGLE;
        Crestron.Logos.SplusObjects.DigitalInput ONWITHRECALLGLOBALSCENE;
        Crestron.Logos.SplusObjects.DigitalInput ONWITHTIMEDOFF;
        /// <summary>
        /// These analog values are read only when OFFWITHEFFECT or ONWITHTIMEDOFF is pushed;
        /// changing one of them on its own sends nothing to the device.
        /// </summary>
        Crestron.Logos.SplusObjects.AnalogInput ONOFFEFFECTIDENTIFIER__POUND__;
        Crestron.Logos.SplusObjects.AnalogInput EFFECTVARIANT__POUND__;
        Crestron.Logos.SplusObjects.AnalogInput ONTIME__POUND__;
        Crestron.Logos.SplusObjects.AnalogInput OFFWAITTIME__POUND__;
        /// <summary>
        /// Outputs are written only by the ON* callbacks, never by the push handlers, so they show
        /// what the cluster reports, not what was requested.
        /// </summary>
        Crestron.Logos.SplusObjects.DigitalOutput ONOFF_FB;
        Crestron.Logos.SplusObjects.DigitalOutput GLOBALSCENESCONTROL_FB;
        Crestron.Logos.SplusObjects.AnalogOutput STARTUPONOFF_FB__POUND__;
        Crestron.Logos.SplusObjects.AnalogOutput ONTIME_FB__POUND__;
        Crestron.Logos.SplusObjects.AnalogOutput OFFWAITTIME_FB__POUND__;
        Crestron.Logos.SplusObjects.AnalogOutput COMMANDRESULT_FB__POUND__;
        Crestron.Logos.SplusObjects.StringOutput COMMANDRESULT_FB__DOLLAR__;
        /// <summary>
        /// Both parameters are read once in FunctionMain to choose the device and endpoint; later
        /// changes have no effect on the initialised cluster.
        /// </summary>
        UShortParameter DEVICEID;
        UShortParameter ENDPOINTID;
        /// <summary>
        /// Null until LogosSimplSharpInitialize runs; every handler and FunctionMain reach the
        /// device through this one object.
        /// </summary>
        Zenvatix.SimplSharp.Matter.SimplOnOffCluster G_CLUSTER;
        
        
        /// <summary>
        /// Declares no fields, so this module keeps nothing in nonvolatile memory; it is still
        /// created and handed to NVRAM during initialisation.
        /// </summary>
        [SplusStructAttribute(-1, true, false)]
        public class SplusNVRAM : SplusStructureBase
        {
        
            public SplusNVRAM( SplusObject __caller__ ) : base( __caller__ ) { }
        }
        
        SplusNVRAM _SplusNVRAM = null;
        
        /// <summary>
        /// Wraps CEvent so callers get 1 or 0 in place of a bool, matching the integer truth values
        /// used by the control program.
        /// </summary>
        public class __CEvent__ : CEvent
        {
            public __CEvent__() : base() {}
            public void Close() { base.Close(); }
            public int Reset() { return base.Reset() ? 1 : 0; }
            public int Set() { return base.Set() ? 1 : 0; }
            public int Wait( int timeOutInMs ){ return base.Wait( timeOutInMs ) ? 1 : 0; }
        }
        /// <summary>
        /// Wraps CMutex in the same way, so WaitForMutex returns 1 when the mutex is acquired and 0
        /// otherwise.
        /// </summary>
        public class __CMutex__ : CMutex
        {
            public __CMutex__() : base() {}
            public void Close() { base.Close(); }
            public void ReleaseMutex() { base.ReleaseMutex(); }
            public int WaitForMutex() { return base.WaitForMutex() ? 1 : 0; }
        }
        
        
        
        /// <summary>
        /// Push handler for TURNON: opens an execution context for the signal, sends the on
        /// command, and always closes the context in finally.
        /// </summary>
        object TURNON_OnPush_0(Object __EventInfo__)
        
            { 
            SignalEventArgs __SignalEventArgs__ = (SignalEventArgs)__EventInfo__;
            try
            {
                // Must run before any work in the handler; ObjectFinallyHandler below closes what
                // this opens, using the same event arguments.
                SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArgs__);
                 
                 // The command's return value is discarded, so the handler ends without knowing
                 // the outcome. Success or failure arrives later through ONCOMMANDRESULT and
                 // ONCOMMANDENUM.
                 __context__.SourceCodeLine = 101;
                ((OnOffCluster)G_CLUSTER).OnCommandAsync ( ) ; 
                
                
            }
            catch(Exception ObjectCatchHandlerException)
            {
                // Any exception goes to ObjectCatchHandler instead of leaving the handler. This
                // includes a NullReferenceException if G_CLUSTER has not been created yet.
                ObjectCatchHandler(ObjectCatchHandlerException);
                }
            finally
            {
                // Runs whether or not the command threw, so the context opened by
                // SplusThreadStartCode is always closed.
                ObjectFinallyHandler( __SignalEventArgs__ );
                }
            return this;
            
            }
            
        /// <summary>
        /// Push handler for TURNOFF; same structure as the TURNON handler, sending the off command
        /// with no arguments.
        /// </summary>
        object TURNOFF_OnPush_1(Object __EventInfo__)
        
            { 
            SignalEventArgs __SignalEventArgs__ = (SignalEventArgs)__EventInfo__;
            try
            {
                SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArgs__);
                 
                 __context__.SourceCodeLine = 106;
                ((OnOffCluster)G_CLUSTER).OffCommandAsync ( ) ; 
                
                
            }
            catch(Exception ObjectCatchHandlerException)
            {
                ObjectCatchHandler(ObjectCatchHandlerException);
                }
            finally
            {
                ObjectFinallyHandler( __SignalEventArgs__ );
                }
            return this;
            
            }
            
        /// <summary>
        /// Push handler for OFFWITHEFFECT; the only off command that takes arguments.
        /// </summary>
        object OFFWITHEFFECT_OnPush_2(Object __EventInfo__)
        
            { 
            SignalEventArgs __SignalEventArgs__ = (SignalEventArgs)__EventInfo__;
            try
            {
                SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArgs__);
                 
                 // Both analog values are read at push time and cast to ushort. With
                 // ONOFFEFFECTIDENTIFIER# at 1 and EFFECTVARIANT# at 0, the call is
                 // OffWithEffectCommandAsync(1, 0). Set the values before pulsing the input, since
                 // later changes are not sent.
                 __context__.SourceCodeLine = 111;
                ((OnOffCluster)G_CLUSTER).OffWithEffectCommandAsync ( (ushort)( ONOFFEFFECTIDENTIFIER__POUND__  .UshortValue ), (ushort)( EFFECTVARIANT__POUND__  .UshortValue )) ; 
                
                
            }
            catch(Exception ObjectCatchHandlerException)
            {
                ObjectCatchHandler(ObjectCatchHandlerException);
                }
            finally
            {
                ObjectFinallyHandler( __SignalEventArgs__ );
                }
            return this;
            
            }
            
        /// <summary>
        /// Push handler for TOGGLE; the device decides the new state, and ONOFF_FB changes only
        /// when the cluster reports it back.
        /// </summary>
        object TOGGLE_OnPush_3(Object __EventInfo__)
        
            { 
            SignalEventArgs __SignalEventArgs__ = (SignalEventArgs)__EventInfo__;
            try
            {
                SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArgs__);
                 
                 __context__.SourceCodeLine = 116;
                ((OnOffCluster)G_CLUSTER).ToggleCommandAsync ( ) ; 
                
                
            }
            catch(Exception ObjectCatchHandlerException)
            {
                ObjectCatchHandler(ObjectCatchHandlerException);
                }
            finally
            {
                ObjectFinallyHandler( __SignalEventArgs__ );
                }
            return this;
            
            }
            
        /// <summary>
        /// Push handler for ONWITHRECALLGLOBALSCENE; sends the command with no arguments, and the
        /// result shows up on GLOBALSCENESCONTROL_FB and ONOFF_FB through the callbacks.
        /// </summary>
        object ONWITHRECALLGLOBALSCENE_OnPush_4(Object __EventInfo__)
        
            { 
            SignalEventArgs __SignalEventArgs__ = (SignalEventArgs)__EventInfo__;
            try
            {
                SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArgs__);
                 
                 __context__.SourceCodeLine = 121;
                ((OnOffCluster)G_CLUSTER).OnWithRecallGlobalSceneCommandAsync ( ) ; 
                
                
            }
            catch(Exception ObjectCatchHandlerException)
            {
                ObjectCatchHandler(ObjectCatchHandlerException);
                }
            finally
            {
                ObjectFinallyHandler( __SignalEventArgs__ );
                }
            return this;
            
            }
            
        /// <summary>
        /// Push handler for ONWITHTIMEDOFF, which switches on with timing values taken from two
        /// analog inputs.
        /// </summary>
        object ONWITHTIMEDOFF_OnPush_5(Object __EventInfo__)
        
            { 
            SignalEventArgs __SignalEventArgs__ = (SignalEventArgs)__EventInfo__;
            try
            {
                SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArgs__);
                 
                 // ONTIME# and OFFWAITTIME# are read when the input is pushed. At 100 and 50 the
                 // call is OnWithTimedOffCommandAsync(100, 50). The values pass through unchanged,
                 // from 0 to 65535.
                 __context__.SourceCodeLine = 126;
                ((OnOffCluster)G_CLUSTER).OnWithTimedOffCommandAsync ( (ushort)( ONTIME__POUND__  .UshortValue ), (ushort)( OFFWAITTIME__POUND__  .UshortValue )) ; 
                
                
            }
            catch(Exception ObjectCatchHandlerException)
            {
                ObjectCatchHandler(ObjectCatchHandlerException);
                }
            finally
            {
                ObjectFinallyHandler( __SignalEventArgs__ );
                }
            return this;
            
            }
            
        /// <summary>
        /// Called by the cluster through OnOffDisplay. The value is copied straight to ONOFF_FB, so
        /// 0 drives the output low.
        /// </summary>
        public void ONONOFF (ushort ONOFF) 
            { 
            // There is only a finally, no catch, so an exception here returns to the cluster code
            // that made the call. The finally still closes the context opened by
            // SplusSimplSharpDelegateThreadStartCode.
            try {  
            	SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
            	 
            	 __context__.SourceCodeLine = 131;
            ONOFF_FB  .Value = (int) ( ONOFF ) ; 
            
            }
            finally { ObjectFinallyHandler(); }
            }
            
        /// <summary>
        /// Called through GlobalSceneControlDisplay; copies the reported value to the
        /// GLOBALSCENESCONTROL_FB digital output.
        /// </summary>
        public void ONGLOBALSCENESCONTROL (ushort GLOBALSCENESCONTROL) 
            { 
            try {  
            	SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
            	 
            	 __context__.SourceCodeLine = 136;
            GLOBALSCENESCONTROL_FB  .Value = (int) ( GLOBALSCENESCONTROL ) ; 
            
            }
            finally { ObjectFinallyHandler(); }
            }
            
        /// <summary>
        /// Called through OnTimeDisplay; copies the device's reported on-time to ONTIME_FB#, which
        /// can differ from the ONTIME# value last sent.
        /// </summary>
        public void ONONTIME (ushort ONTIME) 
            { 
            try {  
            	SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
            	 
            	 __context__.SourceCodeLine = 141;
            ONTIME_FB__POUND__  .Value = (ushort) ( ONTIME ) ; 
            
            }
            finally { ObjectFinallyHandler(); }
            }
            
        /// <summary>
        /// Called through OffWaitTimeDisplay; copies the reported off-wait time to OFFWAITTIME_FB#
        /// without scaling.
        /// </summary>
        public void ONOFFWAITTIME (ushort OFFWAITTIME) 
            { 
            try {  
            	SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
            	 
            	 __context__.SourceCodeLine = 146;
            OFFWAITTIME_FB__POUND__  .Value = (ushort) ( OFFWAITTIME ) ; 
            
            }
            finally { ObjectFinallyHandler(); }
            }
            
        /// <summary>
        /// Called through StartUpOnOffDisplay; passes the raw ushort to STARTUPONOFF_FB#, leaving
        /// its meaning to the control program.
        /// </summary>
        public void ONSTARTUPONOFF (ushort STARTUPONOFF) 
            { 
            try {  
            	SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
            	 
            	 __context__.SourceCodeLine = 151;
            STARTUPONOFF_FB__POUND__  .Value = (ushort) ( STARTUPONOFF ) ; 
            
            }
            finally { ObjectFinallyHandler(); }
            }
            
        /// <summary>
        /// Called through CommandResultDisplay, a string delegate. The SimplSharpString is
        /// converted with ToString before it is written to the serial output.
        /// </summary>
        public void ONCOMMANDRESULT (SimplSharpString RESULTMESSAGE) 
            { 
            try {  
            	SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
            	 
            	 __context__.SourceCodeLine = 156;
            // UpdateValue replaces the text on COMMANDRESULT_FB$ each time a result arrives, so
            // only the latest message is kept.
            COMMANDRESULT_FB__DOLLAR__  .UpdateValue ( ((RESULTMESSAGE)  .ToString()) ) ; 
            
            }
            finally { ObjectFinallyHandler(); }
            }
            
        /// <summary>
        /// Called through CommandEnumDisplay; puts the numeric command result on COMMANDRESULT_FB#,
        /// alongside the text on COMMANDRESULT_FB$.
        /// </summary>
        public void ONCOMMANDENUM (ushort ENUM) 
            { 
            try {  
            	SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
            	 
            	 __context__.SourceCodeLine = 161;
            COMMANDRESULT_FB__POUND__  .Value = (ushort) ( ENUM ) ; 
            
            }
            finally { ObjectFinallyHandler(); }
            }
            
        /// <summary>
        /// Runs once at start-up and wires the cluster to the outputs before starting it. The
        /// delegates are set first so that anything reported once initialisation begins already has
        /// a method to reach.
        /// </summary>
        public override object FunctionMain (  object __obj__ ) 
            { 
            try
            {
                SplusExecutionContext __context__ = SplusFunctionMainStartCode();
                
                __context__.SourceCodeLine = 173;
                // Each delegate wraps one ON* method; the IntDisplayDelegate signature has to
                // match those methods' single ushort parameter.
                G_CLUSTER.OnOffDisplay = new Zenvatix.SimplSharp.Matter.IntDisplayDelegate( ONONOFF ); 
                __context__.SourceCodeLine = 174;
                G_CLUSTER.GlobalSceneControlDisplay = new Zenvatix.SimplSharp.Matter.IntDisplayDelegate( ONGLOBALSCENESCONTROL ); 
                __context__.SourceCodeLine = 175;
                G_CLUSTER.OnTimeDisplay = new Zenvatix.SimplSharp.Matter.IntDisplayDelegate( ONONTIME ); 
                __context__.SourceCodeLine = 176;
                G_CLUSTER.OffWaitTimeDisplay = new Zenvatix.SimplSharp.Matter.IntDisplayDelegate( ONOFFWAITTIME ); 
                __context__.SourceCodeLine = 177;
                G_CLUSTER.StartUpOnOffDisplay = new Zenvatix.SimplSharp.Matter.IntDisplayDelegate( ONSTARTUPONOFF ); 
                __context__.SourceCodeLine = 179;
                // The one string callback; it uses StringDisplayDelegate, so ONCOMMANDRESULT takes
                // a SimplSharpString rather than a ushort.
                G_CLUSTER.CommandResultDisplay = new Zenvatix.SimplSharp.Matter.StringDisplayDelegate( ONCOMMANDRESULT ); 
                __context__.SourceCodeLine = 180;
                G_CLUSTER.CommandEnumDisplay = new Zenvatix.SimplSharp.Matter.IntDisplayDelegate( ONCOMMANDENUM ); 
                __context__.SourceCodeLine = 182;
                // Blocks until the module's start-up is complete, so the cluster is initialised
                // only after every signal and parameter is ready.
                WaitForInitializationComplete ( ) ; 
                // Sends the two parameter values to the cluster, so with DEVICEID 3 and ENDPOINTID
                // 1 the cluster starts with Initialise(3, 1). Any exception, for example if
                // G_CLUSTER is still null, is passed to ObjectCatchHandler.
                __context__.SourceCodeLine = 183;
                ((AMatterCluster)G_CLUSTER).Initialise ( (ushort)( DEVICEID.Value ), (ushort)( ENDPOINTID.Value )) ; 
                
                
            }
            catch(Exception ObjectCatchHandlerException)
            {
                ObjectCatchHandler(ObjectCatchHandlerException);
                }
            finally
            {
                ObjectFinallyHandler();
                }
            return __obj__;
            }
            
        /// <summary>
        /// Creates every signal object and registers it under its index constant, then attaches the
        /// push handlers. Handlers can only be added after the inputs exist, which is why they come
        /// last.
        /// </summary>
        public override void LogosSplusInitialize()
            {
            _SplusNVRAM = new SplusNVRAM( this );
            
            // Each digital input is stored in m_DigitalInputList under its own index; index and
            // field must match, or pushes would reach the wrong handler.
            TURNON = new Crestron.Logos.SplusObjects.DigitalInput( TURNON__DigitalInput__, this );
            m_DigitalInputList.Add( TURNON__DigitalInput__, TURNON );
            
            TURNOFF = new Crestron.Logos.SplusObjects.DigitalInput( TURNOFF__DigitalInput__, this );
            m_DigitalInputList.Add( TURNOFF__DigitalInput__, TURNOFF );
            
            OFFWITHEFFECT = new Crestron.Logos.SplusObjects.DigitalInput( OFFWITHEFFECT__DigitalInput__, this );
            m_DigitalInputList.Add( OFFWITHEFFECT__DigitalInput__, OFFWITHEFFECT );
            
            TOGGLE = new Crestron.Logos.SplusObjects.DigitalInput( TOGGLE__DigitalInput__, this );
            m_DigitalInputList.Add( TOGGLE__DigitalInput__, TOGGLE );
            
            ONWITHRECALLGLOBALSCENE = new Crestron.Logos.SplusObjects.DigitalInput( ONWITHRECALLGLOBALSCENE__DigitalInput__, this );
            m_DigitalInputList.Add( ONWITHRECALLGLOBALSCENE__DigitalInput__, ONWITHRECALLGLOBALSCENE );
            
            ONWITHTIMEDOFF = new Crestron.Logos.SplusObjects.DigitalInput( ONWITHTIMEDOFF__DigitalInput__, this );
            m_DigitalInputList.Add( ONWITHTIMEDOFF__DigitalInput__, ONWITHTIMEDOFF );
            
            // The digital outputs are numbered from 0 separately from the digital inputs, so index
            // 0 appears in both lists.
            ONOFF_FB = new Crestron.Logos.SplusObjects.DigitalOutput( ONOFF_FB__DigitalOutput__, this );
            m_DigitalOutputList.Add( ONOFF_FB__DigitalOutput__, ONOFF_FB );
            
            GLOBALSCENESCONTROL_FB = new Crestron.Logos.SplusObjects.DigitalOutput( GLOBALSCENESCONTROL_FB__DigitalOutput__, this );
            m_DigitalOutputList.Add( GLOBALSCENESCONTROL_FB__DigitalOutput__, GLOBALSCENESCONTROL_FB );
            
            ONOFFEFFECTIDENTIFIER__POUND__ = new Crestron.Logos.SplusObjects.AnalogInput( ONOFFEFFECTIDENTIFIER__POUND____AnalogSerialInput__, this );
            m_AnalogInputList.Add( ONOFFEFFECTIDENTIFIER__POUND____AnalogSerialInput__, ONOFFEFFECTIDENTIFIER__POUND__ );
            
            EFFECTVARIANT__POUND__ = new Crestron.Logos.SplusObjects.AnalogInput( EFFECTVARIANT__POUND____AnalogSerialInput__, this );
            m_AnalogInputList.Add( EFFECTVARIANT__POUND____AnalogSerialInput__, EFFECTVARIANT__POUND__ );
            
            ONTIME__POUND__ = new Crestron.Logos.SplusObjects.AnalogInput( ONTIME__POUND____AnalogSerialInput__, this );
            m_AnalogInputList.Add( ONTIME__POUND____AnalogSerialInput__, ONTIME__POUND__ );
            
            OFFWAITTIME__POUND__ = new Crestron.Logos.SplusObjects.AnalogInput( OFFWAITTIME__POUND____AnalogSerialInput__, this );
            m_AnalogInputList.Add( OFFWAITTIME__POUND____AnalogSerialInput__, OFFWAITTIME__POUND__ );
            
            // The analog outputs and the string output share one numbering: the analog outputs use
            // 0 to 3, and COMMANDRESULT_FB$ takes 4.
            STARTUPONOFF_FB__POUND__ = new Crestron.Logos.SplusObjects.AnalogOutput( STARTUPONOFF_FB__POUND____AnalogSerialOutput__, this );
            m_AnalogOutputList.Add( STARTUPONOFF_FB__POUND____AnalogSerialOutput__, STARTUPONOFF_FB__POUND__ );
            
            ONTIME_FB__POUND__ = new Crestron.Logos.SplusObjects.AnalogOutput( ONTIME_FB__POUND____AnalogSerialOutput__, this );
            m_AnalogOutputList.Add( ONTIME_FB__POUND____AnalogSerialOutput__, ONTIME_FB__POUND__ );
            
            OFFWAITTIME_FB__POUND__ = new Crestron.Logos.SplusObjects.AnalogOutput( OFFWAITTIME_FB__POUND____AnalogSerialOutput__, this );
            m_AnalogOutputList.Add( OFFWAITTIME_FB__POUND____AnalogSerialOutput__, OFFWAITTIME_FB__POUND__ );
            
            COMMANDRESULT_FB__POUND__ = new Crestron.Logos.SplusObjects.AnalogOutput( COMMANDRESULT_FB__POUND____AnalogSerialOutput__, this );
            m_AnalogOutputList.Add( COMMANDRESULT_FB__POUND____AnalogSerialOutput__, COMMANDRESULT_FB__POUND__ );
            
            COMMANDRESULT_FB__DOLLAR__ = new Crestron.Logos.SplusObjects.StringOutput( COMMANDRESULT_FB__DOLLAR____AnalogSerialOutput__, this );
            m_StringOutputList.Add( COMMANDRESULT_FB__DOLLAR____AnalogSerialOutput__, COMMANDRESULT_FB__DOLLAR__ );
            
            // The parameters are registered at 10 and 11, apart from the signal indexes, and are
            // read later through DEVICEID.Value and ENDPOINTID.Value.
            DEVICEID = new UShortParameter( DEVICEID__Parameter__, this );
            m_ParameterList.Add( DEVICEID__Parameter__, DEVICEID );
            
            ENDPOINTID = new UShortParameter( ENDPOINTID__Parameter__, this );
            m_ParameterList.Add( ENDPOINTID__Parameter__, ENDPOINTID );
            
            
            // Each handler is attached to OnDigitalPush only, so it runs once per rising edge of
            // its input.
            TURNON.OnDigitalPush.Add( new InputChangeHandlerWrapper( TURNON_OnPush_0, false ) );
            TURNOFF.OnDigitalPush.Add( new InputChangeHandlerWrapper( TURNOFF_OnPush_1, false ) );
            OFFWITHEFFECT.OnDigitalPush.Add( new InputChangeHandlerWrapper( OFFWITHEFFECT_OnPush_2, false ) );
            TOGGLE.OnDigitalPush.Add( new InputChangeHandlerWrapper( TOGGLE_OnPush_3, false ) );
            ONWITHRECALLGLOBALSCENE.OnDigitalPush.Add( new InputChangeHandlerWrapper( ONWITHRECALLGLOBALSCENE_OnPush_4, false ) );
            ONWITHTIMEDOFF.OnDigitalPush.Add( new InputChangeHandlerWrapper( ONWITHTIMEDOFF_OnPush_5, false ) );
            // Fills the attribute list of the empty NVRAM structure before it is assigned to the
            // base class's NVRAM property.
            _SplusNVRAM.PopulateCustomAttributeList( true );
            
            NVRAM = _SplusNVRAM;
            
            }
            
        /// <summary>
        /// Creates the cluster object that every handler and FunctionMain use; until this has run,
        /// G_CLUSTER is null.
        /// </summary>
        public override void LogosSimplSharpInitialize()
            {
            G_CLUSTER  = new Zenvatix.SimplSharp.Matter.SimplOnOffCluster();
            
            
            }
            
        /// <summary>
        /// Passes the instance name, reference ID and string encoding through to SplusObject; no
        /// fields are set here.
        /// </summary>
        public UserModuleClass_ON_OFF_CLUSTER_V1_2 ( string InstanceName, string ReferenceID, Crestron.Logos.SplusObjects.CrestronStringEncoding nEncodingType ) : base( InstanceName, ReferenceID, nEncodingType ) {}
        
        
        /// <summary>
        /// Digital input indexes, 0 to 5, one per command; they are the keys used in
        /// m_DigitalInputList.
        /// </summary>
        const uint TURNON__DigitalInput__ = 0;
        const uint TURNOFF__DigitalInput__ = 1;
        const uint OFFWITHEFFECT__DigitalInput__ = 2;
        const uint TOGGLE__DigitalInput__ = 3;
        const uint ONWITHRECALLGLOBALSCENE__DigitalInput__ = 4;
        const uint ONWITHTIMEDOFF__DigitalInput__ = 5;
        /// <summary>
        /// Analog input indexes, counted from 0 separately from the digital inputs.
        /// </summary>
        const uint ONOFFEFFECTIDENTIFIER__POUND____AnalogSerialInput__ = 0;
        const uint EFFECTVARIANT__POUND____AnalogSerialInput__ = 1;
        const uint ONTIME__POUND____AnalogSerialInput__ = 2;
        const uint OFFWAITTIME__POUND____AnalogSerialInput__ = 3;
        const uint ONOFF_FB__DigitalOutput__ = 0;
        const uint GLOBALSCENESCONTROL_FB__DigitalOutput__ = 1;
        /// <summary>
        /// Analog and string output indexes in one shared sequence, 0 to 4; a new output would take
        /// the next free number, 5.
        /// </summary>
        const uint STARTUPONOFF_FB__POUND____AnalogSerialOutput__ = 0;
        const uint ONTIME_FB__POUND____AnalogSerialOutput__ = 1;
        const uint OFFWAITTIME_FB__POUND____AnalogSerialOutput__ = 2;
        const uint COMMANDRESULT_FB__POUND____AnalogSerialOutput__ = 3;
        const uint COMMANDRESULT_FB__DOLLAR____AnalogSerialOutput__ = 4;
        /// <summary>
        /// Parameter indexes, kept apart from the signal indexes used above.
        /// </summary>
        const uint DEVICEID__Parameter__ = 10;
        const uint ENDPOINTID__Parameter__ = 11;
        
        /// <summary>
        /// Returns 1 for null and 0 otherwise, an integer in place of a bool.
        /// </summary>
        public int IsNull(object obj) { return (obj == null) ? 1 : 0; }
        
        
    }
}
