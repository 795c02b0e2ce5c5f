/*
 * Connects a Matter service-area cluster object to control-system signals. A push on one of five
 * digital inputs calls the cluster's select, skip, add, remove or clear operation; skip, add and
 * remove pass the value of the analog area input. FunctionMain hooks five display callbacks onto
 * the cluster, waits for startup to finish and then initialises the cluster with the device and
 * endpoint parameters. After that, the callbacks write the current area, end time, result code,
 * result text and the fifty-slot name and id lists. LogosSimplSharpInitialize must create the
 * cluster before FunctionMain uses it.
 */
using System;
using Crestron.Logos.SplusObjects;
using Crestron.Logos.SplusLibrary;
using Crestron.SimplSharp;
using Zenvatix.SimplSharp.Matter;
using Zenvatix.Matter.Control;
using Zenvatix.Matter.Control.Clusters.ServiceArea;
using IntDisplayDelegate = Zenvatix.SimplSharp.Matter.IntDisplayDelegate;
using StringDisplayDelegate = Zenvatix.SimplSharp.Matter.StringDisplayDelegate;
using AreaDisplayDelegate = Zenvatix.SimplSharp.Matter.AreaDisplayDelegate;

namespace UserModule_SERVICE_AREA_CLUSTER_V1_2
{
    public class UserModuleClass_SERVICE_AREA_CLUSTER_V1_2 : SplusObject
    {
        /// <summary>
        /// Static, so every instance of this module in the program shares this one lock.
        /// </summary>
        static CCriticalSection g_criticalSection = new CCriticalSection();

        /// <summary>
        /// Declares no fields, so there is nothing to keep in non-volatile memory, but
        /// LogosSplusInitialize still creates it and assigns it to NVRAM.
        /// </summary>
        [SplusStructAttribute(-1, true, false)]
        public class SplusNVRAM : SplusStructureBase
        {

            public SplusNVRAM(SplusObject __caller__ ) : base( __caller__ ) {}

        }

        /// <summary>
        /// Wraps each boolean result of the base event as 1 or 0, so integer-style S+ tests can use
        /// it.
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
        /// Same bool-to-1/0 wrapping as the event class, applied to the mutex wait.
        /// </summary>
        public class __CMutex__ : CMutex
        {
            public __CMutex__() {}
            public void Close() { base.Close(); }
            public void ReleaseMutex() { base.ReleaseMutex(); }
            public int WaitForMutex() { return base.WaitForMutex() ? 1 : 0; }
        }


         /// <summary>
         /// Returns 1 for a null reference and 0 for anything else.
         /// </summary>
         public int IsNull ( object obj )
        {
            return (obj == null) ? 1 : 0;
        }


        /// <summary>
        /// The cluster invokes this through an IntDisplayDelegate, not through a signal event, so
        /// it opens its context with the delegate start code. There is no catch block, so an
        /// exception here reaches the cluster that made the call.
        /// </summary>
        public void ONCURRENTAREA ( ushort CURRENTAREA ) 
            { 
            try 
            { 
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();  // For Delegate callbacks in Simpl#
                __context__.SourceCodeLine = 130;
                // The value goes to the analog output unchanged; the cast is from ushort to
                // ushort.
                CURRENTAREA_FB__POUND__  .Value = (ushort) ( CURRENTAREA ) ; 
                
                
            } 
            finally { ObjectFinallyHandler(); } 
            }
            
        /// <summary>
        /// The end time is passed through unscaled, so its unit is whatever the cluster sends.
        /// </summary>
        public void ONESTIMATEDENDTIME ( ushort ESTIMATEDENDTIME ) 
            { 
            try 
            { 
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();  // For Delegate callbacks in Simpl#
                __context__.SourceCodeLine = 135;
                ESTIMATEDENDTIME_FB__POUND__  .Value = (ushort) ( ESTIMATEDENDTIME ) ; 
                
                
            } 
            finally { ObjectFinallyHandler(); } 
            }
            
        /// <summary>
        /// Called once per supported area with a zero-based IDX, which this method maps onto the
        /// one-based output arrays. For example, IDX 0 fills slot 1 and IDX 49 fills slot 50.
        /// </summary>
        public void ONLISTAREA ( SimplSharpString DESC , ushort IDX , ushort ID ) 
            { 
            // A 255-character ASCII buffer that the description passes through on its way to the
            // name output.
            CrestronString LDESC; LDESC  = new CrestronString( CrestronStringEncoding.eEncodingASCII, 255, this );
            
            try 
            { 
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();  // For Delegate callbacks in Simpl#
                __context__.SourceCodeLine = 141;
                // IDX 50 and above is dropped without any feedback, because only 50 output slots
                // exist. So a device with more areas shows only the first fifty indices.
                if ( Functions.TestForTrue  ( ( Functions.BoolToInt (IDX < 50))  ) ) 
                    { 
                    __context__.SourceCodeLine = 143;
                    // Appending an empty string turns the SimplSharpString into a plain string for
                    // UpdateValue.
                    LDESC  .UpdateValue ( DESC + ""  ) ; 
                    __context__.SourceCodeLine = 144;
                    // The +1 shift is needed because LogosSplusInitialize fills AREANAME and
                    // AREAID at indices 1 to 50, and slot 0 is never created.
                    AREANAME [ (int)( (IDX + 1) ) ]  .UpdateValue ( LDESC  ) ; 
                    __context__.SourceCodeLine = 145;
                    AREAID [ (int)( (IDX + 1) ) ] .Value = (ushort) ( ID ) ; 
                    } 
                
                
            } 
            finally { ObjectFinallyHandler(); } 
            }
            
        /// <summary>
        /// Like the other callbacks, this runs on the cluster's calling thread and writes the text
        /// result to the serial output.
        /// </summary>
        public void ONCOMMANDRESULT ( SimplSharpString RESULTMESSAGE ) 
            { 
            try 
            { 
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();  // For Delegate callbacks in Simpl#
                __context__.SourceCodeLine = 151;
                COMMANDRESULT_FB__DOLLAR__  .UpdateValue ( RESULTMESSAGE + ""  ) ; 
                
                
            } 
            finally { ObjectFinallyHandler(); } 
            }
            
        /// <summary>
        /// The numeric command result goes to its own analog output, next to the text written by
        /// ONCOMMANDRESULT.
        /// </summary>
        public void ONCOMMANDENUM ( ushort ENUM ) 
            { 
            try 
            { 
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();  // For Delegate callbacks in Simpl#
                __context__.SourceCodeLine = 156;
                COMMANDRESULT_FB__POUND__  .Value = (ushort) ( ENUM ) ; 
                
                
            } 
            finally { ObjectFinallyHandler(); } 
            }
            
        /// <summary>
        /// Runs on a push of SELECTAREAS. The async call is started and not awaited, so the handler
        /// returns at once. ObjectCatchHandler receives any exception thrown while the call starts,
        /// so it does not leave the event thread.
        /// </summary>
        private object SELECTAREAS_OnPush_0( Object __EventInfo__ )
        
            { 
            SignalEventArgs __eventInfo__ = (SignalEventArgs)__EventInfo__;
            try 
            { 
                SplusExecutionContext __context__ = SplusThreadStartCode(__eventInfo__);
                
                __context__.SourceCodeLine = 105;
                ((ServiceAreaCluster)G_CLUSTER) .SelectAreasAsync () ; 
                
                
            } 
            catch(Exception e) { ObjectCatchHandler(e); }
            finally { ObjectFinallyHandler( __eventInfo__ ); }
            return this;
            }
        
        /// <summary>
        /// Reads AREA# at the moment of the push, so AREA# must hold the wanted area before
        /// SKIPAREA is pulsed.
        /// </summary>
        private object SKIPAREA_OnPush_1( Object __EventInfo__ )
        
            { 
            SignalEventArgs __eventInfo__ = (SignalEventArgs)__EventInfo__;
            try 
            { 
                SplusExecutionContext __context__ = SplusThreadStartCode(__eventInfo__);
                
                __context__.SourceCodeLine = 110;
                ((ServiceAreaCluster)G_CLUSTER) .SkipAreaAsync ( (ushort)( AREA__POUND__  .UshortValue )) ; 
                
                
            } 
            catch(Exception e) { ObjectCatchHandler(e); }
            finally { ObjectFinallyHandler( __eventInfo__ ); }
            return this;
            }
        
        /// <summary>
        /// Like the skip handler, this uses the current AREA# value. Pushing twice with the same
        /// value calls AddArea twice with that area.
        /// </summary>
        private object ADDAREA_OnPush_2( Object __EventInfo__ )
        
            { 
            SignalEventArgs __eventInfo__ = (SignalEventArgs)__EventInfo__;
            try 
            { 
                SplusExecutionContext __context__ = SplusThreadStartCode(__eventInfo__);
                
                __context__.SourceCodeLine = 115;
                ((ServiceAreaCluster)G_CLUSTER) .AddArea ( (ushort)( AREA__POUND__  .UshortValue )) ; 
                
                
            } 
            catch(Exception e) { ObjectCatchHandler(e); }
            finally { ObjectFinallyHandler( __eventInfo__ ); }
            return this;
            }
        
        /// <summary>
        /// Passes the current AREA# value to RemoveArea; what it does with an area that is not
        /// selected is up to the cluster.
        /// </summary>
        private object REMOVEAREA_OnPush_3( Object __EventInfo__ )
        
            { 
            SignalEventArgs __eventInfo__ = (SignalEventArgs)__EventInfo__;
            try 
            { 
                SplusExecutionContext __context__ = SplusThreadStartCode(__eventInfo__);
                
                __context__.SourceCodeLine = 120;
                ((ServiceAreaCluster)G_CLUSTER) .RemoveArea ( (ushort)( AREA__POUND__  .UshortValue )) ; 
                
                
            } 
            catch(Exception e) { ObjectCatchHandler(e); }
            finally { ObjectFinallyHandler( __eventInfo__ ); }
            return this;
            }
        
        /// <summary>
        /// Takes no area argument and ignores AREA#.
        /// </summary>
        private object CLEARSELECTEDAREAS_OnPush_4( Object __EventInfo__ )
        
            { 
            SignalEventArgs __eventInfo__ = (SignalEventArgs)__EventInfo__;
            try 
            { 
                SplusExecutionContext __context__ = SplusThreadStartCode(__eventInfo__);
                
                __context__.SourceCodeLine = 125;
                ((ServiceAreaCluster)G_CLUSTER) .ClearAreas () ; 
                
                
            } 
            catch(Exception e) { ObjectCatchHandler(e); }
            finally { ObjectFinallyHandler( __eventInfo__ ); }
            return this;
            }
        
        /// <summary>
        /// The callbacks are assigned before Initialise, so every callback the cluster makes from
        /// then on has a target. Initialise runs only after WaitForInitializationComplete returns.
        /// G_CLUSTER must already be non-null here; otherwise the first assignment throws and
        /// ObjectCatchHandler receives the exception.
        /// </summary>
        public override object FunctionMain (  object __obj__ ) 
            { 
            try 
            { 
                SplusExecutionContext __context__ = SplusFunctionMainStartCode();
                
                __context__.SourceCodeLine = 167;
                G_CLUSTER . CurrentAreaDisplay = new IntDisplayDelegate( ONCURRENTAREA ) ; 
                __context__.SourceCodeLine = 168;
                G_CLUSTER . EstimatedEndTimeDisplay = new IntDisplayDelegate( ONESTIMATEDENDTIME ) ; 
                __context__.SourceCodeLine = 169;
                G_CLUSTER . SupportedAreaDisplay = new AreaDisplayDelegate( ONLISTAREA ) ; 
                __context__.SourceCodeLine = 171;
                G_CLUSTER . CommandResultDisplay = new StringDisplayDelegate( ONCOMMANDRESULT ) ; 
                __context__.SourceCodeLine = 172;
                G_CLUSTER . CommandEnumDisplay = new IntDisplayDelegate( ONCOMMANDENUM ) ; 
                __context__.SourceCodeLine = 174;
                // This blocks FunctionMain until module startup completes, so the cluster is
                // initialised only after that point.
                WaitForInitializationComplete ( ) ; 
                __context__.SourceCodeLine = 175;
                ((AMatterCluster)G_CLUSTER) . Initialise ( (ushort)( DEVICEID  .Value ), (ushort)( ENDPOINTID  .Value ) ) ; 
                
                
            } 
            catch(Exception e) { ObjectCatchHandler(e); }
            finally { ObjectFinallyHandler( ); }
            return __obj__;
            }
            
    /// <summary>
    /// Each signal is created with its index constant and registered under the same index in the
    /// list for its kind. The handlers and FunctionMain use these objects, so they must exist
    /// before any push or callback arrives.
    /// </summary>
    public override void LogosSplusInitialize()
    {
        _SplusNVRAM = new SplusNVRAM( this );
        
        SELECTAREAS = new DigitalInput( SELECTAREAS__DigitalInput__, this );
        m_DigitalInputList.Add( SELECTAREAS__DigitalInput__, SELECTAREAS );
        
        SKIPAREA = new DigitalInput( SKIPAREA__DigitalInput__, this );
        m_DigitalInputList.Add( SKIPAREA__DigitalInput__, SKIPAREA );
        
        ADDAREA = new DigitalInput( ADDAREA__DigitalInput__, this );
        m_DigitalInputList.Add( ADDAREA__DigitalInput__, ADDAREA );
        
        REMOVEAREA = new DigitalInput( REMOVEAREA__DigitalInput__, this );
        m_DigitalInputList.Add( REMOVEAREA__DigitalInput__, REMOVEAREA );
        
        CLEARSELECTEDAREAS = new DigitalInput( CLEARSELECTEDAREAS__DigitalInput__, this );
        m_DigitalInputList.Add( CLEARSELECTEDAREAS__DigitalInput__, CLEARSELECTEDAREAS );
        
        AREA__POUND__ = new AnalogInput( AREA__POUND____AnalogSerialInput__, this );
        m_AnalogInputList.Add( AREA__POUND____AnalogSerialInput__, AREA__POUND__ );
        
        CURRENTAREA_FB__POUND__ = new AnalogOutput( CURRENTAREA_FB__POUND____AnalogSerialOutput__, this );
        m_AnalogOutputList.Add( CURRENTAREA_FB__POUND____AnalogSerialOutput__, CURRENTAREA_FB__POUND__ );
        
        ESTIMATEDENDTIME_FB__POUND__ = new AnalogOutput( ESTIMATEDENDTIME_FB__POUND____AnalogSerialOutput__, this );
        m_AnalogOutputList.Add( ESTIMATEDENDTIME_FB__POUND____AnalogSerialOutput__, ESTIMATEDENDTIME_FB__POUND__ );
        
        COMMANDRESULT_FB__POUND__ = new AnalogOutput( COMMANDRESULT_FB__POUND____AnalogSerialOutput__, this );
        m_AnalogOutputList.Add( COMMANDRESULT_FB__POUND____AnalogSerialOutput__, COMMANDRESULT_FB__POUND__ );
        
        // Slot i+1 gets output index 4+i, so AREAID[1] is output 4 and AREAID[50] is output 53.
        AREAID = new InOutArray<AnalogOutput>( 50, this );
        for( uint i = 0; i < 50; i++ )
        {
            AREAID[i+1] = new AnalogOutput( AREAID__AnalogSerialOutput__ + i, this );
            m_AnalogOutputList.Add( AREAID__AnalogSerialOutput__ + i, AREAID[i+1] );
        }
        
        COMMANDRESULT_FB__DOLLAR__ = new StringOutput( COMMANDRESULT_FB__DOLLAR____AnalogSerialOutput__, this );
        m_StringOutputList.Add( COMMANDRESULT_FB__DOLLAR____AnalogSerialOutput__, COMMANDRESULT_FB__DOLLAR__ );
        
        AREANAME = new InOutArray<StringOutput>( 50, this );
        // Slot i+1 gets output index 54+i, giving outputs 54 to 103. This range starts directly
        // after AREAID's last output.
        for( uint i = 0; i < 50; i++ )
        {
            AREANAME[i+1] = new StringOutput( AREANAME__AnalogSerialOutput__ + i, this );
            m_StringOutputList.Add( AREANAME__AnalogSerialOutput__ + i, AREANAME[i+1] );
        }
        
        DEVICEID = new UShortParameter( DEVICEID__Parameter__, this );
        m_ParameterList.Add( DEVICEID__Parameter__, DEVICEID );
        
        ENDPOINTID = new UShortParameter( ENDPOINTID__Parameter__, this );
        m_ParameterList.Add( ENDPOINTID__Parameter__, ENDPOINTID );
        
        
        // Handlers are attached only to the push (rising) edge, so releasing a button does
        // nothing.
        SELECTAREAS.OnDigitalPush.Add( new InputChangeHandlerWrapper( SELECTAREAS_OnPush_0, false ) );
        SKIPAREA.OnDigitalPush.Add( new InputChangeHandlerWrapper( SKIPAREA_OnPush_1, false ) );
        ADDAREA.OnDigitalPush.Add( new InputChangeHandlerWrapper( ADDAREA_OnPush_2, false ) );
        REMOVEAREA.OnDigitalPush.Add( new InputChangeHandlerWrapper( REMOVEAREA_OnPush_3, false ) );
        CLEARSELECTEDAREAS.OnDigitalPush.Add( new InputChangeHandlerWrapper( CLEARSELECTEDAREAS_OnPush_4, false ) );
        
        
        _SplusNVRAM.PopulateCustomAttributeList( true );
        
        NVRAM = _SplusNVRAM;
    }
    
    /// <summary>
    /// Creates the cluster that FunctionMain and every push handler dereference; until this runs,
    /// G_CLUSTER is null.
    /// </summary>
    public override void LogosSimplSharpInitialize()
    {
        
        
        G_CLUSTER = new Zenvatix.SimplSharp.Matter.SimplServiceAreaCluster();
    }
    
    public UserModuleClass_SERVICE_AREA_CLUSTER_V1_2 ( string InstanceName, string ReferenceID, Crestron.Logos.SplusObjects.CrestronStringEncoding nEncodingType ) : base( InstanceName, ReferenceID, nEncodingType ) {}
    

    DigitalInput SELECTAREAS;
    DigitalInput SKIPAREA;
    DigitalInput ADDAREA;
    DigitalInput REMOVEAREA;
    DigitalInput CLEARSELECTEDAREAS;
    /// <summary>
    /// The area number that the skip, add and remove handlers read when they are pushed.
    /// </summary>
    AnalogInput AREA__POUND__;
    AnalogOutput CURRENTAREA_FB__POUND__;
    AnalogOutput ESTIMATEDENDTIME_FB__POUND__;
    AnalogOutput COMMANDRESULT_FB__POUND__;
    StringOutput COMMANDRESULT_FB__DOLLAR__;
    /// <summary>
    /// One-based arrays of 50 outputs each, filled by ONLISTAREA from the zero-based IDX.
    /// </summary>
    InOutArray<AnalogOutput> AREAID;
    InOutArray<StringOutput> AREANAME;
    /// <summary>
    /// Device and endpoint numbers that FunctionMain passes to Initialise after casting each to
    /// ushort.
    /// </summary>
    UShortParameter DEVICEID;
    UShortParameter ENDPOINTID;

 /// <summary>
 /// The field type is the Simpl wrapper, and the handlers cast it to ServiceAreaCluster or
 /// AMatterCluster to reach the command and Initialise methods.
 /// </summary>
 private Zenvatix.SimplSharp.Matter.SimplServiceAreaCluster  G_CLUSTER = null;

    
    SplusNVRAM _SplusNVRAM = null;
    
    /// <summary>
    /// Digital inputs, analog inputs, analog/serial outputs and parameters each number their
    /// signals separately, so index 0 appears more than once.
    /// </summary>
    private const uint SELECTAREAS__DigitalInput__ = 0;
    private const uint SKIPAREA__DigitalInput__ = 1;
    private const uint ADDAREA__DigitalInput__ = 2;
    private const uint REMOVEAREA__DigitalInput__ = 3;
    private const uint CLEARSELECTEDAREAS__DigitalInput__ = 4;
    private const uint AREA__POUND____AnalogSerialInput__ = 0;
    private const uint CURRENTAREA_FB__POUND____AnalogSerialOutput__ = 0;
    private const uint ESTIMATEDENDTIME_FB__POUND____AnalogSerialOutput__ = 1;
    private const uint COMMANDRESULT_FB__POUND____AnalogSerialOutput__ = 2;
    /// <summary>
    /// The string result shares the analog/serial output numbering, which is why it sits at 3,
    /// between the numeric outputs and AREAID.
    /// </summary>
    private const uint COMMANDRESULT_FB__DOLLAR____AnalogSerialOutput__ = 3;
    /// <summary>
    /// AREAID covers 4 to 53, and AREANAME begins at 54. Changing either count of 50 means moving
    /// the other base as well, so that the two ranges do not overlap.
    /// </summary>
    private const uint AREAID__AnalogSerialOutput__ = 4;
    private const uint AREANAME__AnalogSerialOutput__ = 54;
    private const uint DEVICEID__Parameter__ = 10;
    private const uint ENDPOINTID__Parameter__ = 11;
    
    }
}
