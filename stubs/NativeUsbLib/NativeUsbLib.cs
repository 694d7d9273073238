// Stand-in for NativeUsbLib, an outside USB device-tree library that no package registry serves.
// It holds only the members FenlaVex.UsbDeviceDetect calls. The bus keeps its controllers, hubs
// and devices in plain lists; on this machine Refresh has no USB tree to read, so they stay empty.
using System.Collections.Generic;

namespace NativeUsbLib
{
    public class Device
    {
        public string InstanceId { get; } = "";
        public string LocationID { get; } = "";
        public int AdapterNumber { get; }
        public bool IsConnected { get; }
        public string DeviceDescription { get; } = "";
    }

    public class UsbHub : Device
    {
        public List<Device> Devices { get; } = new List<Device>();
    }

    public class UsbController
    {
        public List<UsbHub> Hubs { get; } = new List<UsbHub>();
    }

    public class UsbBus
    {
        public List<UsbController> Controller { get; } = new List<UsbController>();

        public void Refresh()
        {
            // No USB device tree to read here; the lists keep what they hold.
        }
    }
}
