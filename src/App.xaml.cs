/*
 * Starts the WPF application as a single instance and, at startup, decides whether a folder passed
 * on the command line becomes the last selected folder. Main creates a named semaphore and runs
 * the app only when this call created it. The Startup handler then reads a "/path" argument and
 * asks WMI two things: whether a USB hub with the expected vendor and product IDs is attached, and
 * whether that path's logical disk belongs to a USB disk with the expected physical IDs. Only when
 * a path is given and both checks hold does it ask the user, saving the path on Yes and clearing
 * it on No.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;

using System.Management;

namespace DAction360D
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Prefixes and expected values looked for inside a Win32_USBHub DeviceID. Each value is
        /// compared against exactly as many characters as it has, taken right after its prefix.
        /// </summary>
        private const string VENDER_ID_PREFIX = "VID_";
        private const string PRODUCT_ID_PREFIX = "PID_";
        private const string VENDER_ID = "2DE9";
        private const string PRODUCT_ID = "1388";

        /// <summary>
        /// The same scheme for the PNPDeviceID of a Win32_DiskDrive, whose ID segments use VEN_ and
        /// PROD_ prefixes.
        /// </summary>
        private const string PHYSICAL_VENDER_ID_PREFIX = "VEN_";
        private const string PHYSICAL_PRODUCT_ID_PREFIX = "PROD_";
        private const string PHYSICAL_VENDER_ID = "FENVONIX";
        private const string PHYSICAL_PRODUCT_ID = "d'Action360D";

        [STAThread]
        public static void Main()
        {
            bool bCreatedNew;

            // The semaphore is never waited on; only whether this call created it matters. A
            // second launch finds it already existing and returns before any window is built. The
            // using block keeps it alive until Run returns.
            using (Semaphore semaphore = new Semaphore(1, 1, "jp.co.fenvonix.DAction360D", out bCreatedNew))
            {
                if (!bCreatedNew)
                    return;

                App app = new App();
                app.InitializeComponent();
                app.Run();
            }
        }

        // アプリケーションの開始点
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            string startUpPath = "";
            // Each "/path" that has a value after it overwrites startUpPath, so the last one wins.
            // Surrounding double quotes are stripped.
            for (int i = 0; i != e.Args.Length; ++i)
            {
                if (e.Args[i] == "/path" && i + 1 < e.Args.Length)
                {
                    // A "/path" with no value after it is ignored.
                    startUpPath = e.Args[i + 1].Trim('\"');
                }
            }

            // The && chain short-circuits, so the WMI queries run only when a path was given, and
            // the drive walk runs only when the hub is present. If any check fails, the saved
            // folder setting is left as it was.
            if ((string.IsNullOrEmpty(startUpPath) == false) && (IsDactionConnected() == true) && (IsDactionConnectedToDrive(startUpPath) == true))
            {
                if (MessageBox.Show(DAction360D.Properties.Languages.OpenWithDactionStorageMessage, "Information", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                {
                    Common.UserSettings.SetLastSelectedFolderPath(startUpPath);
                }
                else
                {
                    // Declining clears the saved folder rather than leaving an older one in place.
                    Common.UserSettings.SetLastSelectedFolderPath(null);
                }
            }
        }

        private bool IsDactionConnected()
        {
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from win32_usbhub");

            // A hub DeviceID looks like USB\VID_ABCD&PID_0123\..., so for that value venderId
            // becomes "ABCD" and productId "0123". The first hub whose two values both equal the
            // constants ends the search with true.
            foreach (ManagementObject mgntObj in searcher.Get())
            {
                string DeviceID = (String)mgntObj["deviceid"];

                if (DeviceID != null)
                {
                    Int32 index = DeviceID.IndexOf(VENDER_ID_PREFIX);
                    string venderId = null;
                    if (index != -1)
                        venderId = DeviceID.Substring(index + VENDER_ID_PREFIX.Length, VENDER_ID.Length);

                    index = DeviceID.IndexOf(PRODUCT_ID_PREFIX);
                    string productId = null;
                    if (index != -1)
                        productId = DeviceID.Substring(index + PRODUCT_ID_PREFIX.Length, PRODUCT_ID.Length);

                    if (venderId == VENDER_ID && productId == PRODUCT_ID)
                        return true;
                }
            }

            return false;
        }

        private bool IsDactionConnectedToDrive(string letter)
        {
            bool result = false;

            // Walks USB disk drives to their partitions and then to their logical disks. The same
            // searcher is reused: its QueryString is replaced with an ASSOCIATORS OF query at each
            // level before Get is called again.
            ManagementObjectSearcher driveSearcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_DiskDrive Where InterfaceType='USB'");

            foreach (ManagementObject wmi_HD in driveSearcher.Get())
            {
                string driveName = wmi_HD.GetPropertyValue("DeviceID").ToString();

                // Win32_DiskDrive → Win32_DiskPartition
                driveSearcher.Query.QueryString = "ASSOCIATORS OF {Win32_DiskDrive.DeviceID='" + driveName + "'} WHERE AssocClass = Win32_DiskDriveToDiskPartition";

                ManagementObjectCollection partitionCollection = driveSearcher.Get();

                if (partitionCollection.Count == 0)
                    continue;

                foreach (ManagementObject partition in partitionCollection)
                {
                    string partitionName = partition.GetPropertyValue("DeviceID").ToString();

                    // Win32_DiskPartition → Win32_LogicalDisk
                    driveSearcher.Query.QueryString = "ASSOCIATORS OF {Win32_DiskPartition.DeviceID='" + partitionName + "'} WHERE AssocClass = Win32_LogicalDiskToPartition";

                    ManagementObjectCollection logicalDisks = driveSearcher.Get();

                    if (logicalDisks.Count == 0)
                        continue;

                    foreach (ManagementObject logicalDisk in logicalDisks)
                    {
                        string logicalDiskName = logicalDisk.GetPropertyValue("DeviceID").ToString();

                        string physicalDeviceId = wmi_HD.GetPropertyValue("PNPDeviceID").ToString();

                        // A logical disk DeviceID is a drive letter with a colon, such as "E:".
                        // The comparison is exact and case-sensitive, so letter must be in that
                        // same form to match.
                        if (logicalDiskName == letter)
                        {
                            // On a match the IDs are cut from the drive's PNPDeviceID, not the
                            // logical disk's. Each takes as many characters after its prefix as
                            // the expected value has.
                            Int32 index = physicalDeviceId.IndexOf(PHYSICAL_VENDER_ID_PREFIX);
                            string venderId = null;
                            if (index != -1)
                                venderId = physicalDeviceId.Substring(index + PHYSICAL_VENDER_ID_PREFIX.Length, PHYSICAL_VENDER_ID.Length);

                            index = physicalDeviceId.IndexOf(PHYSICAL_PRODUCT_ID_PREFIX);
                            string productId = null;
                            if (index != -1)
                                productId = physicalDeviceId.Substring(index + PHYSICAL_PRODUCT_ID_PREFIX.Length, PHYSICAL_PRODUCT_ID.Length);

                            if (venderId == PHYSICAL_VENDER_ID && productId == PHYSICAL_PRODUCT_ID)
                                return true;                      
                        }
                    }
                }
            }

            // result is never changed, so reaching here means no USB logical disk named letter
            // carried the expected IDs.
            return result;
        }
    }
}
