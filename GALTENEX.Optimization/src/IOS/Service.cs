using System;
using GALTENEX.Serialization;
using GALTENEX.Optimization.IOS.Interop;

namespace GALTENEX.Optimization.IOS
{
    /// <summary>
    /// A lockdown service connection of a device (installation_proxy, springboardservices,
    /// diagnostics_relay ...). Messages are plists, each sent and received as a 4-byte big-endian
    /// length followed by the plist. Create needs a running session of the device.
    /// </summary>
    public class Service : IDisposable
    {
        private readonly IntPtr device;
        private IntPtr connection;

        public Service(IntPtr deviceHandle)
        {
            this.device = deviceHandle;
        }

        /// <summary>Starts the named service; true on success.</summary>
        public bool Create(string serviceName)
        {
            this.Close();
            using (CFString name = new CFString(serviceName))
            {
                IntPtr started;
                if (AppleMobileDeviceAPI.AMDeviceSecureStartService(this.device, name.Handle, IntPtr.Zero, out started) != 0)
                {
                    return false;
                }
                this.connection = started;
                return true;
            }
        }

        /// <summary>Sends one plist (XML or binary).</summary>
        public bool NetSend(byte[] plist)
        {
            if (this.connection == IntPtr.Zero || plist == null)
            {
                return false;
            }
            byte[] packet = new byte[plist.Length + 4];
            packet[0] = (byte)(plist.Length >> 24);
            packet[1] = (byte)(plist.Length >> 16);
            packet[2] = (byte)(plist.Length >> 8);
            packet[3] = (byte)plist.Length;
            Array.Copy(plist, 0, packet, 4, plist.Length);
            return AppleMobileDeviceAPI.AMDServiceConnectionSend(this.connection, packet, new UIntPtr((uint)packet.Length)).ToInt64() == packet.Length;
        }

        /// <summary>Receives one plist; false when the service has nothing more to send.</summary>
        public bool NetReceive(out byte[] plist)
        {
            plist = null;
            byte[] header;
            if (!this.ReceiveExactly(4, out header))
            {
                return false;
            }
            int length = (header[0] << 24) | (header[1] << 16) | (header[2] << 8) | header[3];
            return length >= 0 && this.ReceiveExactly(length, out plist);
        }

        /// <summary>Receives one plist and parses it.</summary>
        public bool ReceivePacket(out NSPropertyList plist)
        {
            plist = null;
            byte[] data;
            if (!this.NetReceive(out data))
            {
                return false;
            }
            plist = PListHelper.PropFromPlist(data);
            return plist != null;
        }

        /// <summary>Receives one binary plist and parses it.</summary>
        public bool ReceiveBinaryPacket(out NSPropertyList plist)
        {
            return this.ReceivePacket(out plist);
        }

        private bool ReceiveExactly(int length, out byte[] data)
        {
            data = new byte[length];
            int done = 0;
            while (done < length)
            {
                byte[] buffer = new byte[length - done];
                long count = AppleMobileDeviceAPI.AMDServiceConnectionReceive(this.connection, buffer, new UIntPtr((uint)buffer.Length)).ToInt64();
                if (count <= 0)
                {
                    return false;
                }
                Array.Copy(buffer, 0, data, done, (int)count);
                done += (int)count;
            }
            return true;
        }

        private void Close()
        {
            if (this.connection != IntPtr.Zero)
            {
                AppleMobileDeviceAPI.AMDServiceConnectionInvalidate(this.connection);
                this.connection = IntPtr.Zero;
            }
        }

        public void Dispose()
        {
            this.Close();
        }
    }
}
