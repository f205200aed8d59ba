/*
 * Supplies device facts for the XLive client: a package-specific hardware ID rendered as decimal
 * digits, a fixed OS name, and empty strings for the remaining device properties. Building the ID
 * also runs a synchronous enumeration of all devices.
 */
using System;
using Windows.Devices.Enumeration;
using Windows.Storage.Streams;
using Windows.System.Profile;

namespace ElviRix.Utility
{
    /// <summary>
    /// Get some device informaton
    /// </summary>
    class XLiveDeviceManager
    {
        static void GetDeviceInformation()
        {
            var DeviceInformationTask = DeviceInformation.FindAllAsync(DeviceClass.All);
            // Spins until the asynchronous enumeration leaves the Started state, and a canceled or
            // failed operation then returns early, before GetResults is called.
            while (DeviceInformationTask.Status == Windows.Foundation.AsyncStatus.Started)
            { }
            if (DeviceInformationTask.Status != Windows.Foundation.AsyncStatus.Completed)
            {
                return;
            }
            DeviceInformationCollection deviceInformationCollection = DeviceInformationTask.GetResults();

            foreach (DeviceInformation deviceInformation in deviceInformationCollection)
            {
                var Name = deviceInformation.Name;
                var Id = deviceInformation.Id;
            }
        }

        /// <summary>
        /// Get the unique ID
        /// </summary>
        public static string GetDeviceUniqueID()
        {
            string id = "";
            try
            {
                HardwareToken hToken = HardwareIdentification.GetPackageSpecificToken(null);
                IBuffer buffer = hToken.Id;
                byte[] b = new byte[buffer.Length];
                DataReader.FromBuffer(buffer).ReadBytes(b);

                string temp = "";
                // Each byte is written as three zero-padded decimal digits, so the ID is three
                // times the token length; bytes 7, 42 and 255 give 007042255.
                foreach (var c in b)
                {
                    temp = c.ToString();
                    if (temp.Length == 1)
                    {
                        temp = "00" + temp;
                    }
                    else if (temp.Length == 2)
                    {
                        temp = "0" + temp;
                    }

                    id += temp;
                }
            }
            catch (Exception) { }

            // Any exception in the token code is swallowed above, so id holds only the digits
            // appended before it, and it is empty if getting the token fails.
            GetDeviceInformation();
            return id;
        }

        /// <summary>
        /// Get the OS type
        /// </summary>
        public static string GetOS()
        {
            return "Windows 8";
        }


        /// <summary>
        /// Like the getters below, returns an empty string rather than a real value.
        /// </summary>
        public static string GetDeviceName()
        {
            return "";
        }

        public static string GetDeviceFirmwareVersion()
        {
            return "";
        }

        public static string GetDeviceHardwareVersion()
        {
            return "";
        }

        public static string GetDeviceManufacturer()
        {
            return "";
        }

        public static string GetDeviceTotalMemory()
        {
            return "";
        }
    }
}
