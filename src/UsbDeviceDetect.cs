/*
 * Watches device arrival and removal through WMI. On each event it rebuilds the list of matching
 * devices that expose a COM port and hands that list to OnUpdateStatus subscribers. For each
 * device it derives the storage interface ID from the serial one, and asks MassStorage for a drive
 * letter to choose between mass-storage and serial mode. It then finds the USB location by walking
 * the controller, hub and device tree of a shared UsbBus. StartMonitoring creates and starts both
 * watchers and CleanUp stops them, so CleanUp needs a successful StartMonitoring first.
 */
using NativeUsbLib;
using System;
using System.Management;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Linq;

namespace FenlaVex
{
    public static class UsbDeviceDetect
    {
        /// <summary>
        /// This shared USB tree is also the lock that keeps concurrent enumerations from refreshing
        /// and walking it at the same time.
        /// </summary>
        private static UsbBus m_usbBus;
        private static ManagementEventWatcher arrival;
        private static ManagementEventWatcher removal;

        static UsbDeviceDetect()
        {
            m_usbBus = new UsbBus();
        }

        // ここを呼び出せばスタートする
        public static void StartMonitoring()
        {
            MonitorDeviceChanges();
        }

        public static void CleanUp()
        {
            //https://stackoverflow.com/questions/39011039/windows-8-usb-device-insertre-arrival-event-without-a-window

            // 監視を終了
            arrival.Stop();
            removal.Stop();
        }

        // イベント登録
        public delegate void StatusUpdateHandler(PortsChangedArgs e);
        /// <summary>
        /// Subscribers receive the kind of change and a freshly built device list, which can be
        /// null. They are called on the watcher's event thread, not the UI thread.
        /// </summary>
        public static event StatusUpdateHandler OnUpdateStatus;

        // https://docs.microsoft.com/ja-jp/windows/win32/wmisdk/example--receiving-event-notification-within-an-application
        // https://stackoverflow.com/questions/39011039/windows-8-usb-device-insertre-arrival-event-without-a-window
        // https://stackoverflow.com/questions/929276/how-to-recognize-a-usb-device-insertion
        private static void MonitorDeviceChanges()
        {
            try
            {
                // Win32_DeviceChangeEvent reports arrival as EventType 2 and removal as 3, but
                // carries no device identity, so the handlers re-enumerate instead.
                var deviceArrivalQuery = new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 2");
                var deviceRemovalQuery = new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 3");

                arrival = new ManagementEventWatcher(deviceArrivalQuery);
                removal = new ManagementEventWatcher(deviceRemovalQuery);

                // Arrival
                arrival.EventArrived += (sender, eventArgs) => { RaisePortsChanged(EventPortType.Insertion); };
                // Removal
                removal.EventArrived += (sender, eventArgs) => { RaisePortsChanged(EventPortType.Removal); };

                // Monitoring Start
                arrival.Start();
                removal.Start();
            }
            catch (ManagementException e)
            {
                // A ManagementException is shown in a message box and not rethrown, so the caller
                // gets no sign that monitoring may not have started.
                MessageBox.Show(e.ToString());
            }
        }

        // イベント発行
        private static void RaisePortsChanged(EventPortType eventType)
        {
            // Both branches do the same work: a full re-enumeration, not a diff, tagged with the
            // event type.
            if (eventType == EventPortType.Insertion)
            {
                // 接続中のdeviceすべてを
                var usbD = GetConnectedUsbDevices();
                PortsChangedArgs args = new PortsChangedArgs(eventType, usbD);
                if (OnUpdateStatus != null)
                {
                    OnUpdateStatus(args);
                }
            }
            else if (eventType == EventPortType.Removal)
            {
                var usbD = GetConnectedUsbDevices();
                PortsChangedArgs args = new PortsChangedArgs(eventType, usbD);
                if (OnUpdateStatus != null)
                {
                    OnUpdateStatus(args);
                }
            }
        }
        // Removeal と Insertion で呼び出す
        public static List<UsbDeviceInfo> GetConnectedUsbDevices()
        {
            List<UsbDeviceInfo> usbDevices = new List<UsbDeviceInfo>();

            try
            {
                lock (m_usbBus)
                {
                    var searcher = new ManagementObjectSearcher("SELECT Name,PNPDeviceID FROM Win32_PnPEntity WHERE PNPDeviceID LIKE '%VID_0403%PID_157_%' AND Name LIKE '%infososa%' ");
                    // Results are fetched from WMI in blocks of 10.
                    searcher.Options.BlockSize = 10;
                    searcher.Options.ReturnImmediately = false;

                    foreach (var queryObj in searcher.Get())
                    {
                        var deviceId = queryObj["PNPDeviceID"].ToString();
                        var deviceName = queryObj["Name"].ToString();

                        // Only entries whose name mentions COM are processed; other interfaces of
                        // the same device are skipped.
                        if (deviceName.Contains("COM"))
                        {
                            var usbInfo = new UsbDeviceInfo();

                            // Takes the text inside the first pair of parentheses, so a name such
                            // as Device (COM7) yields COM7.
                            string comPort = Regex.Match(deviceName, @"\(([^)]*)\)").Groups[1].Value;
                            usbInfo.ComPort = comPort;
                            // Derives the storage interface ID from the serial one. MI_01 becomes
                            // MI_00 and the last character becomes 0, so an ID ending in &MI_01,
                            // then X&Y&0001, turns into one ending in &MI_00, then X&Y&0000.
                            var storageDeviceID = deviceId.Replace("&MI_01", "&MI_00");
                            storageDeviceID = storageDeviceID.Remove(storageDeviceID.Length - 1, 1) + "0";
                            // Both IDs are stored upper-cased, while the lookups below use the
                            // original casing; the tree search compares case-insensitively.
                            usbInfo.InstanceIDSerial = deviceId.ToUpper();
                            usbInfo.InstanceIDStorage = storageDeviceID.ToUpper();

                            bool mscInterfaceOnlyFlag = false;
                            var driveLetterName = MassStorage.GetDriveByUsbID(storageDeviceID, ref mscInterfaceOnlyFlag);
                            usbInfo.DriveLetter = driveLetterName;
                            // The bus is refreshed for each device, just before the location
                            // lookups walk m_usbBus.
                            m_usbBus.Refresh();
                            // With a drive letter, the location is read from the parent device of
                            // the storage interface. Without one, the serial interface's own ID is
                            // looked up.
                            if (0 < driveLetterName.Length)
                            {
                                usbInfo.UsbMode = UsbDeviceInfo.UsbDeviceMode.MassStorage;
                                usbInfo.LocationID = GetUsbLocationID(MassStorage.GetDeviceParentID(storageDeviceID));
                            }
                            else
                            {
                                usbInfo.UsbMode = UsbDeviceInfo.UsbDeviceMode.Serial;
                                usbInfo.LocationID = GetUsbLocationID(deviceId);
                            }

                            // A device with no location makes the whole call return null rather
                            // than a partial list, so callers must handle null.
                            if (string.IsNullOrEmpty(usbInfo.LocationID))
                            {
                                // U介して接続しているデバイスは登録しない
                                return null;
                            }
                            else
                            {
                                usbDevices.Add(usbInfo);
                            }
                        }
                    }

                    // The same processing runs for a second vendor ID pattern. Devices from both
                    // queries end up in one list, with the first query's devices first.
                    var searcher2 = new ManagementObjectSearcher("SELECT Name,PNPDeviceID FROM Win32_PnPEntity WHERE PNPDeviceID LIKE '%VID_1B63%PID_157_%' AND Name LIKE '%infososa%' ");
                    searcher2.Options.BlockSize = 10;
                    searcher2.Options.ReturnImmediately = false;

                    foreach (var queryObj in searcher2.Get())
                    {
                        var deviceId = queryObj["PNPDeviceID"].ToString();
                        var deviceName = queryObj["Name"].ToString();

                        if (deviceName.Contains("COM"))
                        {
                            var usbInfo = new UsbDeviceInfo();

                            string comPort = Regex.Match(deviceName, @"\(([^)]*)\)").Groups[1].Value;
                            usbInfo.ComPort = comPort;
                            var storageDeviceID = deviceId.Replace("&MI_01", "&MI_00");
                            storageDeviceID = storageDeviceID.Remove(storageDeviceID.Length - 1, 1) + "0";
                            usbInfo.InstanceIDSerial = deviceId.ToUpper();
                            usbInfo.InstanceIDStorage = storageDeviceID.ToUpper();

                            bool mscInterfaceOnlyFlag = false;
                            var driveLetterName = MassStorage.GetDriveByUsbID(storageDeviceID, ref mscInterfaceOnlyFlag);
                            usbInfo.DriveLetter = driveLetterName;
                            m_usbBus.Refresh();
                            if (0 < driveLetterName.Length)
                            {
                                usbInfo.UsbMode = UsbDeviceInfo.UsbDeviceMode.MassStorage;
                                usbInfo.LocationID = GetUsbLocationID(MassStorage.GetDeviceParentID(storageDeviceID));
                            }
                            else
                            {
                                usbInfo.UsbMode = UsbDeviceInfo.UsbDeviceMode.Serial;
                                usbInfo.LocationID = GetUsbLocationID(deviceId);
                            }

                            if (string.IsNullOrEmpty(usbInfo.LocationID))
                            {
                                // U介して接続しているデバイスは登録しない
                                return null;
                            }
                            else
                            {
                                usbDevices.Add(usbInfo);
                            }
                        }
                    }
                }
                return usbDevices;
            }
            catch (ManagementException)
            {
                // A WMI error returns whatever was collected before it, which may be empty. Other
                // exception types propagate.
                return usbDevices;
            }
        }

        // イベントハンドラに値を渡す
        private static void UpdateStatus(EventPortType eventType, List<UsbDeviceInfo> usbDevices)
        {
            if (OnUpdateStatus == null) return;

            var argsData = new PortsChangedArgs(eventType, usbDevices);
            OnUpdateStatus(argsData);
        }

        /// <summary>
        /// Searches each controller for a device whose instance ID matches case-insensitively and
        /// returns its LocationID. It returns an empty string when nothing matches.
        /// </summary>
        public static string GetUsbLocationID(string usbPnpDevID)
        {
            string usbLocation = string.Empty;
            Device device = null;
            foreach (var controller in m_usbBus.Controller)
            {
                device = GetController(controller, usbPnpDevID);
                if (device != null && device.InstanceId.Equals(usbPnpDevID, StringComparison.InvariantCultureIgnoreCase))
                {
                    return device.LocationID;
                }
            }

            return usbLocation;
        }

        private static Device GetController(UsbController controller, string instanceID)
        {
            Device device = null;
            if (controller != null)
            {
                // Returns the first matching device. Without a match, the last hub's result is
                // returned, which is then null.
                foreach (var hub in controller.Hubs)
                {
                    device = GetHubDevice(hub, instanceID);
                    if (device != null && device.InstanceId.Equals(instanceID, StringComparison.InvariantCultureIgnoreCase))
                        return device;
                }

                return device;
            }
            return null;
        }

        private static Device GetHubDevice(UsbHub hub, string instanceID)
        {
            Device device = null;

            if (hub != null)
            {
                foreach (var subDevice in hub.Devices)
                {
                    device = GetDevice(subDevice, instanceID);
                    if (device != null && device.InstanceId.Equals(instanceID, StringComparison.InvariantCultureIgnoreCase))
                        return device;
                }
            }
            return device;
        }

        private static Device GetDevice(Device device, string instanceID)
        {
            if (device != null)
            {
                // Hubs behind ports are searched recursively, so devices behind chained hubs are
                // found at any depth.
                if (device is UsbHub)
                {
                    return GetHubDevice((UsbHub)device, instanceID);
                }
                else
                {
                    String msg = "Port[" + device.AdapterNumber + "]";
                    // Only connected ports can match, and the built message is printed only for
                    // the match.
                    if (device.IsConnected)
                    {
                        msg += " DeviceConnected: " + device.DeviceDescription;
                        if (device.InstanceId.Equals(instanceID, StringComparison.InvariantCultureIgnoreCase))
                        {
                            Console.WriteLine(msg);
                            return device;
                        }
                    }
                    else
                    {
                        msg += " NoDeviceConnected";
                    }
                }
            }
            return null;
        }

    }

    /// <summary>
    /// Holds the event type and the device list as passed, so the list may be null and is shared
    /// with whoever built it.
    /// </summary>
    public class PortsChangedArgs : EventArgs
    {
        private readonly EventPortType _eventType;
        private List<UsbDeviceInfo> _usbDevices;
        public PortsChangedArgs(EventPortType eventType, List<UsbDeviceInfo> usbDevices)
        {
            _eventType = eventType;
            _usbDevices = usbDevices;
        }

        public List<UsbDeviceInfo> UsbDevices
        {
            get { return _usbDevices; }
        }

        public EventPortType EventType
        {
            get { return _eventType; }
        }
    }
}
