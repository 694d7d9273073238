namespace FenlaVex
{
    //<summary>
    // USBデバイス情報クラス
    //</summary>
    public class UsbDeviceInfo
    {
        //<summary>
        // USBデバイスモードの種類
        //</summary>
        public enum UsbDeviceMode
        {
            //<summary>
            // デバイスなしモード
            //</summary>
            None,

            //<summary>
            // シリアルポート接続モード
            //</summary>
            Serial,

            //<summary>
            // USBメモリ接続モード
            //</summary>
            MassStorage,

            //<summary>
            // 複合デバイス接続モード
            //</summary>
            Composite
        }

        //<summary>
        // USBデバイスモード
        //</summary>
        private UsbDeviceMode usbMode;
        //<summary>
        // USBシリアルデバイスのユニークID
        //</summary>
        private string instanceIDSerial;
        //<summary>
        // USBストレージデバイスのユニークID
        //</summary>
        private string instanceIDStorage;
        //<summary>
        // USBデバイスのロケーションID
        //</summary>
        private string locationID;
        //<summary>
        // USBストレージデバイスのドライブレター
        //</summary>
        private string driveLetter;
        //<summary>
        // USBシリアルデバイスのポート名
        //</summary>
        private string comPort;

        //<summary>
        // デフォルトコンストラクタ
        //</summary>
        public UsbDeviceInfo()
        {
            // Every field is set through its property, so no string field is null once this
            // constructor finishes.
            UsbMode = UsbDeviceMode.None;
            InstanceIDSerial = "";
            InstanceIDStorage = "";
            LocationID = "";
            // Unlike the other strings, DriveLetter starts as "NA" rather than empty, so testing
            // for an empty string does not detect a device with no drive letter.
            DriveLetter = "NA";
            ComPort = "";
        }

        //<summary>
        // コピーコンストラクタ
        //</summary>
        //<param name="_obj">コピーするオブジェクト</param>
        public UsbDeviceInfo(UsbDeviceInfo _obj)
        {
            // A null _obj throws NullReferenceException. Every member is an enum or a string, and
            // strings are immutable, so later changes to either object do not affect the other.
            UsbMode = _obj.UsbMode;
            InstanceIDSerial = _obj.InstanceIDSerial;
            InstanceIDStorage = _obj.InstanceIDStorage;
            LocationID = _obj.LocationID;
            DriveLetter = _obj.DriveLetter;
            ComPort = _obj.ComPort;
        }

        //<summary>
        // オブジェクトをコピーして返す
        //</summary>
        //<returns>コピーオブジェクト</returns>
        public virtual object Clone()
        {
            // The result is typed object, so callers cast it back. This always builds a base
            // UsbDeviceInfo, so a derived class must override Clone or its copies lose the derived
            // type and fields.
            return new UsbDeviceInfo(this);
        }

        //<summary>
        // USBデバイスモードプロパティ
        //</summary>
        //<value>USBデバイスモードプロパティ</value>
        public UsbDeviceMode UsbMode
        {
            get { return usbMode; }
            set { usbMode = value; }
        }
        //<summary>
        // USBシリアルデバイスのユニークIDプロパティ
        //</summary>
        //<value>USBシリアルデバイスのユニークIDプロパティ</value>
        public string InstanceIDSerial
        {
            get { return instanceIDSerial; }
            set { instanceIDSerial = value; }
        }
        //<summary>
        // USBストレージデバイスのユニークIDプロパティ
        //</summary>
        //<value>USBストレージデバイスのユニークIDプロパティ</value>
        public string InstanceIDStorage
        {
            get { return instanceIDStorage; }
            set { instanceIDStorage = value; }
        }
        //<summary>
        // USBストレージデバイスのロケーションIDプロパティ
        //</summary>
        //<value>USBストレージデバイスのロケーションIDプロパティ</value>
        public string LocationID
        {
            get { return locationID; }
            set { locationID = value; }
        }
        //<summary>
        // USBストレージデバイスのドライブレタープロパティ
        //</summary>
        //<value>USBストレージデバイスのドライブレタープロパティ</value>
        public string DriveLetter
        {
            get { return driveLetter; }
            set { driveLetter = value; }
        }
        //<summary>
        // USBシリアルデバイスのポートプロパティ
        //</summary>
        //<value>USBシリアルデバイスのポートプロパティ</value>
        public string ComPort
        {
            get { return comPort; }
            set { comPort = value; }
        }
    }
}
