/*
 * Connects control-logic signals to a SimplColourControlCluster object held in G_CLUSTER. Each
 * digital input edge reads the current analog inputs and calls one colour command on that cluster.
 * The cluster reports back through delegate callbacks, and those callbacks drive the feedback
 * outputs. Setup is split across three methods: LogosSplusInitialize builds and registers every
 * signal and attaches the push and release handlers, LogosSimplSharpInitialize creates the
 * cluster, and FunctionMain wires the callbacks, waits for initialisation and then calls
 * Initialise with the device and endpoint parameters. Step and move-to commands act on push only,
 * while hold commands start on push and stop on release.
 */
using System;
using Crestron.SimplSharp;
using Crestron.SimplSharpPro;
using Crestron.SimplSharpPro.CrestronThread;
using Crestron.SimplSharpPro.Diagnostics;
using Crestron.SimplSharpPro.DeviceSupport;
using Crestron.SimplSharp.CrestronIO;
using Crestron.Logos.SplusObjects;
using Zenvatix.SimplSharp.Matter;
namespace UserModule_COLOUR_CONTROL_CLUSTER_V1_2
{
    /// <summary>
    /// Each placed module gets its own instance, with its own signals and its own cluster object;
    /// only g_criticalSection is shared between instances.
    /// </summary>
    public class UserModuleClass_COLOUR_CONTROL_CLUSTER_V1_2 : SplusObject
    {
        /// <summary>
        /// Static, so a single lock object is shared by every instance of this module class in the
        /// process, not one per instance.
        /// </summary>
        static CCriticalSection g_criticalSection = new CCriticalSection();
        
        
        /// <summary>
        /// These index constants are the keys under which LogosSplusInitialize registers each
        /// signal object. Each signal kind counts from 0 in its own list, so digital inputs run
        /// from 0 to 15.
        /// </summary>
        private const uint MOVETOHUE__DigitalInput__ = 0;
        private const uint CYCLEHUEUP__DigitalInput__ = 1;
        private const uint CYCLEHUEDOWN__DigitalInput__ = 2;
        private const uint INCREMENTHUE__DigitalInput__ = 3;
        private const uint DECREMENTHUE__DigitalInput__ = 4;
        private const uint MOVETOSATURATION__DigitalInput__ = 5;
        private const uint MOVESATURATIONUP__DigitalInput__ = 6;
        private const uint MOVESATURATIONDOWN__DigitalInput__ = 7;
        private const uint INCREMENTSATURATION__DigitalInput__ = 8;
        private const uint DECREMENTSATURATION__DigitalInput__ = 9;
        private const uint MOVETOHUEANDSATURATION__DigitalInput__ = 10;
        private const uint MOVETOCOLOURTEMPERATURE__DigitalInput__ = 11;
        private const uint MOVECOLOURTEMPERATUREUP__DigitalInput__ = 12;
        private const uint MOVECOLOURTEMPERATUREDOWN__DigitalInput__ = 13;
        private const uint INCREMENTCOLOURTEMPERATURE__DigitalInput__ = 14;
        private const uint DECREMENTCOLOURTEMPERATURE__DigitalInput__ = 15;
        /// <summary>
        /// Analog input indexes run from 0 to 8. Each command reads only the subset it needs:
        /// DIRECTION is read only by the hue move-to command, and the two colour temperature limits
        /// are read only by the colour temperature hold and step commands.
        /// </summary>
        private const uint HUE__POUND____AnalogSerialInput__ = 0;
        private const uint SATURATION__POUND____AnalogSerialInput__ = 1;
        private const uint COLOURTEMPERATUREMIREDS__POUND____AnalogSerialInput__ = 2;
        private const uint DIRECTION__POUND____AnalogSerialInput__ = 3;
        private const uint TRANSITIONTIME__POUND____AnalogSerialInput__ = 4;
        private const uint RATE__POUND____AnalogSerialInput__ = 5;
        private const uint STEPSIZE__POUND____AnalogSerialInput__ = 6;
        private const uint MINIMUMCOLOURTEMPERATUREMIREDS__POUND____AnalogSerialInput__ = 7;
        private const uint MAXIMUMCOLOURTEMPERATUREMIREDS__POUND____AnalogSerialInput__ = 8;
        /// <summary>
        /// Digital output indexes run from 0 to 3. They are written only by the four ONSUPPORTS
        /// callbacks, which report what the light can do.
        /// </summary>
        private const uint SUPPORTSHUEANDSATURATION_FB__DigitalOutput__ = 0;
        private const uint SUPPORTSENHANCEDHUE_FB__DigitalOutput__ = 1;
        private const uint SUPPORTSCOLOURLOOP_FB__DigitalOutput__ = 2;
        private const uint SUPPORTSCOLOURTEMPERATURE_FB__DigitalOutput__ = 3;
        /// <summary>
        /// Analog output indexes run from 0 to 7, and each one is written by exactly one callback
        /// further down.
        /// </summary>
        private const uint CURRENTHUE_FB__POUND____AnalogSerialOutput__ = 0;
        private const uint CURRENTSATURATION_FB__POUND____AnalogSerialOutput__ = 1;
        private const uint REMAININGTIME_FB__POUND____AnalogSerialOutput__ = 2;
        private const uint COLOURTEMPERATUREMIREDS_FB__POUND____AnalogSerialOutput__ = 3;
        private const uint COLOURMODE_FB__POUND____AnalogSerialOutput__ = 4;
        private const uint MINCOLOURTEMPERATUREMIREDS_FB__POUND____AnalogSerialOutput__ = 5;
        private const uint MAXCOLOURTEMPERATUREMIREDS_FB__POUND____AnalogSerialOutput__ = 6;
        private const uint COMMANDRESULT_FB__POUND____AnalogSerialOutput__ = 7;
        /// <summary>
        /// The text result takes index 8, continuing the count after the analog outputs 0 to 7. It
        /// is still registered in the separate string output list.
        /// </summary>
        private const uint COMMANDRESULT_FB__DOLLAR____AnalogSerialOutput__ = 8;
        /// <summary>
        /// The two parameter indexes, 10 and 11, are read once in FunctionMain and passed to the
        /// cluster's Initialise call.
        /// </summary>
        private const uint DEVICEID__Parameter__ = 10;
        private const uint ENDPOINTID__Parameter__ = 11;
        
        /// <summary>
        /// Command triggers. Only rising edges send commands, except on the six hold inputs, where
        /// a falling edge also sends a stop.
        /// </summary>
        private Crestron.Logos.SplusObjects.DigitalInput MOVETOHUE;
        private Crestron.Logos.SplusObjects.DigitalInput CYCLEHUEUP;
        private Crestron.Logos.SplusObjects.DigitalInput CYCLEHUEDOWN;
        private Crestron.Logos.SplusObjects.DigitalInput INCREMENTHUE;
        private Crestron.Logos.SplusObjects.DigitalInput DECREMENTHUE;
        private Crestron.Logos.SplusObjects.DigitalInput MOVETOSATURATION;
        private Crestron.Logos.SplusObjects.DigitalInput MOVESATURATIONUP;
        private Crestron.Logos.SplusObjects.DigitalInput MOVESATURATIONDOWN;
        private Crestron.Logos.SplusObjects.DigitalInput INCREMENTSATURATION;
        private Crestron.Logos.SplusObjects.DigitalInput DECREMENTSATURATION;
        private Crestron.Logos.SplusObjects.DigitalInput MOVETOHUEANDSATURATION;
        private Crestron.Logos.SplusObjects.DigitalInput MOVETOCOLOURTEMPERATURE;
        private Crestron.Logos.SplusObjects.DigitalInput MOVECOLOURTEMPERATUREUP;
        private Crestron.Logos.SplusObjects.DigitalInput MOVECOLOURTEMPERATUREDOWN;
        private Crestron.Logos.SplusObjects.DigitalInput INCREMENTCOLOURTEMPERATURE;
        private Crestron.Logos.SplusObjects.DigitalInput DECREMENTCOLOURTEMPERATURE;
        /// <summary>
        /// These analog values are read only at the moment a trigger edge arrives. No change
        /// handler is attached to them, so changing one on its own sends nothing to the light; set
        /// it before pulsing the trigger.
        /// </summary>
        private Crestron.Logos.SplusObjects.AnalogInput HUE__POUND__;
        private Crestron.Logos.SplusObjects.AnalogInput SATURATION__POUND__;
        private Crestron.Logos.SplusObjects.AnalogInput COLOURTEMPERATUREMIREDS__POUND__;
        private Crestron.Logos.SplusObjects.AnalogInput DIRECTION__POUND__;
        private Crestron.Logos.SplusObjects.AnalogInput TRANSITIONTIME__POUND__;
        private Crestron.Logos.SplusObjects.AnalogInput RATE__POUND__;
        private Crestron.Logos.SplusObjects.AnalogInput STEPSIZE__POUND__;
        private Crestron.Logos.SplusObjects.AnalogInput MINIMUMCOLOURTEMPERATUREMIREDS__POUND__;
        private Crestron.Logos.SplusObjects.AnalogInput MAXIMUMCOLOURTEMPERATUREMIREDS__POUND__;
        /// <summary>
        /// Feature flags reported by the cluster. They are set only from the ONSUPPORTS callbacks.
        /// </summary>
        private Crestron.Logos.SplusObjects.DigitalOutput SUPPORTSHUEANDSATURATION_FB;
        private Crestron.Logos.SplusObjects.DigitalOutput SUPPORTSENHANCEDHUE_FB;
        private Crestron.Logos.SplusObjects.DigitalOutput SUPPORTSCOLOURLOOP_FB;
        private Crestron.Logos.SplusObjects.DigitalOutput SUPPORTSCOLOURTEMPERATURE_FB;
        /// <summary>
        /// Numeric feedback. Each output changes only when its matching callback is invoked.
        /// </summary>
        private Crestron.Logos.SplusObjects.AnalogOutput CURRENTHUE_FB__POUND__;
        private Crestron.Logos.SplusObjects.AnalogOutput CURRENTSATURATION_FB__POUND__;
        private Crestron.Logos.SplusObjects.AnalogOutput REMAININGTIME_FB__POUND__;
        private Crestron.Logos.SplusObjects.AnalogOutput COLOURTEMPERATUREMIREDS_FB__POUND__;
        private Crestron.Logos.SplusObjects.AnalogOutput COLOURMODE_FB__POUND__;
        private Crestron.Logos.SplusObjects.AnalogOutput MINCOLOURTEMPERATUREMIREDS_FB__POUND__;
        private Crestron.Logos.SplusObjects.AnalogOutput MAXCOLOURTEMPERATUREMIREDS_FB__POUND__;
        private Crestron.Logos.SplusObjects.AnalogOutput COMMANDRESULT_FB__POUND__;
        /// <summary>
        /// Text form of the latest command result. Its numeric partner is
        /// COMMANDRESULT_FB__POUND__.
        /// </summary>
        private Crestron.Logos.SplusObjects.StringOutput COMMANDRESULT_FB__DOLLAR__;
        /// <summary>
        /// Fixed configuration values. They are read once, after initialisation completes, to
        /// identify the device and endpoint to the cluster.
        /// </summary>
        private UShortParameter DEVICEID;
        private UShortParameter ENDPOINTID;
        /// <summary>
        /// The single cluster object that every push, release and callback goes through. It is
        /// created in LogosSimplSharpInitialize, and every handler dereferences it without a null
        /// check, so it must exist before any of them runs.
        /// </summary>
        SimplColourControlCluster G_CLUSTER;
        /// <summary>
        /// Persistent-storage holder. Its structure declares no fields, so nothing is actually kept
        /// across restarts.
        /// </summary>
        private SplusNVRAM _SplusNVRAM;
        
        /// <summary>
        /// Sends a move-to-hue command built from three inputs read at push time. For example, with
        /// HUE 120, DIRECTION 0 and TRANSITIONTIME 10, the call is MoveToHueAsync(120, 0, 10). This
        /// is the only command that passes DIRECTION.
        /// </summary>
        object MOVETOHUE_OnPush_0(Object __EventInfo__)
        
            { 
            SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
            try
            {
                // Every handler follows the same frame. It is entered through SplusThreadStartCode
                // with the event args, any exception from the cluster call goes to
                // ObjectCatchHandler instead of escaping, and ObjectFinallyHandler receives the
                // same event args in finally, so it runs whether or not the call throws.
                SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
                __context__.SourceCodeLine = 106;
                // The value returned by the call is discarded and nothing waits on it, so the
                // handler finishes as soon as the call returns. Any result reaches the outputs
                // only through the callbacks wired in FunctionMain.
                G_CLUSTER .MoveToHueAsync ( HUE__POUND__ . UshortValue, DIRECTION__POUND__ . UshortValue, TRANSITIONTIME__POUND__ . UshortValue ) ; 
                
            }
            catch(Exception ObjectCatchHandlerException)
            {
                ObjectCatchHandler(ObjectCatchHandlerException);
            }
            finally
            {
                ObjectFinallyHandler( __SignalEventArg__ );
            }
            // Returns the module object as the handler result, the same as every other push and
            // release handler here.
            return this;
            
        }
        
    /// <summary>
    /// Starts continuous upward hue movement while the input is held. It passes only RATE;
    /// TRANSITIONTIME is not used for hold commands. CYCLEHUEUP_OnRelease_2 sends the matching
    /// stop.
    /// </summary>
    object CYCLEHUEUP_OnPush_1(Object __EventInfo__)
    
        { 
        SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
        try
        {
            SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
            __context__.SourceCodeLine = 111;
            // RATE is sampled once here. For example, a value of 25 at push gives
            // CycleHueUpAsync(25), and later changes to RATE do not alter the running movement
            // from this side.
            G_CLUSTER .CycleHueUpAsync ( RATE__POUND__ . UshortValue ) ; 
            
        }
        catch(Exception ObjectCatchHandlerException)
        {
            ObjectCatchHandler(ObjectCatchHandlerException);
        }
        finally
        {
            ObjectFinallyHandler( __SignalEventArg__ );
        }
        return this;
        
    }
    
/// <summary>
/// Stops hue movement when the up input is released. RATE is read again at release, so the value
/// sent with the stop is whatever RATE holds at that moment, which may differ from the value sent
/// at push.
/// </summary>
object CYCLEHUEUP_OnRelease_2(Object __EventInfo__)

    { 
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
        SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        __context__.SourceCodeLine = 116;
        // The same stop call serves both hue directions, so releasing either hold input ends
        // whatever hue movement is running.
        G_CLUSTER .StopHueAsync ( RATE__POUND__ . UshortValue ) ; 
        
    }
    catch(Exception ObjectCatchHandlerException)
    {
        ObjectCatchHandler(ObjectCatchHandlerException);
    }
    finally
    {
        ObjectFinallyHandler( __SignalEventArg__ );
    }
    return this;
    
}

/// <summary>
/// Starts continuous downward hue movement while held. It mirrors CYCLEHUEUP_OnPush_1 and uses only
/// RATE.
/// </summary>
object CYCLEHUEDOWN_OnPush_3(Object __EventInfo__)

    { 
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
        SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        __context__.SourceCodeLine = 121;
        G_CLUSTER .CycleHueDownAsync ( RATE__POUND__ . UshortValue ) ; 
        
    }
    catch(Exception ObjectCatchHandlerException)
    {
        ObjectCatchHandler(ObjectCatchHandlerException);
    }
    finally
    {
        ObjectFinallyHandler( __SignalEventArg__ );
    }
    return this;
    
}

/// <summary>
/// Stops hue movement when the down input is released, using the same StopHueAsync call and the
/// RATE value read at release.
/// </summary>
object CYCLEHUEDOWN_OnRelease_4(Object __EventInfo__)

    { 
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
        SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        __context__.SourceCodeLine = 126;
        G_CLUSTER .StopHueAsync ( RATE__POUND__ . UshortValue ) ; 
        
    }
    catch(Exception ObjectCatchHandlerException)
    {
        ObjectCatchHandler(ObjectCatchHandlerException);
    }
    finally
    {
        ObjectFinallyHandler( __SignalEventArg__ );
    }
    return this;
    
}

/// <summary>
/// Sends one hue step per push. With STEPSIZE 10 and TRANSITIONTIME 5 the call is
/// IncrementHueAsync(10, 5). There is no release handler, so holding the input sends no further
/// steps.
/// </summary>
object INCREMENTHUE_OnPush_5(Object __EventInfo__)

    { 
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
        SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        __context__.SourceCodeLine = 131;
        G_CLUSTER .IncrementHueAsync ( STEPSIZE__POUND__ . UshortValue , TRANSITIONTIME__POUND__ . UshortValue ) ; 
        
    }
    catch(Exception ObjectCatchHandlerException)
    {
        ObjectCatchHandler(ObjectCatchHandlerException);
    }
    finally
    {
        ObjectFinallyHandler( __SignalEventArg__ );
    }
    return this;
    
}

/// <summary>
/// Sends one downward hue step per push, using the same two inputs as the increment. For example,
/// STEPSIZE 10 and TRANSITIONTIME 5 give DecrementHueAsync(10, 5).
/// </summary>
object DECREMENTHUE_OnPush_6(Object __EventInfo__)

    { 
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
        SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        __context__.SourceCodeLine = 136;
        G_CLUSTER .DecrementHueAsync ( STEPSIZE__POUND__ . UshortValue , TRANSITIONTIME__POUND__ . UshortValue ) ; 
        
    }
    catch(Exception ObjectCatchHandlerException)
    {
        ObjectCatchHandler(ObjectCatchHandlerException);
    }
    finally
    {
        ObjectFinallyHandler( __SignalEventArg__ );
    }
    return this;
    
}

/// <summary>
/// Sends a move-to-saturation command. With SATURATION 200 and TRANSITIONTIME 10 the call is
/// MoveToSaturationAsync(200, 10).
/// </summary>
object MOVETOSATURATION_OnPush_7(Object __EventInfo__)

    { 
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
        SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        __context__.SourceCodeLine = 141;
        G_CLUSTER .MoveToSaturationAsync ( SATURATION__POUND__ . UshortValue , TRANSITIONTIME__POUND__ . UshortValue ) ; 
        
    }
    catch(Exception ObjectCatchHandlerException)
    {
        ObjectCatchHandler(ObjectCatchHandlerException);
    }
    finally
    {
        ObjectFinallyHandler( __SignalEventArg__ );
    }
    return this;
    
}

/// <summary>
/// Starts continuous upward saturation movement while held, passing only RATE. It is paired with
/// MOVESATURATIONUP_OnRelease_9.
/// </summary>
object MOVESATURATIONUP_OnPush_8(Object __EventInfo__)

    { 
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
        SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        __context__.SourceCodeLine = 146;
        G_CLUSTER .MoveSaturationUpAsync ( RATE__POUND__ . UshortValue ) ; 
        
    }
    catch(Exception ObjectCatchHandlerException)
    {
        ObjectCatchHandler(ObjectCatchHandlerException);
    }
    finally
    {
        ObjectFinallyHandler( __SignalEventArg__ );
    }
    return this;
    
}

/// <summary>
/// Stops saturation movement on release, sending the RATE value read at release time.
/// </summary>
object MOVESATURATIONUP_OnRelease_9(Object __EventInfo__)

    { 
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
        SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        __context__.SourceCodeLine = 151;
        // StopSaturationAsync is shared with the down-direction release, so either release ends
        // any saturation movement.
        G_CLUSTER .StopSaturationAsync ( RATE__POUND__ . UshortValue ) ; 
        
    }
    catch(Exception ObjectCatchHandlerException)
    {
        ObjectCatchHandler(ObjectCatchHandlerException);
    }
    finally
    {
        ObjectFinallyHandler( __SignalEventArg__ );
    }
    return this;
    
}

/// <summary>
/// Starts continuous downward saturation movement while held. It mirrors the upward push and uses
/// only RATE.
/// </summary>
object MOVESATURATIONDOWN_OnPush_10(Object __EventInfo__)

    { 
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
        SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        __context__.SourceCodeLine = 157;
        G_CLUSTER .MoveSaturationDownAsync ( RATE__POUND__ . UshortValue ) ; 
        
    }
    catch(Exception ObjectCatchHandlerException)
    {
        ObjectCatchHandler(ObjectCatchHandlerException);
    }
    finally
    {
        ObjectFinallyHandler( __SignalEventArg__ );
    }
    return this;
    
}

/// <summary>
/// Stops saturation movement when the down input is released, with the same call used by the up
/// release.
/// </summary>
object MOVESATURATIONDOWN_OnRelease_11(Object __EventInfo__)

    { 
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
        SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        __context__.SourceCodeLine = 162;
        G_CLUSTER .StopSaturationAsync ( RATE__POUND__ . UshortValue ) ; 
        
    }
    catch(Exception ObjectCatchHandlerException)
    {
        ObjectCatchHandler(ObjectCatchHandlerException);
    }
    finally
    {
        ObjectFinallyHandler( __SignalEventArg__ );
    }
    return this;
    
}

/// <summary>
/// Sends one saturation step per push, from STEPSIZE and TRANSITIONTIME. For example, 20 and 5 give
/// IncrementSaturationAsync(20, 5).
/// </summary>
object INCREMENTSATURATION_OnPush_12(Object __EventInfo__)

    { 
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
        SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        __context__.SourceCodeLine = 167;
        G_CLUSTER .IncrementSaturationAsync ( STEPSIZE__POUND__ . UshortValue , TRANSITIONTIME__POUND__ . UshortValue ) ; 
        
    }
    catch(Exception ObjectCatchHandlerException)
    {
        ObjectCatchHandler(ObjectCatchHandlerException);
    }
    finally
    {
        ObjectFinallyHandler( __SignalEventArg__ );
    }
    return this;
    
}

/// <summary>
/// Sends one downward saturation step per push, using the same two inputs as the increment.
/// </summary>
object DECREMENTSATURATION_OnPush_13(Object __EventInfo__)

    { 
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
        SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        __context__.SourceCodeLine = 172;
        G_CLUSTER .DecrementSaturationAsync ( STEPSIZE__POUND__ . UshortValue , TRANSITIONTIME__POUND__ . UshortValue ) ; 
        
    }
    catch(Exception ObjectCatchHandlerException)
    {
        ObjectCatchHandler(ObjectCatchHandlerException);
    }
    finally
    {
        ObjectFinallyHandler( __SignalEventArg__ );
    }
    return this;
    
}

/// <summary>
/// Sets hue and saturation in one command from three inputs. Unlike MOVETOHUE_OnPush_0, it does not
/// pass DIRECTION, so that input has no effect here. For example, HUE 120, SATURATION 200 and
/// TRANSITIONTIME 10 give MoveToHueAndSaturationAsync(120, 200, 10).
/// </summary>
object MOVETOHUEANDSATURATION_OnPush_14(Object __EventInfo__)

    { 
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
        SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        __context__.SourceCodeLine = 177;
        G_CLUSTER .MoveToHueAndSaturationAsync ( HUE__POUND__ . UshortValue , SATURATION__POUND__ . UshortValue , TRANSITIONTIME__POUND__ . UshortValue ) ; 
        
    }
    catch(Exception ObjectCatchHandlerException)
    {
        ObjectCatchHandler(ObjectCatchHandlerException);
    }
    finally
    {
        ObjectFinallyHandler( __SignalEventArg__ );
    }
    return this;
    
}

/// <summary>
/// Sends a move-to-colour-temperature command with only the target and the transition time. The
/// minimum and maximum inputs are not passed on this path, unlike the hold and step colour
/// temperature commands.
/// </summary>
object MOVETOCOLOURTEMPERATURE_OnPush_15(Object __EventInfo__)

    { 
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
        SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        __context__.SourceCodeLine = 182;
        G_CLUSTER .MoveToColourTemperatureAsync ( COLOURTEMPERATUREMIREDS__POUND__ . UshortValue , TRANSITIONTIME__POUND__ . UshortValue ) ; 
        
    }
    catch(Exception ObjectCatchHandlerException)
    {
        ObjectCatchHandler(ObjectCatchHandlerException);
    }
    finally
    {
        ObjectFinallyHandler( __SignalEventArg__ );
    }
    return this;
    
}

/// <summary>
/// Starts continuous upward colour temperature movement while held. It passes RATE together with
/// both limit inputs; for example, RATE 20, MINIMUM 153 and MAXIMUM 370 give
/// MoveColourTemperatureUpAsync(20, 153, 370).
/// </summary>
object MOVECOLOURTEMPERATUREUP_OnPush_16(Object __EventInfo__)

    { 
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
        SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        __context__.SourceCodeLine = 187;
        G_CLUSTER .MoveColourTemperatureUpAsync ( RATE__POUND__ . UshortValue , MINIMUMCOLOURTEMPERATUREMIREDS__POUND__ . UshortValue , MAXIMUMCOLOURTEMPERATUREMIREDS__POUND__ . UshortValue ) ; 
        
    }
    catch(Exception ObjectCatchHandlerException)
    {
        ObjectCatchHandler(ObjectCatchHandlerException);
    }
    finally
    {
        ObjectFinallyHandler( __SignalEventArg__ );
    }
    return this;
    
}

/// <summary>
/// Stops colour temperature movement on release. It sends RATE and both limits as read at release
/// time, so the stop carries the current limits, not the ones sent at push.
/// </summary>
object MOVECOLOURTEMPERATUREUP_OnRelease_17(Object __EventInfo__)

    { 
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
        SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        __context__.SourceCodeLine = 192;
        // StopColourTemperatureAsync is shared with the down-direction release, so either release
        // stops any colour temperature movement.
        G_CLUSTER .StopColourTemperatureAsync ( RATE__POUND__ . UshortValue , MINIMUMCOLOURTEMPERATUREMIREDS__POUND__ . UshortValue , MAXIMUMCOLOURTEMPERATUREMIREDS__POUND__ . UshortValue ) ; 
        
    }
    catch(Exception ObjectCatchHandlerException)
    {
        ObjectCatchHandler(ObjectCatchHandlerException);
    }
    finally
    {
        ObjectFinallyHandler( __SignalEventArg__ );
    }
    return this;
    
}

/// <summary>
/// Starts continuous downward colour temperature movement while held. It takes the same three
/// inputs as the upward push.
/// </summary>
object MOVECOLOURTEMPERATUREDOWN_OnPush_18(Object __EventInfo__)

    { 
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
        SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        __context__.SourceCodeLine = 197;
        G_CLUSTER .MoveColourTemperatureDownAsync ( RATE__POUND__ . UshortValue , MINIMUMCOLOURTEMPERATUREMIREDS__POUND__ . UshortValue , MAXIMUMCOLOURTEMPERATUREMIREDS__POUND__ . UshortValue ) ; 
        
    }
    catch(Exception ObjectCatchHandlerException)
    {
        ObjectCatchHandler(ObjectCatchHandlerException);
    }
    finally
    {
        ObjectFinallyHandler( __SignalEventArg__ );
    }
    return this;
    
}

/// <summary>
/// Stops colour temperature movement when the down input is released, using the same stop call and
/// inputs as the up release.
/// </summary>
object MOVECOLOURTEMPERATUREDOWN_OnRelease_19(Object __EventInfo__)

    { 
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
        SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        __context__.SourceCodeLine = 202;
        G_CLUSTER .StopColourTemperatureAsync ( RATE__POUND__ . UshortValue , MINIMUMCOLOURTEMPERATUREMIREDS__POUND__ . UshortValue , MAXIMUMCOLOURTEMPERATUREMIREDS__POUND__ . UshortValue ) ; 
        
    }
    catch(Exception ObjectCatchHandlerException)
    {
        ObjectCatchHandler(ObjectCatchHandlerException);
    }
    finally
    {
        ObjectFinallyHandler( __SignalEventArg__ );
    }
    return this;
    
}

/// <summary>
/// Sends one colour temperature step per push with four inputs. For example, STEPSIZE 10,
/// TRANSITIONTIME 5, MINIMUM 153 and MAXIMUM 370 give IncrementColourTemperatureAsync(10, 5, 153,
/// 370).
/// </summary>
object INCREMENTCOLOURTEMPERATURE_OnPush_20(Object __EventInfo__)

    { 
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
        SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        __context__.SourceCodeLine = 207;
        G_CLUSTER .IncrementColourTemperatureAsync ( STEPSIZE__POUND__ . UshortValue , TRANSITIONTIME__POUND__ . UshortValue , MINIMUMCOLOURTEMPERATUREMIREDS__POUND__ . UshortValue , MAXIMUMCOLOURTEMPERATUREMIREDS__POUND__ . UshortValue ) ; 
        
    }
    catch(Exception ObjectCatchHandlerException)
    {
        ObjectCatchHandler(ObjectCatchHandlerException);
    }
    finally
    {
        ObjectFinallyHandler( __SignalEventArg__ );
    }
    return this;
    
}

/// <summary>
/// Sends one downward colour temperature step per push, with the same four inputs in the same order
/// as the increment.
/// </summary>
object DECREMENTCOLOURTEMPERATURE_OnPush_21(Object __EventInfo__)

    { 
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
        SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        __context__.SourceCodeLine = 212;
        G_CLUSTER .DecrementColourTemperatureAsync ( STEPSIZE__POUND__ . UshortValue , TRANSITIONTIME__POUND__ . UshortValue , MINIMUMCOLOURTEMPERATUREMIREDS__POUND__ . UshortValue , MAXIMUMCOLOURTEMPERATUREMIREDS__POUND__ . UshortValue ) ; 
        
    }
    catch(Exception ObjectCatchHandlerException)
    {
        ObjectCatchHandler(ObjectCatchHandlerException);
    }
    finally
    {
        ObjectFinallyHandler( __SignalEventArg__ );
    }
    return this;
    
}

/// <summary>
/// Callback invoked by the cluster, not by a signal edge, so it enters through
/// SplusSimplSharpDelegateThreadStartCode instead of the event-based start. It has no catch block,
/// so an exception is passed back to the cluster after the finally call runs.
/// </summary>
public void ONCURRENTHUE ( ushort CURRENTHUE )
    { 
    try
    {
        SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
        __context__.SourceCodeLine = 217;
        // The argument is already a ushort, so the cast leaves it unchanged and the cluster's
        // value reaches the output as is.
        CURRENTHUE_FB__POUND__  .Value = (ushort) ( CURRENTHUE ) ; 
        
    }
    finally
    {
        ObjectFinallyHandler();
    }
    
    }
    
/// <summary>
/// Copies the reported saturation unchanged to its analog output, using the same callback frame as
/// ONCURRENTHUE.
/// </summary>
public void ONCURRENTSATURATION ( ushort CURRENTSATURATION ) 
    { 
    try
    {
        SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
        __context__.SourceCodeLine = 222;
        CURRENTSATURATION_FB__POUND__  .Value = (ushort) ( CURRENTSATURATION ) ; 
        
    }
    finally
    {
        ObjectFinallyHandler();
    }
    
}

/// <summary>
/// Copies the reported remaining time unchanged to its output. No unit conversion happens in this
/// class.
/// </summary>
public void ONREMAININGTIME ( ushort REMAININGTIME )
    { 
    try
    {
        SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
        __context__.SourceCodeLine = 227;
        REMAININGTIME_FB__POUND__  .Value = (ushort) ( REMAININGTIME ) ; 
        
    }
    finally
    {
        ObjectFinallyHandler();
    }
    
    }
    
/// <summary>
/// Copies the reported colour temperature unchanged to its output.
/// </summary>
public void ONCOLOURTEMPERATUREMIREDS ( ushort COLOURTEMPERATUREMIREDS ) 
    { 
    try
    {
        SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
        __context__.SourceCodeLine = 232;
        COLOURTEMPERATUREMIREDS_FB__POUND__  .Value = (ushort) ( COLOURTEMPERATUREMIREDS ) ; 
        
    }
    finally
    {
        ObjectFinallyHandler();
    }
    
}

/// <summary>
/// Copies the reported colour mode number unchanged to its output. This class does not interpret
/// the number.
/// </summary>
public void ONCOLOURMODE ( ushort COLOURMODE )
    { 
    try
    {
        SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
        __context__.SourceCodeLine = 237;
        COLOURMODE_FB__POUND__  .Value = (ushort) ( COLOURMODE ) ; 
        
    }
    finally
    {
        ObjectFinallyHandler();
    }
    
    }
    
/// <summary>
/// Copies the reported minimum colour temperature to its output. It is separate from the minimum
/// input, which is only sent with commands.
/// </summary>
public void ONMINCOLOURTEMPERATUREMIREDS ( ushort MINCOLOURTEMPERATUREMIREDS ) 
    { 
    try
    {
        SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
        __context__.SourceCodeLine = 242;
        MINCOLOURTEMPERATUREMIREDS_FB__POUND__  .Value = (ushort) ( MINCOLOURTEMPERATUREMIREDS ) ; 
        
    }
    finally
    {
        ObjectFinallyHandler();
    }
    
}

/// <summary>
/// Copies the reported maximum colour temperature to its output. It is separate from the maximum
/// input used in commands.
/// </summary>
public void ONMAXCOLOURTEMPERATUREMIREDS ( ushort MAXCOLOURTEMPERATUREMIREDS )
    { 
    try
    {
        SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
        __context__.SourceCodeLine = 247;
        MAXCOLOURTEMPERATUREMIREDS_FB__POUND__  .Value = (ushort) ( MAXCOLOURTEMPERATUREMIREDS ) ; 
        
    }
    finally
    {
        ObjectFinallyHandler();
    }
    
    }
    
/// <summary>
/// Drives the hue and saturation feature flag straight from the number the cluster reports.
/// </summary>
public void ONSUPPORTSHUESATURATION ( ushort SUPPORTED ) 
    { 
    try
    {
        SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
        __context__.SourceCodeLine = 252;
        SUPPORTSHUEANDSATURATION_FB  .Value = (ushort) ( SUPPORTED ) ; 
        
    }
    finally
    {
        ObjectFinallyHandler();
    }
    
}

/// <summary>
/// Drives the enhanced hue feature flag from the reported number, unchanged.
/// </summary>
public void ONSUPPORTSENHANCEDHUE ( ushort SUPPORTED )
    { 
    try
    {
        SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
        __context__.SourceCodeLine = 257;
        SUPPORTSENHANCEDHUE_FB  .Value = (ushort) ( SUPPORTED ) ; 
        
    }
    finally
    {
        ObjectFinallyHandler();
    }
    
    }
    
/// <summary>
/// Drives the colour loop feature flag from the reported number, unchanged.
/// </summary>
public void ONSUPPORTSCOLOURLOOP ( ushort SUPPORTED ) 
    { 
    try
    {
        SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
        __context__.SourceCodeLine = 262;
        SUPPORTSCOLOURLOOP_FB  .Value = (ushort) ( SUPPORTED ) ; 
        
    }
    finally
    {
        ObjectFinallyHandler();
    }
    
}

/// <summary>
/// Drives the colour temperature feature flag from the reported number, unchanged.
/// </summary>
public void ONSUPPORTSCOLOURTEMPERATURE ( ushort SUPPORTED )
    { 
    try
    {
        SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
        __context__.SourceCodeLine = 267;
        SUPPORTSCOLOURTEMPERATURE_FB  .Value = (ushort) ( SUPPORTED ) ; 
        
    }
    finally
    {
        ObjectFinallyHandler();
    }
    
    }
    
/// <summary>
/// Receives the text form of a command result. The SimplSharpString is turned into a plain string
/// with ToString before it is pushed to the string output through UpdateValue.
/// </summary>
public void ONCOMMANDRESULT ( SimplSharpString RESULTMESSAGE ) 
    { 
    try
    {
        SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
        __context__.SourceCodeLine = 272;
        COMMANDRESULT_FB__DOLLAR__  .UpdateValue ( RESULTMESSAGE .ToString() ) ; 
        
    }
    finally
    {
        ObjectFinallyHandler();
    }
    
}

/// <summary>
/// Receives the numeric form of a command result and copies it unchanged to its analog output. This
/// class does not interpret the values.
/// </summary>
public void ONCOMMANDENUM ( ushort ENUM )
    { 
    try
    {
        SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
        __context__.SourceCodeLine = 277;
        COMMANDRESULT_FB__POUND__  .Value = (ushort) ( ENUM ) ; 
        
    }
    finally
    {
        ObjectFinallyHandler();
    }
    
    }
    
/// <summary>
/// Runs the start-up sequence for this instance. All callbacks are attached first, the method then
/// waits for initialisation to complete, and only after that reads the parameters and initialises
/// the cluster.
/// </summary>
public override object FunctionMain (  object __obj__ ) 
    { 
    try
    {
        SplusExecutionContext __context__ = SplusFunctionMainStartCode();
        __context__.SourceCodeLine = 288;
        // The callbacks are attached before Initialise is called, so any value the cluster reports
        // during or after initialisation already has a handler to reach an output.
        G_CLUSTER . CurrentHueDisplay = new IntDisplayDelegate ( ONCURRENTHUE ) ; 
        __context__.SourceCodeLine = 289;
        G_CLUSTER . CurrentSaturationDisplay = new IntDisplayDelegate ( ONCURRENTSATURATION ) ; 
        __context__.SourceCodeLine = 290;
        G_CLUSTER . RemainingTimeDisplay = new IntDisplayDelegate ( ONREMAININGTIME ) ; 
        __context__.SourceCodeLine = 291;
        G_CLUSTER . ColourTemperatureMiredsDisplay = new IntDisplayDelegate ( ONCOLOURTEMPERATUREMIREDS ) ; 
        __context__.SourceCodeLine = 292;
        G_CLUSTER . ColourModeDisplay = new IntDisplayDelegate ( ONCOLOURMODE ) ; 
        __context__.SourceCodeLine = 293;
        G_CLUSTER . MinColourTemperatureMiredsDisplay = new IntDisplayDelegate ( ONMINCOLOURTEMPERATUREMIREDS ) ; 
        __context__.SourceCodeLine = 294;
        G_CLUSTER . MaxColourTemperatureMiredsDisplay = new IntDisplayDelegate ( ONMAXCOLOURTEMPERATUREMIREDS ) ; 
        __context__.SourceCodeLine = 295;
        G_CLUSTER . SupportsHueSaturationDisplay = new IntDisplayDelegate ( ONSUPPORTSHUESATURATION ) ; 
        __context__.SourceCodeLine = 296;
        G_CLUSTER . SupportsEnhancedHueDisplay = new IntDisplayDelegate ( ONSUPPORTSENHANCEDHUE ) ; 
        __context__.SourceCodeLine = 297;
        G_CLUSTER . SupportsColourLoopDisplay = new IntDisplayDelegate ( ONSUPPORTSCOLOURLOOP ) ; 
        __context__.SourceCodeLine = 298;
        G_CLUSTER . SupportsColourTemperatureDisplay = new IntDisplayDelegate ( ONSUPPORTSCOLOURTEMPERATURE ) ; 
        __context__.SourceCodeLine = 300;
        // Text results use a StringDisplayDelegate; every other callback uses the integer delegate
        // type.
        G_CLUSTER . CommandResultDisplay = new StringDisplayDelegate ( ONCOMMANDRESULT ) ; 
        __context__.SourceCodeLine = 301;
        G_CLUSTER . CommandEnumDisplay = new IntDisplayDelegate ( ONCOMMANDENUM ) ; 
        __context__.SourceCodeLine = 303;
        // Blocks here until initialisation completes, so the parameter values read on the next
        // step are available to Initialise.
        WaitForInitializationComplete ( ) ; 
        __context__.SourceCodeLine = 304;
        // Passes the two parameter values to the cluster. For example, DEVICEID 3 and ENDPOINTID 1
        // give Initialise(3, 1).
        G_CLUSTER . Initialise ( (ushort)( DEVICEID  .Value ) , (ushort)( ENDPOINTID  .Value ) ) ; 
        
        
    }
    catch(Exception ObjectCatchHandlerException)
    {
        // An exception during set-up goes to ObjectCatchHandler. Any callbacks already attached
        // before the failure stay attached.
        ObjectCatchHandler(ObjectCatchHandlerException);
    }
    finally
    {
        
        ObjectFinallyHandler();
        }
    // Returns the object it was given, unchanged.
    return __obj__;
    }
    
/// <summary>
/// Builds every signal object for this instance and attaches the edge handlers.
/// </summary>
public override void LogosSplusInitialize()
{
    // The storage holder is created first, because it is registered through
    // PopulateCustomAttributeList and assigned to NVRAM at the end of this method.
    _SplusNVRAM = new SplusNVRAM( this );
    
    // Each signal is built with its index constant and then added to the matching list under that
    // same index, so the constant, the object and the list key stay aligned. The same pattern
    // repeats for every signal below.
    MOVETOHUE = new Crestron.Logos.SplusObjects.DigitalInput( MOVETOHUE__DigitalInput__, this );
    m_DigitalInputList.Add( MOVETOHUE__DigitalInput__, MOVETOHUE );
    
    CYCLEHUEUP = new Crestron.Logos.SplusObjects.DigitalInput( CYCLEHUEUP__DigitalInput__, this );
    m_DigitalInputList.Add( CYCLEHUEUP__DigitalInput__, CYCLEHUEUP );
    
    CYCLEHUEDOWN = new Crestron.Logos.SplusObjects.DigitalInput( CYCLEHUEDOWN__DigitalInput__, this );
    m_DigitalInputList.Add( CYCLEHUEDOWN__DigitalInput__, CYCLEHUEDOWN );
    
    INCREMENTHUE = new Crestron.Logos.SplusObjects.DigitalInput( INCREMENTHUE__DigitalInput__, this );
    m_DigitalInputList.Add( INCREMENTHUE__DigitalInput__, INCREMENTHUE );
    
    DECREMENTHUE = new Crestron.Logos.SplusObjects.DigitalInput( DECREMENTHUE__DigitalInput__, this );
    m_DigitalInputList.Add( DECREMENTHUE__DigitalInput__, DECREMENTHUE );
    
    MOVETOSATURATION = new Crestron.Logos.SplusObjects.DigitalInput( MOVETOSATURATION__DigitalInput__, this );
    m_DigitalInputList.Add( MOVETOSATURATION__DigitalInput__, MOVETOSATURATION );
    
    MOVESATURATIONUP = new Crestron.Logos.SplusObjects.DigitalInput( MOVESATURATIONUP__DigitalInput__, this );
    m_DigitalInputList.Add( MOVESATURATIONUP__DigitalInput__, MOVESATURATIONUP );
    
    MOVESATURATIONDOWN = new Crestron.Logos.SplusObjects.DigitalInput( MOVESATURATIONDOWN__DigitalInput__, this );
    m_DigitalInputList.Add( MOVESATURATIONDOWN__DigitalInput__, MOVESATURATIONDOWN );
    
    INCREMENTSATURATION = new Crestron.Logos.SplusObjects.DigitalInput( INCREMENTSATURATION__DigitalInput__, this );
    m_DigitalInputList.Add( INCREMENTSATURATION__DigitalInput__, INCREMENTSATURATION );
    
    DECREMENTSATURATION = new Crestron.Logos.SplusObjects.DigitalInput( DECREMENTSATURATION__DigitalInput__, this );
    m_DigitalInputList.Add( DECREMENTSATURATION__DigitalInput__, DECREMENTSATURATION );
    
    MOVETOHUEANDSATURATION = new Crestron.Logos.SplusObjects.DigitalInput( MOVETOHUEANDSATURATION__DigitalInput__, this );
    m_DigitalInputList.Add( MOVETOHUEANDSATURATION__DigitalInput__, MOVETOHUEANDSATURATION );
    
    MOVETOCOLOURTEMPERATURE = new Crestron.Logos.SplusObjects.DigitalInput( MOVETOCOLOURTEMPERATURE__DigitalInput__, this );
    m_DigitalInputList.Add( MOVETOCOLOURTEMPERATURE__DigitalInput__, MOVETOCOLOURTEMPERATURE );
    
    MOVECOLOURTEMPERATUREUP = new Crestron.Logos.SplusObjects.DigitalInput( MOVECOLOURTEMPERATUREUP__DigitalInput__, this );
    m_DigitalInputList.Add( MOVECOLOURTEMPERATUREUP__DigitalInput__, MOVECOLOURTEMPERATUREUP );
    
    MOVECOLOURTEMPERATUREDOWN = new Crestron.Logos.SplusObjects.DigitalInput( MOVECOLOURTEMPERATUREDOWN__DigitalInput__, this );
    m_DigitalInputList.Add( MOVECOLOURTEMPERATUREDOWN__DigitalInput__, MOVECOLOURTEMPERATUREDOWN );
    
    INCREMENTCOLOURTEMPERATURE = new Crestron.Logos.SplusObjects.DigitalInput( INCREMENTCOLOURTEMPERATURE__DigitalInput__, this );
    m_DigitalInputList.Add( INCREMENTCOLOURTEMPERATURE__DigitalInput__, INCREMENTCOLOURTEMPERATURE );
    
    DECREMENTCOLOURTEMPERATURE = new Crestron.Logos.SplusObjects.DigitalInput( DECREMENTCOLOURTEMPERATURE__DigitalInput__, this );
    m_DigitalInputList.Add( DECREMENTCOLOURTEMPERATURE__DigitalInput__, DECREMENTCOLOURTEMPERATURE );
    
    // Feature flag outputs are registered in the digital output list under indexes 0 to 3.
    SUPPORTSHUEANDSATURATION_FB = new Crestron.Logos.SplusObjects.DigitalOutput( SUPPORTSHUEANDSATURATION_FB__DigitalOutput__, this );
    m_DigitalOutputList.Add( SUPPORTSHUEANDSATURATION_FB__DigitalOutput__, SUPPORTSHUEANDSATURATION_FB );
    
    SUPPORTSENHANCEDHUE_FB = new Crestron.Logos.SplusObjects.DigitalOutput( SUPPORTSENHANCEDHUE_FB__DigitalOutput__, this );
    m_DigitalOutputList.Add( SUPPORTSENHANCEDHUE_FB__DigitalOutput__, SUPPORTSENHANCEDHUE_FB );
    
    SUPPORTSCOLOURLOOP_FB = new Crestron.Logos.SplusObjects.DigitalOutput( SUPPORTSCOLOURLOOP_FB__DigitalOutput__, this );
    m_DigitalOutputList.Add( SUPPORTSCOLOURLOOP_FB__DigitalOutput__, SUPPORTSCOLOURLOOP_FB );
    
    SUPPORTSCOLOURTEMPERATURE_FB = new Crestron.Logos.SplusObjects.DigitalOutput( SUPPORTSCOLOURTEMPERATURE_FB__DigitalOutput__, this );
    m_DigitalOutputList.Add( SUPPORTSCOLOURTEMPERATURE_FB__DigitalOutput__, SUPPORTSCOLOURTEMPERATURE_FB );
    
    // Command parameters are registered in the analog input list under indexes 0 to 8.
    HUE__POUND__ = new Crestron.Logos.SplusObjects.AnalogInput( HUE__POUND____AnalogSerialInput__, this );
    m_AnalogInputList.Add( HUE__POUND____AnalogSerialInput__, HUE__POUND__ );
    
    SATURATION__POUND__ = new Crestron.Logos.SplusObjects.AnalogInput( SATURATION__POUND____AnalogSerialInput__, this );
    m_AnalogInputList.Add( SATURATION__POUND____AnalogSerialInput__, SATURATION__POUND__ );
    
    COLOURTEMPERATUREMIREDS__POUND__ = new Crestron.Logos.SplusObjects.AnalogInput( COLOURTEMPERATUREMIREDS__POUND____AnalogSerialInput__, this );
    m_AnalogInputList.Add( COLOURTEMPERATUREMIREDS__POUND____AnalogSerialInput__, COLOURTEMPERATUREMIREDS__POUND__ );
    
    DIRECTION__POUND__ = new Crestron.Logos.SplusObjects.AnalogInput( DIRECTION__POUND____AnalogSerialInput__, this );
    m_AnalogInputList.Add( DIRECTION__POUND____AnalogSerialInput__, DIRECTION__POUND__ );
    
    TRANSITIONTIME__POUND__ = new Crestron.Logos.SplusObjects.AnalogInput( TRANSITIONTIME__POUND____AnalogSerialInput__, this );
    m_AnalogInputList.Add( TRANSITIONTIME__POUND____AnalogSerialInput__, TRANSITIONTIME__POUND__ );
    
    RATE__POUND__ = new Crestron.Logos.SplusObjects.AnalogInput( RATE__POUND____AnalogSerialInput__, this );
    m_AnalogInputList.Add( RATE__POUND____AnalogSerialInput__, RATE__POUND__ );
    
    STEPSIZE__POUND__ = new Crestron.Logos.SplusObjects.AnalogInput( STEPSIZE__POUND____AnalogSerialInput__, this );
    m_AnalogInputList.Add( STEPSIZE__POUND____AnalogSerialInput__, STEPSIZE__POUND__ );
    
    MINIMUMCOLOURTEMPERATUREMIREDS__POUND__ = new Crestron.Logos.SplusObjects.AnalogInput( MINIMUMCOLOURTEMPERATUREMIREDS__POUND____AnalogSerialInput__, this );
    m_AnalogInputList.Add( MINIMUMCOLOURTEMPERATUREMIREDS__POUND____AnalogSerialInput__, MINIMUMCOLOURTEMPERATUREMIREDS__POUND__ );
    
    MAXIMUMCOLOURTEMPERATUREMIREDS__POUND__ = new Crestron.Logos.SplusObjects.AnalogInput( MAXIMUMCOLOURTEMPERATUREMIREDS__POUND____AnalogSerialInput__, this );
    m_AnalogInputList.Add( MAXIMUMCOLOURTEMPERATUREMIREDS__POUND____AnalogSerialInput__, MAXIMUMCOLOURTEMPERATUREMIREDS__POUND__ );
    
    // Feedback values are registered in the analog output list under indexes 0 to 7.
    CURRENTHUE_FB__POUND__ = new Crestron.Logos.SplusObjects.AnalogOutput( CURRENTHUE_FB__POUND____AnalogSerialOutput__, this );
    m_AnalogOutputList.Add( CURRENTHUE_FB__POUND____AnalogSerialOutput__, CURRENTHUE_FB__POUND__ );
    
    CURRENTSATURATION_FB__POUND__ = new Crestron.Logos.SplusObjects.AnalogOutput( CURRENTSATURATION_FB__POUND____AnalogSerialOutput__, this );
    m_AnalogOutputList.Add( CURRENTSATURATION_FB__POUND____AnalogSerialOutput__, CURRENTSATURATION_FB__POUND__ );
    
    REMAININGTIME_FB__POUND__ = new Crestron.Logos.SplusObjects.AnalogOutput( REMAININGTIME_FB__POUND____AnalogSerialOutput__, this );
    m_AnalogOutputList.Add( REMAININGTIME_FB__POUND____AnalogSerialOutput__, REMAININGTIME_FB__POUND__ );
    
    COLOURTEMPERATUREMIREDS_FB__POUND__ = new Crestron.Logos.SplusObjects.AnalogOutput( COLOURTEMPERATUREMIREDS_FB__POUND____AnalogSerialOutput__, this );
    m_AnalogOutputList.Add( COLOURTEMPERATUREMIREDS_FB__POUND____AnalogSerialOutput__, COLOURTEMPERATUREMIREDS_FB__POUND__ );
    
    COLOURMODE_FB__POUND__ = new Crestron.Logos.SplusObjects.AnalogOutput( COLOURMODE_FB__POUND____AnalogSerialOutput__, this );
    m_AnalogOutputList.Add( COLOURMODE_FB__POUND____AnalogSerialOutput__, COLOURMODE_FB__POUND__ );
    
    MINCOLOURTEMPERATUREMIREDS_FB__POUND__ = new Crestron.Logos.SplusObjects.AnalogOutput( MINCOLOURTEMPERATUREMIREDS_FB__POUND____AnalogSerialOutput__, this );
    m_AnalogOutputList.Add( MINCOLOURTEMPERATUREMIREDS_FB__POUND____AnalogSerialOutput__, MINCOLOURTEMPERATUREMIREDS_FB__POUND__ );
    
    MAXCOLOURTEMPERATUREMIREDS_FB__POUND__ = new Crestron.Logos.SplusObjects.AnalogOutput( MAXCOLOURTEMPERATUREMIREDS_FB__POUND____AnalogSerialOutput__, this );
    m_AnalogOutputList.Add( MAXCOLOURTEMPERATUREMIREDS_FB__POUND____AnalogSerialOutput__, MAXCOLOURTEMPERATUREMIREDS_FB__POUND__ );
    
    COMMANDRESULT_FB__POUND__ = new Crestron.Logos.SplusObjects.AnalogOutput( COMMANDRESULT_FB__POUND____AnalogSerialOutput__, this );
    m_AnalogOutputList.Add( COMMANDRESULT_FB__POUND____AnalogSerialOutput__, COMMANDRESULT_FB__POUND__ );
    
    // The text result is registered in the string output list under index 8.
    COMMANDRESULT_FB__DOLLAR__ = new Crestron.Logos.SplusObjects.StringOutput( COMMANDRESULT_FB__DOLLAR____AnalogSerialOutput__, this );
    m_StringOutputList.Add( COMMANDRESULT_FB__DOLLAR____AnalogSerialOutput__, COMMANDRESULT_FB__DOLLAR__ );
    
    // Both parameters are registered in the parameter list under indexes 10 and 11.
    DEVICEID = new UShortParameter( DEVICEID__Parameter__, this );
    m_ParameterList.Add( DEVICEID__Parameter__, DEVICEID );
    
    ENDPOINTID = new UShortParameter( ENDPOINTID__Parameter__, this );
    m_ParameterList.Add( ENDPOINTID__Parameter__, ENDPOINTID );
    
    
    // Step and move-to inputs get a push handler only. The six hold inputs, starting with
    // CYCLEHUEUP, also get a release handler that sends the matching stop.
    MOVETOHUE.OnDigitalPush.Add( new InputChangeHandlerWrapper( MOVETOHUE_OnPush_0, false ) );
    CYCLEHUEUP.OnDigitalPush.Add( new InputChangeHandlerWrapper( CYCLEHUEUP_OnPush_1, false ) );
    // This release handler must stay paired with CYCLEHUEUP_OnPush_1. Without it, a held hue
    // movement would never be told to stop from this module.
    CYCLEHUEUP.OnDigitalRelease.Add( new InputChangeHandlerWrapper( CYCLEHUEUP_OnRelease_2, false ) );
    CYCLEHUEDOWN.OnDigitalPush.Add( new InputChangeHandlerWrapper( CYCLEHUEDOWN_OnPush_3, false ) );
    CYCLEHUEDOWN.OnDigitalRelease.Add( new InputChangeHandlerWrapper( CYCLEHUEDOWN_OnRelease_4, false ) );
    INCREMENTHUE.OnDigitalPush.Add( new InputChangeHandlerWrapper( INCREMENTHUE_OnPush_5, false ) );
    DECREMENTHUE.OnDigitalPush.Add( new InputChangeHandlerWrapper( DECREMENTHUE_OnPush_6, false ) );
    MOVETOSATURATION.OnDigitalPush.Add( new InputChangeHandlerWrapper( MOVETOSATURATION_OnPush_7, false ) );
    MOVESATURATIONUP.OnDigitalPush.Add( new InputChangeHandlerWrapper( MOVESATURATIONUP_OnPush_8, false ) );
    // The saturation hold pairs follow the same push-then-release pattern as the hue pairs.
    MOVESATURATIONUP.OnDigitalRelease.Add( new InputChangeHandlerWrapper( MOVESATURATIONUP_OnRelease_9, false ) );
    MOVESATURATIONDOWN.OnDigitalPush.Add( new InputChangeHandlerWrapper( MOVESATURATIONDOWN_OnPush_10, false ) );
    MOVESATURATIONDOWN.OnDigitalRelease.Add( new InputChangeHandlerWrapper( MOVESATURATIONDOWN_OnRelease_11, false ) );
    INCREMENTSATURATION.OnDigitalPush.Add( new InputChangeHandlerWrapper( INCREMENTSATURATION_OnPush_12, false ) );
    DECREMENTSATURATION.OnDigitalPush.Add( new InputChangeHandlerWrapper( DECREMENTSATURATION_OnPush_13, false ) );
    MOVETOHUEANDSATURATION.OnDigitalPush.Add( new InputChangeHandlerWrapper( MOVETOHUEANDSATURATION_OnPush_14, false ) );
    MOVETOCOLOURTEMPERATURE.OnDigitalPush.Add( new InputChangeHandlerWrapper( MOVETOCOLOURTEMPERATURE_OnPush_15, false ) );
    MOVECOLOURTEMPERATUREUP.OnDigitalPush.Add( new InputChangeHandlerWrapper( MOVECOLOURTEMPERATUREUP_OnPush_16, false ) );
    // The colour temperature hold pairs follow the same pattern and pass both limits on release as
    // well as on push.
    MOVECOLOURTEMPERATUREUP.OnDigitalRelease.Add( new InputChangeHandlerWrapper( MOVECOLOURTEMPERATUREUP_OnRelease_17, false ) );
    MOVECOLOURTEMPERATUREDOWN.OnDigitalPush.Add( new InputChangeHandlerWrapper( MOVECOLOURTEMPERATUREDOWN_OnPush_18, false ) );
    MOVECOLOURTEMPERATUREDOWN.OnDigitalRelease.Add( new InputChangeHandlerWrapper( MOVECOLOURTEMPERATUREDOWN_OnRelease_19, false ) );
    INCREMENTCOLOURTEMPERATURE.OnDigitalPush.Add( new InputChangeHandlerWrapper( INCREMENTCOLOURTEMPERATURE_OnPush_20, false ) );
    DECREMENTCOLOURTEMPERATURE.OnDigitalPush.Add( new InputChangeHandlerWrapper( DECREMENTCOLOURTEMPERATURE_OnPush_21, false ) );
    // Registers the attributes of the storage structure, which declares none in this class.
    _SplusNVRAM.PopulateCustomAttributeList( true );
    
    // Hands the storage holder to the base class through its NVRAM property.
    NVRAM = _SplusNVRAM;
    
}

/// <summary>
/// The only place G_CLUSTER is assigned. Every push, release and FunctionMain call dereferences it.
/// </summary>
public override void LogosSimplSharpInitialize()
{
    G_CLUSTER = new Zenvatix.SimplSharp.Matter.SimplColourControlCluster();
    
    
}

/// <summary>
/// Passes the instance name, reference ID and string encoding straight to SplusObject, with no
/// other set-up.
/// </summary>
public UserModuleClass_COLOUR_CONTROL_CLUSTER_V1_2 ( string InstanceName, string ReferenceID, Crestron.Logos.SplusObjects.CrestronStringEncoding nEncodingType ) : base( InstanceName, ReferenceID, nEncodingType ) {}





/// <summary>
/// Returns 1 for a null reference and 0 otherwise, giving an integer result instead of a bool.
/// </summary>
public int IsNull ( object obj )
{
 return (obj == null) ? 1 : 0;
}


/// <summary>
/// The storage structure has no fields, so it holds no data.
/// </summary>
[SplusStructAttribute(-1, true, false)]
public class SplusNVRAM : SplusStructureBase
{

    public SplusNVRAM( SplusObject __caller__ ) : base ( __caller__ ) {}
    
    
    
};



/// <summary>
/// Wraps CEvent so that each result comes back as 1 or 0 instead of true or false.
/// </summary>
public class __CEvent__ : CEvent
{
    public __CEvent__() : base() {}

    
    
    public void Close()
    {
        base.Close();
    }
    
    
    
    public int Reset()
    {
        // The ushort 1 or 0 widens to int on return, so callers get 1 when the base Reset returns
        // true and 0 otherwise.
        return (base.Reset() == true) ? (ushort)1 : (ushort)0;
    }
    
    public int Set()
    {
        return (base.Set() == true) ? (ushort)1 : (ushort)0;
    }
    
    /// <summary>
    /// The timeout is passed through in milliseconds; the result is 1 when the base Wait returns
    /// true and 0 otherwise.
    /// </summary>
    public int Wait( int timeOutInMs )
    {
        return (base.Wait( timeOutInMs ) == true) ? (ushort) 1 : (ushort) 0;
    }
    
}

/// <summary>
/// Wraps CMutex with the same conversion from bool to 1 or 0 as the event wrapper.
/// </summary>
public class __CMutex__ : CMutex
{
    public __CMutex__() : base() {}
    
    
    
    public void Close()
    {
        base.Close();
    }
    
    public void ReleaseMutex()
    {
        base.ReleaseMutex();
    }
    
    public int WaitForMutex()
    {
        // Returns 1 when the base WaitForMutex returns true and 0 otherwise.
        return base.WaitForMutex() == true ? (ushort)1 : (ushort)0;
    }
    
}


}
}
