/*
 * Maps a USB mass-storage device's PnP instance ID to a drive letter. WMI lists the USB disk
 * drives, and for each one the cfgmgr32 device tree gives the parent of the disk's PnP node. Only
 * a disk whose parent matches the requested ID is followed through its partitions to a logical
 * disk. GetDeviceParentID chains three calls (locate node, get parent, read ID) and turns any
 * failure into an empty string, which GetDriveByUsbID then compares like any other ID.
 */
using System;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;

namespace FenlaVex
{
    /// <summary>
    /// USBマスストレージのドライブ・デバイスツリー情報（WMI、cfgmgr32を使用）
    /// </summary>
    public static class MassStorage
    {
        private const int CR_SUCCESS = 0;
        /// <summary>
        /// This is the length in characters without the terminator; the buffer below gets one more
        /// place for it.
        /// </summary>
        private const int MAX_DEVICE_ID_LEN = 200;

        [DllImport("cfgmgr32.dll", CharSet = CharSet.Unicode)]
        private static extern int CM_Locate_DevNode(out uint pdnDevInst, string pDeviceID, int ulFlags);

        [DllImport("cfgmgr32.dll")]
        private static extern int CM_Get_Parent(out uint pdnDevInst, uint dnDevInst, int ulFlags);

        [DllImport("cfgmgr32.dll", CharSet = CharSet.Unicode)]
        private static extern int CM_Get_Device_ID(uint dnDevInst, StringBuilder Buffer, int BufferLen, int ulFlags);

        /// <summary>
        /// USBストレージのインスタンスIDからドライブレター（例 "E:"）を取得する。無ければ""
        /// </summary>
        /// <param name="usbStorageInstanceId">USBストレージのPNPインスタンスID</param>
        /// <param name="mscInterfaceOnly">複合デバイスのインターフェイスではなく、マスストレージ単体のデバイスならtrue</param>
        public static string GetDriveByUsbID(string usbStorageInstanceId, ref bool mscInterfaceOnly)
        {
            try
            {
                var disks = new ManagementObjectSearcher("SELECT DeviceID,PNPDeviceID FROM Win32_DiskDrive WHERE InterfaceType='USB'");
                foreach (ManagementObject disk in disks.Get())
                {
                    // ディスク(USBSTOR)の親がUSBストレージデバイス
                    string storageId = GetDeviceParentID(disk["PNPDeviceID"].ToString());
                    if (!storageId.Equals(usbStorageInstanceId, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    // An "&MI_" part in the parent ID marks one interface of a composite device.
                    // The flag is written only when a matching disk is found and otherwise stays
                    // as passed in.
                    mscInterfaceOnly = !storageId.ToUpper().Contains("&MI_");

                    // Win32_DiskDrive -> Win32_DiskPartition -> Win32_LogicalDisk
                    foreach (ManagementObject partition in disk.GetRelated("Win32_DiskPartition"))
                    {
                        foreach (ManagementObject logicalDisk in partition.GetRelated("Win32_LogicalDisk"))
                        {
                            // Returns the first logical disk of the first partition that has one,
                            // for example "E:". A disk without any goes on to the next disk.
                            return logicalDisk["DeviceID"].ToString();
                        }
                    }
                }
            }
            catch (ManagementException)
            {
            }
            // Reached when no disk matches, when no matching disk has a logical disk, or when WMI
            // throws ManagementException; other exceptions are not caught here.
            return "";
        }

        /// <summary>
        /// デバイスの親デバイスのPNPインスタンスIDを取得する。失敗時は""
        /// </summary>
        public static string GetDeviceParentID(string instanceId)
        {
            try
            {
                uint devInst;
                uint parentInst;
                if (CM_Locate_DevNode(out devInst, instanceId, 0) != CR_SUCCESS)
                {
                    return "";
                }
                if (CM_Get_Parent(out parentInst, devInst, 0) != CR_SUCCESS)
                {
                    return "";
                }
                // Capacity 201 is passed as the buffer length, so an ID of up to 200 characters
                // fits with its terminator.
                StringBuilder sb = new StringBuilder(MAX_DEVICE_ID_LEN + 1);
                if (CM_Get_Device_ID(parentInst, sb, sb.Capacity, 0) != CR_SUCCESS)
                {
                    return "";
                }
                return sb.ToString();
            }
            catch
            {
                return "";
            }
        }
    }
}
