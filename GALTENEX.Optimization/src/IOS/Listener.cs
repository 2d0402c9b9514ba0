/*
 * Watches Apple Mobile Device notifications for the single device whose identifier was passed to
 * the constructor, and reports its arrival and removal through the Connect event. StartListen
 * hands the native library a callback. Each Connected message gets or creates a DeviceEvent in a
 * dictionary keyed by the lowercased identifier. Only for the watched device does it wrap the
 * handle in a SmartDevice, signal the event and raise Connect. A Disconnected message finds the
 * entry, resets it and raises Connect for the watched device. Dictionary access is serialized on
 * the dictionary itself, while start and stop lock on the listener.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.InteropServices;
using GALTENEX.Common;
using GALTENEX.Optimization.IOS.COM;

namespace GALTENEX.Optimization.IOS
{
    public delegate void DeviceConnectEventHandler(object sender, DeviceConnectEventArgs args);
    
    public class Listener
    {        
        /// <summary>
        /// Becomes true only when the subscribe call succeeds; it is read and written under
        /// lock(this) in StartListen and StopListen.
        /// </summary>
        private bool isListen = false;
        /// <summary>
        /// Held in a field so the delegate stays reachable for as long as native code may call it
        /// back.
        /// </summary>
        private DeviceNotificationCallback deviceNotificationCallback;
        private IntPtr notificationPtr = IntPtr.Zero;
        /// <summary>
        /// Entries are created on the first Connected message for any identifier and stay in the
        /// dictionary; a disconnect only resets their arrival state.
        /// </summary>
        private Dictionary<string, DeviceEvent> psn2DeviceEvent = new Dictionary<string, DeviceEvent>();
        /// <summary>
        /// Overwritten by every Connected message, whether or not it is for the watched device.
        /// </summary>
        private IntPtr deviceHandle;
        private string checkuuid;

        public Listener(string uuid)
        {
            checkuuid = uuid;
            deviceNotificationCallback = new DeviceNotificationCallback(DeviceNotificationCallback);
            deviceHandle = IntPtr.Zero;
        }

        /// <summary>
        /// Subscribe to iOS device notifications
        /// </summary>
        public bool StartListen()
        {
            // A second call while already listening returns true without subscribing again.
            lock (this)
            {
                if (!isListen)
                {
                    // notificationPtr receives the subscription handle that StopListen later
                    // passes back to unsubscribe.
                    isListen = AppleMobileDeviceAPI.AMDeviceNotificationSubscribe(deviceNotificationCallback, 0, 0, 0, out notificationPtr);
                }
                return isListen;
            }
        }

        public bool StopListen()
        {
            lock (this)
            {
                // The flag is cleared even when unsubscribing fails; the return value is true only
                // when the native call returns ERROR_SUCCESS.
                isListen = false;
                return AppleMobileDeviceAPI.AMDeviceNotificationUnsubscribe(notificationPtr) == (int)Win32Error.ERROR_SUCCESS;
            }
        }

        /// <summary>
        /// iTunes device connected callback method
        /// </summary>
        /// <param name="callbackInfo"></param>
        private void DeviceNotificationCallback(ref AMDeviceNotificationCallbackInfo callbackInfo)
        {
            // Messages without a device pointer carry nothing to look up and are ignored.
            if (callbackInfo.dev_ptr == IntPtr.Zero)
                return;
            DeviceConnectAction action = DeviceConnectAction.Connection;
            AMDDevice deviceInfo = (AMDDevice)Marshal.PtrToStructure(callbackInfo.dev_ptr, typeof(AMDDevice));
            string uuid = AppleMobileDeviceAPI.AMDeviceCopyDeviceUUID(callbackInfo.dev_ptr);
            switch (callbackInfo.msg)
            {
                case NotificationMessage.Connected:
                    // Called before the identifier check, so every connected device gets an entry,
                    // not only the watched one.
                    DeviceEvent connectDeviceEvent = GetDeviceEvent(uuid);
                    action = DeviceConnectAction.Connection;
                    deviceHandle = callbackInfo.dev_ptr;
                    // Both sides are lowercased, so identifiers match regardless of case; other
                    // devices are recorded but not reported.
                    if (string.Equals(checkuuid.ToLower(), uuid.ToLower())) 
                    {
                        // A new wrapper is built on each connect and replaces any wrapper left
                        // from an earlier connection.
                        SmartDevice smartAMDDevice = new SmartDevice(deviceHandle);
                        connectDeviceEvent.Device = smartAMDDevice;
                        lock (connectDeviceEvent)
                        {
                            // IntPtr.Zero makes SetArraive skip its reload step, since the wrapper
                            // was just built from the current handle; it only sets the flag and
                            // releases waiters.
                            connectDeviceEvent.SetArraive(IntPtr.Zero);
                        }
                        // Raised synchronously inside the native callback, so handlers run before
                        // the callback returns.
                        OnDeviceConnectEventHandler(new DeviceConnectEventArgs(connectDeviceEvent.Device, action));
                    }
                    break;
                case NotificationMessage.Disconnected:
                    action = DeviceConnectAction.Disconnect;
                    DeviceEvent deviceEvent = RemoveDevice(uuid);
                    // Null when no Connected message was ever seen for this identifier, in which
                    // case nothing is reported.
                    if (deviceEvent != null)
                    {
                        deviceEvent.SetUnArrive();
                        // The Device passed to handlers is the wrapper stored when the watched
                        // device connected.
                        if (string.Equals(checkuuid.ToLower(), uuid.ToLower())) 
                            OnDeviceConnectEventHandler(new DeviceConnectEventArgs(deviceEvent.Device, action));
                    }
                    break;
            }
        }

        protected virtual void OnDeviceConnectEventHandler(DeviceConnectEventArgs args)
        {
            // Handlers are invoked only when at least one is attached.
            if (Connect != null)
                Connect(this, args);
        }

        /// <summary>
        /// DFU device connected
        /// </summary>
        /// <param name="callbackInfo"></param>
        private void DfuConnectCallback(ref AmRecoveryDevice callbackInfo)
        {
        }

        /// <summary>
        /// Recovery device connected
        /// </summary>
        /// <param name="callbackInfo"></param>
        private void RecoveryConnectCallback(ref AmRecoveryDevice callbackInfo)
        {
        }

        /// <summary>
        /// DFU device disconnected
        /// </summary>
        /// <param name="callbackInfo"></param>
        private void DfuDisconnectCallback(ref AmRecoveryDevice callbackInfo)
        {
        }
        

        /// <summary>
        /// Recovery mode iphone Unplugged
        /// </summary>
        /// <param name="callbackInfo"></param>
        private void RecoveryDisconnectCallback(ref AmRecoveryDevice callbackInfo)
        {
        }

        private void UnknowDeviceConnect(ref AMDeviceNotificationCallbackInfo callbackInfo)
        { 
        
        }

        /// <summary>
        /// Get a Event to Sync one iOS device
        /// if not find iOS Device in the Dictionary Which contain the UDID Eevnt,then new
        /// </summary>
        /// <param name="uuid"></param>
        /// <returns></returns>
        private DeviceEvent GetDeviceEvent(string uuid)
        {
            // Every dictionary access in this class locks the dictionary itself.
            lock (psn2DeviceEvent)
            {
                // Lowercasing the key makes identifiers that differ only in case share one
                // DeviceEvent, e.g. "AB12" and "ab12".
                string lowerkey = uuid.ToLower();
                if (psn2DeviceEvent.ContainsKey(lowerkey))
                    return psn2DeviceEvent[lowerkey];
                else
                {
                    DeviceEvent device = new DeviceEvent(lowerkey);
                    psn2DeviceEvent[lowerkey] = device;
                    return device;
                }
            }
        }

        /// <summary>
        /// Get a Event to Sync one iOS device
        /// if not find iOS Device in the Dictionary Which contain the UDID Eevnt,then new
        /// </summary>
        /// <param name="device"></param>
        /// <param name="uuid"></param>
        /// <returns></returns>
        private DeviceEvent GetDeviceEvent(SmartDevice device, string uuid)
        {
            // When an entry exists it is returned unchanged and the device argument is ignored;
            // only a new entry is seeded with it.
            lock (psn2DeviceEvent)
            {
                string lowerkey = uuid.ToLower();
                if (psn2DeviceEvent.ContainsKey(lowerkey))
                    return psn2DeviceEvent[lowerkey];
                else
                {
                    DeviceEvent devEvent = new DeviceEvent(device, lowerkey);
                    psn2DeviceEvent[lowerkey] = devEvent;
                    return devEvent;
                }
            }
        }

        /// <summary>
        /// Set iOS Device to Arrive or Not
        /// </summary>
        /// <param name="uuid"></param>
        /// <param name="arrive"></param>
        private void SetArrive(string uuid, bool arrive)
        {
            // Identifiers without an entry are ignored. Arrival passes IntPtr.Zero, so the stored
            // device is not reloaded.
            lock (psn2DeviceEvent)
            {
                string lowerkey = uuid.ToLower();
                if (psn2DeviceEvent.ContainsKey(lowerkey))
                {
                    DeviceEvent devEvent = psn2DeviceEvent[lowerkey];
                    if (arrive)
                        devEvent.SetArraive(IntPtr.Zero);
                    else
                        devEvent.SetUnArrive();
                }
            }
        }

        /// <summary>
        /// Find the iOS Device in the Dictionary and reset it
        /// </summary>
        /// <param name="uuid"></param>
        /// <returns></returns>
        private DeviceEvent RemoveDevice(string uuid)
        {
            lock (psn2DeviceEvent)
            {
                DeviceEvent rs = null;
                // Compares each entry's stored identifier ignoring case instead of doing a key
                // lookup; the first match wins, and the entry stays in the dictionary.
                foreach (KeyValuePair<string, DeviceEvent> kv in psn2DeviceEvent)
                {
                    if (string.Equals(kv.Value.UDID, uuid, StringComparison.CurrentCultureIgnoreCase))
                    {
                        rs = kv.Value;
                        break;
                    }
                }
                // Resets the found entry so waiters on its event block again; returns null when
                // nothing matched.
                if(rs!=null)
                    rs.SetUnArrive();
                return rs;
            }
        }
       /// <summary>
       /// Get the listener status
       /// </summary>
        public bool IsListen
        {
            get
            {
                return isListen;
            }
        }
        /// <summary>
        /// Raised when the watched device connects or disconnects
        /// </summary>
        public event DeviceConnectEventHandler Connect;

        #region internal class class Event
        /// <summary>
        /// The event for Device notification.
        /// </summary>
        private class DeviceEvent
        {
            /// <summary>
            /// A manual-reset event stays signaled after Set until SetUnArrive resets it, so every
            /// waiter is released, not just one.
            /// </summary>
            private ManualResetEvent arriveEvent;
            private bool hasArrived;
            private SmartDevice device;
            private string uniqueDeviceId;

            public DeviceEvent(SmartDevice device, string uuid)
            {
                this.device = device;
                this.uniqueDeviceId = uuid;
                this.arriveEvent = new ManualResetEvent(false);
                this.hasArrived = false;
            }

            public DeviceEvent(string uuid)
            {
                this.device = null;
                this.uniqueDeviceId = uuid;
                this.arriveEvent = new ManualResetEvent(false);
                this.hasArrived = false;
            }

            /// <summary>
            /// A non-zero handle requires Device to be set, because the existing wrapper is
            /// reloaded from that handle before waiters are released.
            /// </summary>
            public void SetArraive(IntPtr deviceHandle)
            {
                // The flag is set before the event is signaled, so a waiter woken by it finds
                // HasArrived true.
                this.hasArrived = true;
                if (deviceHandle != System.IntPtr.Zero)
                    device.Reload(deviceHandle);
                arriveEvent.Set();
            }

            public void SetUnArrive()
            {
                this.hasArrived = false;
                arriveEvent.Reset();
            }

            public ManualResetEvent Event
            {
                get { return this.arriveEvent; }
            }

            public bool HasArrived
            {
                get { return this.hasArrived; }
            }

            public SmartDevice Device
            {
                get { return this.device; }
                set { this.device = value; }
            }

            public string UDID
            {
                get { return this.uniqueDeviceId; }
            }
        }
        #endregion
    }

    /// <summary>
    /// Carries the watched device's wrapper, and whether it connected or disconnected, to Connect
    /// handlers.
    /// </summary>
    public class DeviceConnectEventArgs : EventArgs
    {
        private SmartDevice device;
        private DeviceConnectAction connectionAction;

        public DeviceConnectEventArgs(SmartDevice device, DeviceConnectAction action)
        {
            this.device = device;
            this.connectionAction = action;
        }

        public SmartDevice Device
        {
            get { return device; }
        }

        public DeviceConnectAction ConnectionAction
        {
            get { return connectionAction; }
        }
    }
}
