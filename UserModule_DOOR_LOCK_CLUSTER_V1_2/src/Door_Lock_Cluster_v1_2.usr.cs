/*
 * Connects a SIMPL+ program to a door lock cluster object. Seven digital inputs each call one
 * asynchronous lock or PIN command on G_CLUSTER, passing along the current analog input values and
 * the PINCODE text. Feedback travels the other way: FunctionMain hands G_CLUSTER one delegate per
 * attribute, and each delegate copies the value it receives onto a matching digital, analog or
 * string output. At start-up, LogosSplusInitialize builds and registers every signal and push
 * handler, and LogosSimplSharpInitialize creates G_CLUSTER. FunctionMain, which needs G_CLUSTER to
 * exist, then wires the delegates, waits for initialisation to finish and calls Initialise with
 * the DEVICEID and ENDPOINTID parameters. G_CLUSTER is the only state the handlers share, and the
 * module keeps no copy of lock state of its own.
 */
using System;
using Crestron.SimplSharp;
using Crestron.SimplSharpPro;
using Crestron.SimplSharpPro.DeviceSupport;
using Crestron.SimplSharpPro.CrestronThread;
using Crestron.SimplSharpPro.Diagnostics;
using Crestron.SimplSharpPro.UI;
using Crestron.Logos.SplusObjects;

namespace UserModule_DOOR_LOCK_CLUSTER_V1_2
{
    /// <summary>
    /// The module class that the SIMPL+ runtime instantiates. Its constructor only forwards to
    /// SplusObject, so all signal setup happens in the two initialise overrides rather than at
    /// construction.
    /// </summary>
    public class UserModuleClass_DOOR_LOCK_CLUSTER_V1_2 : SplusObject
    {
        /// <summary>
        /// Static, so every instance of this module in a program shares this one critical section
        /// object.
        /// </summary>
        static CCriticalSection g_criticalSection = new CCriticalSection();
        
        /// <summary>
        /// Digital input indices run 0 to 6 in the order the inputs are declared.
        /// LogosSplusInitialize uses each constant both to construct the input and as its key in
        /// m_DigitalInputList, so the two must stay identical.
        /// </summary>
        const uint LOCK__DigitalInput__ = 0;
        const uint UNLOCK__DigitalInput__ = 1;
        const uint TOGGLE__DigitalInput__ = 2;
        const uint UNLOCKWITHTIMEOUT__DigitalInput__ = 3;
        const uint SETPINCODE__DigitalInput__ = 4;
        const uint CLEARPINCODE__DigitalInput__ = 5;
        const uint CLEARALLPINCODES__DigitalInput__ = 6;
        /// <summary>
        /// The analog inputs and the PINCODE string input share one index space. Analog inputs take
        /// 0 to 4 and the string input takes 5, so a new analog input would need PINCODE's index
        /// moved to keep the numbers unique.
        /// </summary>
        const uint TIMEOUT__POUND____AnalogSerialInput__ = 0;
        const uint USERID__POUND____AnalogSerialInput__ = 1;
        const uint USERSTATUS__POUND____AnalogSerialInput__ = 2;
        const uint USERTYPE__POUND____AnalogSerialInput__ = 3;
        const uint PINSLOT__POUND____AnalogSerialInput__ = 4;
        const uint PINCODE__AnalogSerialInput__ = 5;
        /// <summary>
        /// Digital outputs are numbered 0 to 5, separately from the analog and string outputs.
        /// </summary>
        const uint ACTUATORENABLED_FB__DigitalOutput__ = 0;
        const uint SUPPORTS_NORMALOPERATINGMODE_FB__DigitalOutput__ = 1;
        const uint SUPPORTS_VACATIONOPERATINGMODE_FB__DigitalOutput__ = 2;
        const uint SUPPORTS_PRIVACYOPERATINGMODE_FB__DigitalOutput__ = 3;
        const uint SUPPORTS_NOREMOTELOCKUNLOCKMODE_FB__DigitalOutput__ = 4;
        const uint SUPPORTS_PASSAGEMODE_FB__DigitalOutput__ = 5;
        /// <summary>
        /// Analog outputs take 0 to 6 and the command result string output takes 7, sharing one
        /// index space the same way the inputs do.
        /// </summary>
        const uint LOCKSTATE_FB__POUND____AnalogSerialOutput__ = 0;
        const uint AUTORELOCKTIME_FB__POUND____AnalogSerialOutput__ = 1;
        const uint LOCKTYPE_FB__POUND____AnalogSerialOutput__ = 2;
        const uint DOORSTATE_FB__POUND____AnalogSerialOutput__ = 3;
        const uint OPENPERIOD_FB__POUND____AnalogSerialOutput__ = 4;
        const uint OPERATINGMODE_FB__POUND____AnalogSerialOutput__ = 5;
        const uint COMMANDRESULT_FB__POUND____AnalogSerialOutput__ = 6;
        /// <summary>
        /// The text counterpart of COMMANDRESULT_FB#, which is the numeric one. The cluster reports
        /// a command's outcome through both.
        /// </summary>
        const uint COMMANDRESULT_FB__DOLLAR____AnalogSerialOutput__ = 7;
        /// <summary>
        /// Parameter indices start at 10 rather than continuing from the signal numbering. They are
        /// read once, in FunctionMain, when Initialise is called.
        /// </summary>
        const uint DEVICEID__Parameter__ = 10;
        const uint ENDPOINTID__Parameter__ = 11;
        
        /// <summary>
        /// Command triggers. Only a rising edge is handled, because each input registers only an
        /// OnDigitalPush handler.
        /// </summary>
        Crestron.Logos.SplusObjects.DigitalInput LOCK;
        Crestron.Logos.SplusObjects.DigitalInput UNLOCK;
        Crestron.Logos.SplusObjects.DigitalInput TOGGLE;
        Crestron.Logos.SplusObjects.DigitalInput UNLOCKWITHTIMEOUT;
        Crestron.Logos.SplusObjects.DigitalInput SETPINCODE;
        Crestron.Logos.SplusObjects.DigitalInput CLEARPINCODE;
        Crestron.Logos.SplusObjects.DigitalInput CLEARALLPINCODES;
        /// <summary>
        /// Arguments read when a command input is pushed, not when these values change. Each one
        /// must therefore hold its value before the matching trigger is pushed.
        /// </summary>
        Crestron.Logos.SplusObjects.AnalogInput TIMEOUT__POUND__;
        Crestron.Logos.SplusObjects.AnalogInput USERID__POUND__;
        Crestron.Logos.SplusObjects.AnalogInput USERSTATUS__POUND__;
        Crestron.Logos.SplusObjects.AnalogInput USERTYPE__POUND__;
        Crestron.Logos.SplusObjects.AnalogInput PINSLOT__POUND__;
        /// <summary>
        /// The PIN text sent with lock, unlock, toggle, timed unlock and set PIN commands.
        /// LogosSplusInitialize gives it a capacity of 100 characters.
        /// </summary>
        Crestron.Logos.SplusObjects.StringInput PINCODE;
        /// <summary>
        /// Feedback outputs, driven only by the display delegates that FunctionMain registers with
        /// G_CLUSTER.
        /// </summary>
        Crestron.Logos.SplusObjects.DigitalOutput ACTUATORENABLED_FB;
        Crestron.Logos.SplusObjects.DigitalOutput SUPPORTS_NORMALOPERATINGMODE_FB;
        Crestron.Logos.SplusObjects.DigitalOutput SUPPORTS_VACATIONOPERATINGMODE_FB;
        Crestron.Logos.SplusObjects.DigitalOutput SUPPORTS_PRIVACYOPERATINGMODE_FB;
        Crestron.Logos.SplusObjects.DigitalOutput SUPPORTS_NOREMOTELOCKUNLOCKMODE_FB;
        Crestron.Logos.SplusObjects.DigitalOutput SUPPORTS_PASSAGEMODE_FB;
        Crestron.Logos.SplusObjects.AnalogOutput LOCKSTATE_FB__POUND__;
        Crestron.Logos.SplusObjects.AnalogOutput AUTORELOCKTIME_FB__POUND__;
        Crestron.Logos.SplusObjects.AnalogOutput LOCKTYPE_FB__POUND__;
        Crestron.Logos.SplusObjects.AnalogOutput DOORSTATE_FB__POUND__;
        Crestron.Logos.SplusObjects.AnalogOutput OPENPERIOD_FB__POUND__;
        Crestron.Logos.SplusObjects.AnalogOutput OPERATINGMODE_FB__POUND__;
        Crestron.Logos.SplusObjects.AnalogOutput COMMANDRESULT_FB__POUND__;
        Crestron.Logos.SplusObjects.StringOutput COMMANDRESULT_FB__DOLLAR__;
        Crestron.Logos.SplusObjects.UShortParameter DEVICEID;
        Crestron.Logos.SplusObjects.UShortParameter ENDPOINTID;
        
        /// <summary>
        /// The lock cluster that every command goes to and every feedback value comes from.
        /// LogosSimplSharpInitialize creates it, and FunctionMain connects it to the device.
        /// </summary>
        Zenvatix.SimplSharp.Matter.SimplDoorLockCluster G_CLUSTER;
        
        
        /// <summary>
        /// Delegate target for lock state feedback. SplusSimplSharpDelegateThreadStartCode is the
        /// entry call for calls arriving through a SimplSharp delegate. The finally block runs
        /// ObjectFinallyHandler on every exit, so the pair stays balanced even if setting the
        /// output throws. The other feedback handlers below follow the same pattern.
        /// </summary>
        public void ONLOCKSTATE (ushort LOCKSTATE)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                
                ((SplusExecutionContext)__context__).SourceCodeLine = 139;
                // Copies the value through unchanged; the cast to ushort has no effect because the
                // parameter is already ushort. For example, a reported 2 appears as 2 on
                // LOCKSTATE_FB#.
                LOCKSTATE_FB__POUND__  .Value = (ushort) (LOCKSTATE) ; 
            }
            finally { ObjectFinallyHandler(); }
            
        }
        
        
        public void ONLOCKTYPE (ushort LOCKTYPE)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                
                ((SplusExecutionContext)__context__).SourceCodeLine = 144;
                // Passes the lock type number straight to the analog output, with no mapping to
                // text.
                LOCKTYPE_FB__POUND__  .Value = (ushort) (LOCKTYPE) ; 
            }
            finally { ObjectFinallyHandler(); }
            
        }
        
        
        /// <summary>
        /// Drives a digital output from a ushort: 0 sets it low and 1 sets it high.
        /// </summary>
        public void ONACTUATORENABLED (ushort ACTUATORENABLED)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                
                ((SplusExecutionContext)__context__).SourceCodeLine = 149;
                ACTUATORENABLED_FB  .Value = (ushort) (ACTUATORENABLED) ; 
            }
            finally { ObjectFinallyHandler(); }
            
        }
        
        
        /// <summary>
        /// Door state feedback, kept separate from lock state so a program can tell whether the
        /// door is open apart from whether it is locked.
        /// </summary>
        public void ONDOORSTATE (ushort DOORSTATE)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                
                ((SplusExecutionContext)__context__).SourceCodeLine = 154;
                DOORSTATE_FB__POUND__  .Value = (ushort) (DOORSTATE) ; 
            }
            finally { ObjectFinallyHandler(); }
            
        }
        
        
        /// <summary>
        /// Relays the open period value as received; this module neither checks nor scales its
        /// range.
        /// </summary>
        public void ONOPENPERIOD (ushort OPENPERIOD)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                
                ((SplusExecutionContext)__context__).SourceCodeLine = 159;
                OPENPERIOD_FB__POUND__  .Value = (ushort) (OPENPERIOD) ; 
            }
            finally { ObjectFinallyHandler(); }
            
        }
        
        
        /// <summary>
        /// Relays the auto-relock time value as received, with no conversion of units.
        /// </summary>
        public void ONAUTORELOCKTIME (ushort AUTORELOCKTIME)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                
                ((SplusExecutionContext)__context__).SourceCodeLine = 164;
                AUTORELOCKTIME_FB__POUND__  .Value = (ushort) (AUTORELOCKTIME) ; 
            }
            finally { ObjectFinallyHandler(); }
            
        }
        
        
        /// <summary>
        /// The current operating mode as a number. The SUPPORTS_* outputs below say which modes are
        /// available.
        /// </summary>
        public void ONOPERATINGMODE (ushort OPERATINGMODE)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                
                ((SplusExecutionContext)__context__).SourceCodeLine = 169;
                OPERATINGMODE_FB__POUND__  .Value = (ushort) (OPERATINGMODE) ; 
            }
            finally { ObjectFinallyHandler(); }
            
        }
        
        
        /// <summary>
        /// The five Supports handlers each drive one digital flag. Together they describe the
        /// lock's supported modes, while OPERATINGMODE_FB# reports which mode is active.
        /// </summary>
        public void ONNORMALOPERATINGMODE (ushort SUPPORTSNORMAL)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                
                ((SplusExecutionContext)__context__).SourceCodeLine = 174;
                SUPPORTS_NORMALOPERATINGMODE_FB  .Value = (ushort) (SUPPORTSNORMAL) ; 
            }
            finally { ObjectFinallyHandler(); }
            
        }
        
        
        public void ONVACATIONOPERATINGMODE (ushort SUPPORTSVACATION)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                
                ((SplusExecutionContext)__context__).SourceCodeLine = 179;
                SUPPORTS_VACATIONOPERATINGMODE_FB  .Value = (ushort) (SUPPORTSVACATION) ; 
            }
            finally { ObjectFinallyHandler(); }
            
        }
        
        
        public void ONPRIVACYOPERATINGMODE (ushort SUPPORTSPRIVACY)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                
                ((SplusExecutionContext)__context__).SourceCodeLine = 184;
                SUPPORTS_PRIVACYOPERATINGMODE_FB  .Value = (ushort) (SUPPORTSPRIVACY) ; 
            }
            finally { ObjectFinallyHandler(); }
            
        }
        
        
        public void ONNOREMOTELOCKUNLOCK (ushort SUPPORTSNOREMOTELOCKUNLOCK)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                
                ((SplusExecutionContext)__context__).SourceCodeLine = 189;
                SUPPORTS_NOREMOTELOCKUNLOCKMODE_FB  .Value = (ushort) (SUPPORTSNOREMOTELOCKUNLOCK) ; 
            }
            finally { ObjectFinallyHandler(); }
            
        }
        
        
        public void ONPASSAGE (ushort SUPPORTSPASSAGE)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                
                ((SplusExecutionContext)__context__).SourceCodeLine = 194;
                SUPPORTS_PASSAGEMODE_FB  .Value = (ushort) (SUPPORTSPASSAGE) ; 
            }
            finally { ObjectFinallyHandler(); }
            
        }
        
        
        /// <summary>
        /// Registered as a StringDisplayDelegate rather than an IntDisplayDelegate, so it receives
        /// a SimplSharpString. ToString turns it into text for UpdateValue.
        /// </summary>
        public void ONCOMMANDRESULT (SimplSharpString RESULTMESSAGE)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                
                ((SplusExecutionContext)__context__).SourceCodeLine = 199;
                COMMANDRESULT_FB__DOLLAR__  .UpdateValue ( RESULTMESSAGE .ToString() ) ; 
            }
            finally { ObjectFinallyHandler(); }
            
        }
        
        
        /// <summary>
        /// The numeric partner of ONCOMMANDRESULT. Both are separate delegates, so a program can
        /// act on the number while showing the text.
        /// </summary>
        public void ONCOMMANDENUM (ushort ENUM)
        {
            try
            {
                SplusExecutionContext __context__ = SplusSimplSharpDelegateThreadStartCode();
                
                ((SplusExecutionContext)__context__).SourceCodeLine = 204;
                COMMANDRESULT_FB__POUND__  .Value = (ushort) (ENUM) ; 
            }
            finally { ObjectFinallyHandler(); }
            
        }
        
        
        /// <summary>
        /// Handles a push on LOCK. The cast assumes the runtime always passes SignalEventArgs,
        /// which the OnDigitalPush registration provides.
        /// </summary>
        object LOCK_OnPush_0 ( Object __EventInfo__ )
        
            { 
            Crestron.Logos.SplusObjects.SignalEventArgs __SignalEventArg__ = (Crestron.Logos.SplusObjects.SignalEventArgs)__EventInfo__;
            try
            {
                // SplusThreadStartCode takes the event arguments here, unlike the delegate
                // handlers. ObjectFinallyHandler later receives the same arguments, which closes
                // out this push.
                SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
                
                
                __context__.SourceCodeLine = 103;
                // Sends whatever text PINCODE holds at the moment of the push, even if nothing has
                // been sent to it. An exception thrown while making the call goes to
                // ObjectCatchHandler, not to the caller.
                G_CLUSTER . LockDoorAsync ( PINCODE.ToString()) ; 
                
            }
            catch(Exception e) { ObjectCatchHandler(e); }
            finally { ObjectFinallyHandler( __SignalEventArg__ ); }
            // Returns the module itself as the handler result, which is the same in every push
            // handler.
            return this;
            
        }
        
    
    
    /// <summary>
    /// Handles a push on UNLOCK. Like LOCK, it reads only PINCODE.
    /// </summary>
    object UNLOCK_OnPush_1 ( Object __EventInfo__ )
    
        { 
        Crestron.Logos.SplusObjects.SignalEventArgs __SignalEventArg__ = (Crestron.Logos.SplusObjects.SignalEventArgs)__EventInfo__;
        try
        {
            SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
            
            
            __context__.SourceCodeLine = 108;
            // The asynchronous call's return value is not kept, so the push handler finishes
            // without waiting for the lock to respond. The result arrives later through the
            // command result delegates.
            G_CLUSTER . UnlockDoorAsync ( PINCODE.ToString()) ; 
            
        }
        catch(Exception e) { ObjectCatchHandler(e); }
        finally { ObjectFinallyHandler( __SignalEventArg__ ); }
        return this;
        
    }
    
    
    /// <summary>
    /// Handles a push on TOGGLE. Whether this locks or unlocks is left to G_CLUSTER; the module
    /// sends no current state with it.
    /// </summary>
    object TOGGLE_OnPush_2 ( Object __EventInfo__ )
    
        { 
        Crestron.Logos.SplusObjects.SignalEventArgs __SignalEventArg__ = (Crestron.Logos.SplusObjects.SignalEventArgs)__EventInfo__;
        try
        {
            SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
            
            
            __context__.SourceCodeLine = 113;
            // Passes the same PINCODE text that lock and unlock use.
            G_CLUSTER . ToggleDoorAsync ( PINCODE.ToString()) ; 
            
        }
        catch(Exception e) { ObjectCatchHandler(e); }
        finally { ObjectFinallyHandler( __SignalEventArg__ ); }
        return this;
        
    }
    
    
    /// <summary>
    /// Handles a push on UNLOCKWITHTIMEOUT, sampling TIMEOUT# at push time. For example, TIMEOUT#
    /// at 30 and PINCODE "1234" call UnlockWithTimeOutAsync(30, "1234").
    /// </summary>
    object UNLOCKWITHTIMEOUT_OnPush_3 ( Object __EventInfo__ )
    
        { 
        Crestron.Logos.SplusObjects.SignalEventArgs __SignalEventArg__ = (Crestron.Logos.SplusObjects.SignalEventArgs)__EventInfo__;
        try
        {
            SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
            
            
            __context__.SourceCodeLine = 118;
            // UshortValue is already a ushort, so the cast keeps the full 0 to 65535 range
            // unchanged.
            G_CLUSTER . UnlockWithTimeOutAsync ( (ushort)(TIMEOUT__POUND__  .UshortValue), PINCODE.ToString()) ; 
            
        }
        catch(Exception e) { ObjectCatchHandler(e); }
        finally { ObjectFinallyHandler( __SignalEventArg__ ); }
        return this;
        
    }
    
    
    /// <summary>
    /// Handles a push on SETPINCODE, using four inputs that must all be set first: USERID#,
    /// USERSTATUS#, USERTYPE# and PINCODE.
    /// </summary>
    object SETPINCODE_OnPush_4 ( Object __EventInfo__ )
    
        { 
        Crestron.Logos.SplusObjects.SignalEventArgs __SignalEventArg__ = (Crestron.Logos.SplusObjects.SignalEventArgs)__EventInfo__;
        try
        {
            SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
            
            
            __context__.SourceCodeLine = 123;
            // The arguments are in the order user id, status, type, then PIN. For example, inputs
            // 3, 1, 0 and "5678" call SetPinCodeAsync(3, 1, 0, "5678").
            G_CLUSTER . SetPinCodeAsync ( (ushort)(USERID__POUND__  .UshortValue), (ushort)(USERSTATUS__POUND__  .UshortValue), (ushort)(USERTYPE__POUND__  .UshortValue), PINCODE.ToString()) ; 
            
        }
        catch(Exception e) { ObjectCatchHandler(e); }
        finally { ObjectFinallyHandler( __SignalEventArg__ ); }
        return this;
        
    }
    
    
    /// <summary>
    /// Handles a push on CLEARPINCODE. It reads PINSLOT#, not the USERID# input used by SETPINCODE,
    /// so a program clearing a code must drive PINSLOT#.
    /// </summary>
    object CLEARPINCODE_OnPush_5 ( Object __EventInfo__ )
    
        { 
        Crestron.Logos.SplusObjects.SignalEventArgs __SignalEventArg__ = (Crestron.Logos.SplusObjects.SignalEventArgs)__EventInfo__;
        try
        {
            SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
            
            
            __context__.SourceCodeLine = 128;
            // Only the slot number is passed; PINCODE is not read for this command.
            G_CLUSTER . ClearPinCodeAsync ( (ushort)(PINSLOT__POUND__  .UshortValue)) ; 
            
        }
        catch(Exception e) { ObjectCatchHandler(e); }
        finally { ObjectFinallyHandler( __SignalEventArg__ ); }
        return this;
        
    }
    
    
    /// <summary>
    /// Handles a push on CLEARALLPINCODES, which takes no arguments at all.
    /// </summary>
    object CLEARALLPINCODES_OnPush_6 ( Object __EventInfo__ )
    
        { 
        Crestron.Logos.SplusObjects.SignalEventArgs __SignalEventArg__ = (Crestron.Logos.SplusObjects.SignalEventArgs)__EventInfo__;
        try
        {
            SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
            
            
            __context__.SourceCodeLine = 133;
            G_CLUSTER . ClearAllPinCodesAsync ( ) ; 
            
        }
        catch(Exception e) { ObjectCatchHandler(e); }
        finally { ObjectFinallyHandler( __SignalEventArg__ ); }
        return this;
        
    }
    
    
    /// <summary>
    /// Runs once at start-up. It registers all fourteen feedback delegates, waits for
    /// initialisation to complete, then connects the cluster to its device. Setting up the
    /// delegates first means every handler is already in place when Initialise runs.
    /// </summary>
    public override object FunctionMain (  object __obj__ )
    {
        
        try
        {
            SplusExecutionContext __context__ = SplusFunctionMainStartCode();
            
            
            __context__.SourceCodeLine = 215;
            // Each Display property takes a delegate wrapping one handler above. Giving two
            // properties the same handler would send two attributes to one output.
            G_CLUSTER . LockStateDisplay = new Zenvatix.SimplSharp.Matter.IntDisplayDelegate(ONLOCKSTATE);
            __context__.SourceCodeLine = 216;
            G_CLUSTER . LockTypeDisplay = new Zenvatix.SimplSharp.Matter.IntDisplayDelegate(ONLOCKTYPE);
            __context__.SourceCodeLine = 217;
            G_CLUSTER . ActuatorEnabledDisplay = new Zenvatix.SimplSharp.Matter.IntDisplayDelegate(ONACTUATORENABLED);
            __context__.SourceCodeLine = 218;
            G_CLUSTER . DoorStateDisplay = new Zenvatix.SimplSharp.Matter.IntDisplayDelegate(ONDOORSTATE);
            __context__.SourceCodeLine = 219;
            G_CLUSTER . OpenPeriodDisplay = new Zenvatix.SimplSharp.Matter.IntDisplayDelegate(ONOPENPERIOD);
            __context__.SourceCodeLine = 220;
            G_CLUSTER . AutoRelockTimeDisplay = new Zenvatix.SimplSharp.Matter.IntDisplayDelegate(ONAUTORELOCKTIME);
            __context__.SourceCodeLine = 221;
            G_CLUSTER . OperatingModeDisplay = new Zenvatix.SimplSharp.Matter.IntDisplayDelegate(ONOPERATINGMODE);
            __context__.SourceCodeLine = 222;
            G_CLUSTER . SupportsNormalOperatingModeDisplay = new Zenvatix.SimplSharp.Matter.IntDisplayDelegate(ONNORMALOPERATINGMODE);
            __context__.SourceCodeLine = 223;
            G_CLUSTER . SupportsVacationOperatingModeDisplay = new Zenvatix.SimplSharp.Matter.IntDisplayDelegate(ONVACATIONOPERATINGMODE);
            __context__.SourceCodeLine = 224;
            G_CLUSTER . SupportsPrivacyOperatingModeDisplay = new Zenvatix.SimplSharp.Matter.IntDisplayDelegate(ONPRIVACYOPERATINGMODE);
            __context__.SourceCodeLine = 225;
            G_CLUSTER . SupportsNoRemoteLockUnlockDisplay = new Zenvatix.SimplSharp.Matter.IntDisplayDelegate(ONNOREMOTELOCKUNLOCK);
            __context__.SourceCodeLine = 226;
            G_CLUSTER . SupportsPassageDisplay = new Zenvatix.SimplSharp.Matter.IntDisplayDelegate(ONPASSAGE);
            __context__.SourceCodeLine = 228;
            // The only delegate of StringDisplayDelegate type; all the others use
            // IntDisplayDelegate with a ushort argument.
            G_CLUSTER . CommandResultDisplay = new Zenvatix.SimplSharp.Matter.StringDisplayDelegate(ONCOMMANDRESULT);
            __context__.SourceCodeLine = 229;
            G_CLUSTER . CommandEnumDisplay = new Zenvatix.SimplSharp.Matter.IntDisplayDelegate(ONCOMMANDENUM);
            __context__.SourceCodeLine = 231;
            // Waits until the module's initialisation has completed. This makes sure DEVICEID and
            // ENDPOINTID are read only after that point.
            WaitForInitializationComplete ( ) ; 
            __context__.SourceCodeLine = 232;
            // Connects the cluster to the device given by the DEVICEID and ENDPOINTID parameters.
            // Commands pushed before this point still go to G_CLUSTER, but it has not yet been
            // given a device.
            G_CLUSTER . Initialise ( (ushort)(DEVICEID  .Value), (ushort)(ENDPOINTID  .Value)) ; 
            
        }
        catch(Exception e) { ObjectCatchHandler(e); }
        finally { ObjectFinallyHandler(); }
        return __obj__;
        
    }
    
    
    /// <summary>
    /// Builds every signal and parameter object and adds each one to the list for its kind, keyed
    /// by its index constant. It then attaches the push handlers and sets up the NVRAM structure.
    /// </summary>
    public override void LogosSplusInitialize()
    {
        // The NVRAM structure is created before the signals, and PopulateCustomAttributeList runs
        // only after all of them are registered.
        _SplusNVRAM = new SplusNVRAM( this );
        
        // Each signal is constructed with its index and added to its list under that same index.
        // Repeating an index would make the list's Add fail, or would collide with another signal.
        LOCK = new Crestron.Logos.SplusObjects.DigitalInput( LOCK__DigitalInput__, this );
        m_DigitalInputList.Add( LOCK__DigitalInput__, LOCK );
        
        UNLOCK = new Crestron.Logos.SplusObjects.DigitalInput( UNLOCK__DigitalInput__, this );
        m_DigitalInputList.Add( UNLOCK__DigitalInput__, UNLOCK );
        
        TOGGLE = new Crestron.Logos.SplusObjects.DigitalInput( TOGGLE__DigitalInput__, this );
        m_DigitalInputList.Add( TOGGLE__DigitalInput__, TOGGLE );
        
        UNLOCKWITHTIMEOUT = new Crestron.Logos.SplusObjects.DigitalInput( UNLOCKWITHTIMEOUT__DigitalInput__, this );
        m_DigitalInputList.Add( UNLOCKWITHTIMEOUT__DigitalInput__, UNLOCKWITHTIMEOUT );
        
        SETPINCODE = new Crestron.Logos.SplusObjects.DigitalInput( SETPINCODE__DigitalInput__, this );
        m_DigitalInputList.Add( SETPINCODE__DigitalInput__, SETPINCODE );
        
        CLEARPINCODE = new Crestron.Logos.SplusObjects.DigitalInput( CLEARPINCODE__DigitalInput__, this );
        m_DigitalInputList.Add( CLEARPINCODE__DigitalInput__, CLEARPINCODE );
        
        CLEARALLPINCODES = new Crestron.Logos.SplusObjects.DigitalInput( CLEARALLPINCODES__DigitalInput__, this );
        m_DigitalInputList.Add( CLEARALLPINCODES__DigitalInput__, CLEARALLPINCODES );
        
        ACTUATORENABLED_FB = new Crestron.Logos.SplusObjects.DigitalOutput( ACTUATORENABLED_FB__DigitalOutput__, this );
        m_DigitalOutputList.Add( ACTUATORENABLED_FB__DigitalOutput__, ACTUATORENABLED_FB );
        
        SUPPORTS_NORMALOPERATINGMODE_FB = new Crestron.Logos.SplusObjects.DigitalOutput( SUPPORTS_NORMALOPERATINGMODE_FB__DigitalOutput__, this );
        m_DigitalOutputList.Add( SUPPORTS_NORMALOPERATINGMODE_FB__DigitalOutput__, SUPPORTS_NORMALOPERATINGMODE_FB );
        
        SUPPORTS_VACATIONOPERATINGMODE_FB = new Crestron.Logos.SplusObjects.DigitalOutput( SUPPORTS_VACATIONOPERATINGMODE_FB__DigitalOutput__, this );
        m_DigitalOutputList.Add( SUPPORTS_VACATIONOPERATINGMODE_FB__DigitalOutput__, SUPPORTS_VACATIONOPERATINGMODE_FB );
        
        SUPPORTS_PRIVACYOPERATINGMODE_FB = new Crestron.Logos.SplusObjects.DigitalOutput( SUPPORTS_PRIVACYOPERATINGMODE_FB__DigitalOutput__, this );
        m_DigitalOutputList.Add( SUPPORTS_PRIVACYOPERATINGMODE_FB__DigitalOutput__, SUPPORTS_PRIVACYOPERATINGMODE_FB );
        
        SUPPORTS_NOREMOTELOCKUNLOCKMODE_FB = new Crestron.Logos.SplusObjects.DigitalOutput( SUPPORTS_NOREMOTELOCKUNLOCKMODE_FB__DigitalOutput__, this );
        m_DigitalOutputList.Add( SUPPORTS_NOREMOTELOCKUNLOCKMODE_FB__DigitalOutput__, SUPPORTS_NOREMOTELOCKUNLOCKMODE_FB );
        
        SUPPORTS_PASSAGEMODE_FB = new Crestron.Logos.SplusObjects.DigitalOutput( SUPPORTS_PASSAGEMODE_FB__DigitalOutput__, this );
        m_DigitalOutputList.Add( SUPPORTS_PASSAGEMODE_FB__DigitalOutput__, SUPPORTS_PASSAGEMODE_FB );
        
        LOCKSTATE_FB__POUND__ = new Crestron.Logos.SplusObjects.AnalogOutput( LOCKSTATE_FB__POUND____AnalogSerialOutput__, this );
        m_AnalogOutputList.Add( LOCKSTATE_FB__POUND____AnalogSerialOutput__, LOCKSTATE_FB__POUND__ );
        
        AUTORELOCKTIME_FB__POUND__ = new Crestron.Logos.SplusObjects.AnalogOutput( AUTORELOCKTIME_FB__POUND____AnalogSerialOutput__, this );
        m_AnalogOutputList.Add( AUTORELOCKTIME_FB__POUND____AnalogSerialOutput__, AUTORELOCKTIME_FB__POUND__ );
        
        LOCKTYPE_FB__POUND__ = new Crestron.Logos.SplusObjects.AnalogOutput( LOCKTYPE_FB__POUND____AnalogSerialOutput__, this );
        m_AnalogOutputList.Add( LOCKTYPE_FB__POUND____AnalogSerialOutput__, LOCKTYPE_FB__POUND__ );
        
        DOORSTATE_FB__POUND__ = new Crestron.Logos.SplusObjects.AnalogOutput( DOORSTATE_FB__POUND____AnalogSerialOutput__, this );
        m_AnalogOutputList.Add( DOORSTATE_FB__POUND____AnalogSerialOutput__, DOORSTATE_FB__POUND__ );
        
        OPENPERIOD_FB__POUND__ = new Crestron.Logos.SplusObjects.AnalogOutput( OPENPERIOD_FB__POUND____AnalogSerialOutput__, this );
        m_AnalogOutputList.Add( OPENPERIOD_FB__POUND____AnalogSerialOutput__, OPENPERIOD_FB__POUND__ );
        
        OPERATINGMODE_FB__POUND__ = new Crestron.Logos.SplusObjects.AnalogOutput( OPERATINGMODE_FB__POUND____AnalogSerialOutput__, this );
        m_AnalogOutputList.Add( OPERATINGMODE_FB__POUND____AnalogSerialOutput__, OPERATINGMODE_FB__POUND__ );
        
        COMMANDRESULT_FB__POUND__ = new Crestron.Logos.SplusObjects.AnalogOutput( COMMANDRESULT_FB__POUND____AnalogSerialOutput__, this );
        m_AnalogOutputList.Add( COMMANDRESULT_FB__POUND____AnalogSerialOutput__, COMMANDRESULT_FB__POUND__ );
        
        TIMEOUT__POUND__ = new Crestron.Logos.SplusObjects.AnalogInput( TIMEOUT__POUND____AnalogSerialInput__, this );
        m_AnalogInputList.Add( TIMEOUT__POUND____AnalogSerialInput__, TIMEOUT__POUND__ );
        
        USERID__POUND__ = new Crestron.Logos.SplusObjects.AnalogInput( USERID__POUND____AnalogSerialInput__, this );
        m_AnalogInputList.Add( USERID__POUND____AnalogSerialInput__, USERID__POUND__ );
        
        USERSTATUS__POUND__ = new Crestron.Logos.SplusObjects.AnalogInput( USERSTATUS__POUND____AnalogSerialInput__, this );
        m_AnalogInputList.Add( USERSTATUS__POUND____AnalogSerialInput__, USERSTATUS__POUND__ );
        
        USERTYPE__POUND__ = new Crestron.Logos.SplusObjects.AnalogInput( USERTYPE__POUND____AnalogSerialInput__, this );
        m_AnalogInputList.Add( USERTYPE__POUND____AnalogSerialInput__, USERTYPE__POUND__ );
        
        PINSLOT__POUND__ = new Crestron.Logos.SplusObjects.AnalogInput( PINSLOT__POUND____AnalogSerialInput__, this );
        m_AnalogInputList.Add( PINSLOT__POUND____AnalogSerialInput__, PINSLOT__POUND__ );
        
        // 100 is the PINCODE buffer's capacity in characters; longer PINs would need a larger
        // value here.
        PINCODE = new Crestron.Logos.SplusObjects.StringInput( PINCODE__AnalogSerialInput__, 100, this );
        m_StringInputList.Add( PINCODE__AnalogSerialInput__, PINCODE );
        
        COMMANDRESULT_FB__DOLLAR__ = new Crestron.Logos.SplusObjects.StringOutput( COMMANDRESULT_FB__DOLLAR____AnalogSerialOutput__, this );
        m_StringOutputList.Add( COMMANDRESULT_FB__DOLLAR____AnalogSerialOutput__, COMMANDRESULT_FB__DOLLAR__ );
        
        // Parameters are added to m_ParameterList rather than to a signal list. Their values are
        // available by the time FunctionMain reads them after WaitForInitializationComplete.
        DEVICEID = new Crestron.Logos.SplusObjects.UShortParameter( DEVICEID__Parameter__, this );
        m_ParameterList.Add( DEVICEID__Parameter__, DEVICEID );
        
        ENDPOINTID = new Crestron.Logos.SplusObjects.UShortParameter( ENDPOINTID__Parameter__, this );
        m_ParameterList.Add( ENDPOINTID__Parameter__, ENDPOINTID );
        
        
        // Each command input gets exactly one push handler. Releases and level changes are
        // ignored, so holding an input high sends its command only once.
        LOCK.OnDigitalPush.Add( new Crestron.Logos.SplusObjects.InputChangeHandlerWrapper( LOCK_OnPush_0, false ) );
        UNLOCK.OnDigitalPush.Add( new Crestron.Logos.SplusObjects.InputChangeHandlerWrapper( UNLOCK_OnPush_1, false ) );
        TOGGLE.OnDigitalPush.Add( new Crestron.Logos.SplusObjects.InputChangeHandlerWrapper( TOGGLE_OnPush_2, false ) );
        UNLOCKWITHTIMEOUT.OnDigitalPush.Add( new Crestron.Logos.SplusObjects.InputChangeHandlerWrapper( UNLOCKWITHTIMEOUT_OnPush_3, false ) );
        SETPINCODE.OnDigitalPush.Add( new Crestron.Logos.SplusObjects.InputChangeHandlerWrapper( SETPINCODE_OnPush_4, false ) );
        CLEARPINCODE.OnDigitalPush.Add( new Crestron.Logos.SplusObjects.InputChangeHandlerWrapper( CLEARPINCODE_OnPush_5, false ) );
        CLEARALLPINCODES.OnDigitalPush.Add( new Crestron.Logos.SplusObjects.InputChangeHandlerWrapper( CLEARALLPINCODES_OnPush_6, false ) );
        
        // Populates the attribute list for the NVRAM structure, which declares no fields of its
        // own.
        _SplusNVRAM.PopulateCustomAttributeList( true );
        
        // Publishes the structure through the base class NVRAM property.
        NVRAM = _SplusNVRAM;
        
    }
    
    /// <summary>
    /// Creates the cluster object. Every push handler and FunctionMain use G_CLUSTER, so it must
    /// exist before any of them runs.
    /// </summary>
    public override void LogosSimplSharpInitialize()
    {
        G_CLUSTER  = new Zenvatix.SimplSharp.Matter.SimplDoorLockCluster();
        
    }
    
    /// <summary>
    /// Forwards the instance name, reference id and string encoding to SplusObject and does nothing
    /// else.
    /// </summary>
    public UserModuleClass_DOOR_LOCK_CLUSTER_V1_2 ( string InstanceName, string ReferenceID, Crestron.Logos.SplusObjects.CrestronStringEncoding nEncodingType ) : base( InstanceName, ReferenceID, nEncodingType ) {}
    
    /// <summary>
    /// Returns an int rather than a bool, 1 for null and 0 otherwise, since SIMPL+ code works with
    /// integer truth values.
    /// </summary>
    public int IsNull(object obj){ return (obj == null) ? 1 : 0; }
    
    
    /// <summary>
    /// Wraps CEvent so each boolean result becomes 1 or 0; for example, Wait(500) gives 1 when the
    /// event is signalled within 500 ms. Close just calls the base class.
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
    /// Wraps CMutex in the same way: WaitForMutex gives 1 once the mutex is acquired and 0
    /// otherwise.
    /// </summary>
    public class __CMutex__ : CMutex
    {
        public __CMutex__() {}
        public void Close() { base.Close(); }
        public void ReleaseMutex() { base.ReleaseMutex(); }
        public int WaitForMutex() { return base.WaitForMutex() ? 1 : 0; }
    }
    
    /// <summary>
    /// The module's non-volatile storage structure. It declares no members, so it stores nothing of
    /// its own.
    /// </summary>
    [Crestron.Logos.SplusObjects.SplusStructAttribute(-1, true, false)]
    public class SplusNVRAM : SplusStructureBase
    {
    
        public SplusNVRAM( SplusObject __caller__ ) : base( __caller__ ) {}
        
    }
    
    /// <summary>
    /// Stays null until LogosSplusInitialize creates the structure and assigns it to NVRAM.
    /// </summary>
    SplusNVRAM _SplusNVRAM = null;
    
}

}
