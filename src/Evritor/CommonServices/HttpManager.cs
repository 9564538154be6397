/*
 * Talks to a device's built-in web server over plain HTTP: it resets the instrument, fetches
 * /status?fmt=json into a DeviceStatus, and posts a boot image as multipart form data. The mode
 * and health checks share one pattern: use the status passed in, or poll with
 * GetDeviceStatusWithAutoRetries when it is null; require the version and status sections through
 * IsHTTPDeviceStatusValid; then compare string fields. Throughout, a null DeviceStatus means the
 * device could not be reached or its reply was unusable. The only instance state is the last
 * fetched status.
 */
using System;
using System.Net;
using System.IO;
using Newtonsoft.Json;
using Evritor.UpgradeUtility;

namespace Evritor.CommonServices
{
       public class HttpManager
    {
        /// <summary>
        /// Holds the most recent parsed status; it is reset to null at the start of every query so
        /// a failed call cannot return a stale result.
        /// </summary>
        DeviceStatus _deviceStatus { get; set; }

        /// <summary>
        /// Sends a GET to /resetinstrument and returns true once any response arrives; a timeout,
        /// refused connection or HTTP error status raises an exception and yields false.
        /// </summary>
        public bool ResetInstrument(string IPAddress)
        {
            try
            {
                HttpWebRequest httpWebRequest =
                    (HttpWebRequest)WebRequest.Create("http://" + IPAddress + "/resetinstrument");
                httpWebRequest.Credentials = CredentialCache.DefaultCredentials;
                // Caps the wait for the response at 2000 ms so an unreachable device fails
                // quickly.
                httpWebRequest.Timeout = 2000;
                ((HttpWebResponse)httpWebRequest.GetResponse()).Close();
                return true;
            }
            catch (Exception)
            {
                // here, your device did not response
                // something bad happened
                return false;
            }
        }

        /// <summary>
        /// Returns the deserialized status, or null if the request, read or JSON parse fails.
        /// Because the field is assigned only after a successful parse, the catch block always
        /// returns null.
        /// </summary>
        public DeviceStatus GetDeviceStatus(string IPAddress)
        {
            try
            {
                _deviceStatus = null;

                HttpWebRequest httpWebRequest =
                    (HttpWebRequest)WebRequest.Create("http://" + IPAddress + "/status?fmt=json");
                httpWebRequest.Credentials = CredentialCache.DefaultCredentials;
                httpWebRequest.Timeout = 2000;

                var response = (HttpWebResponse)httpWebRequest.GetResponse();

                var stream = new StreamReader(response.GetResponseStream());
                var line = stream.ReadToEnd();

                // Both the response and the reader are closed before parsing, so malformed JSON
                // does not leave the connection open.
                response.Close();
                stream.Close();

                _deviceStatus = JsonConvert.DeserializeObject<DeviceStatus>(line);

                return _deviceStatus;
            }
            catch (Exception)
            {
                // here, your device did not response
                // something bad happened
                LogManager.WriteMessage("http connect to device to get the status unsuccessful - this is normal if device's HTTP Webserver is not running, or if the device is offline");
                return _deviceStatus;
            }
        }

        /// <summary>
        /// Clamps the attempt count to 1..5, so 0 gives one try and 10 gives five, and polls with
        /// no pause between tries; the worst case is about five two-second timeouts.
        /// </summary>
        public DeviceStatus GetDeviceStatusWithAutoRetries(string IP_address, int numberOfRetries = 3)
        {
            DeviceStatus deviceStatus = null;

            if (numberOfRetries < 1)
            {
                numberOfRetries = 1;
            }
            else if (numberOfRetries > 5)
            {
                numberOfRetries = 5;
            }

            for (int i = 0; i < numberOfRetries; i++)
            {
                deviceStatus = GetDeviceStatus(IP_address);
                if (deviceStatus != null)
                {
                    break;
                }
            }

            return deviceStatus;
        }

        /// <summary>
        /// A status counts as valid only with both the version and status sections present, which
        /// every mode check relies on before dereferencing them.
        /// </summary>
        public bool IsHTTPDeviceStatusValid(DeviceStatus deviceStatus)
        {
            if (deviceStatus == null)
            {
                return false;
            }

            if (deviceStatus.version == null)
            {
                return false;
            }

            if (deviceStatus.status == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Differs from the inverse of IsHTTPDeviceStatusValid on null: no reply at all returns
        /// false, while a reply missing the version or status section returns true.
        /// </summary>
        public bool IsHTTPDeviceStatusReturningInvalidData(DeviceStatus deviceStatus)
        {
            if (deviceStatus == null)
            {
                return false;
            }

            if (deviceStatus.version == null)
            {
                return true;
            }

            if (deviceStatus.status == null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reports whether the component named by upgradetype ("boot", "firmware" or "device")
        /// carries the literal version "bad"; any other type, or an unreachable device, gives
        /// false.
        /// </summary>
        public bool IsTheFirmwareBad(DeviceStatus deviceStatus, string upgradetype, string ipAddress)
        {
            if (deviceStatus == null)
            {
                deviceStatus = GetDeviceStatusWithAutoRetries(ipAddress);
            }

            if (IsHTTPDeviceStatusValid(deviceStatus))
            {
                if ((upgradetype == "boot") && (deviceStatus.version.boot == "bad"))
                {
                    return true;
                }
                if ((upgradetype == "firmware") && (deviceStatus.version.firmware == "bad"))
                {
                    return true;
                }
                if ((upgradetype == "device") && (deviceStatus.version.device == "bad"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only a valid status whose mode is exactly "fup" counts; the comparison is
        /// case-sensitive.
        /// </summary>
        public bool IsDeviceInFUPMode(DeviceStatus deviceStatus, string ipAddress, int numberOfRetries = 3)
        {
            if (deviceStatus == null)
            {
                deviceStatus = GetDeviceStatusWithAutoRetries(ipAddress, numberOfRetries);
            }

            if (IsHTTPDeviceStatusValid(deviceStatus) && deviceStatus.status.mode == "fup")
            {
                return true;
            }            

            return false;
        }

        /// <summary>
        /// Requires "fup" mode plus a device version whose hex value has a zero high byte in bits 8
        /// to 15. Example: "0012" parses to 0x12 and passes, while "0512" parses to 0x512, whose
        /// masked value 0x500 fails.
        /// </summary>
        public bool IsDeviceInBootUpgradeMode(DeviceStatus deviceStatus, string ipAddress, int numberOfRetries = 3)
        {
            if (deviceStatus == null)
            {
                deviceStatus = GetDeviceStatusWithAutoRetries(ipAddress, numberOfRetries);
            }

            if (IsHTTPDeviceStatusValid(deviceStatus) )
            {
                if (deviceStatus.status.mode == "fup")
                {
                    if (deviceStatus.version.device != null && deviceStatus.version.device.Length > 0)
                    {
                        try
                        {
                            // Convert.ToInt32 with base 16 accepts an optional "0x" prefix;
                            // non-hex text throws and is swallowed, leaving the result false.
                            int deviceVersion = Convert.ToInt32(deviceStatus.version.device, 16);

                            if ((deviceVersion & 0xFF00) == 0)
                            {
                                return true;
                            }
                        }
                        catch (Exception)
                        {
                            // if we can't parse the device version then we can't do this test type properly
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Same pattern as IsDeviceInFUPMode, matching the exact mode string "config".
        /// </summary>
        public bool IsDeviceInConfigMode(DeviceStatus deviceStatus, string ipAddress, int numberOfRetries = 3)
        {
            if (deviceStatus == null)
            {
                deviceStatus = GetDeviceStatusWithAutoRetries(ipAddress, numberOfRetries);
            }

            if (IsHTTPDeviceStatusValid(deviceStatus) && deviceStatus.status.mode == "config")
            {
                return true;
            }
 
            return false;
        }

        /// <summary>
        /// Same pattern as IsDeviceInFUPMode, matching the exact mode string "operator".
        /// </summary>
        public bool IsDeviceInOperatorMode(DeviceStatus deviceStatus, string ipAddress, int numberOfRetries = 3)
        {
            if (deviceStatus == null)
            {
                deviceStatus = GetDeviceStatusWithAutoRetries(ipAddress, numberOfRetries);
            }

            if (IsHTTPDeviceStatusValid(deviceStatus) && deviceStatus.status.mode == "operator")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Posts the boot file as multipart/form-data to /upgrade/boot, with fields formid=0 and
        /// fmt=html followed by a "firmware" file part. The whole body, file included, is built in
        /// memory first so ContentLength can be set. Returns true only once the device answers
        /// without an exception; any failure is printed to the console and returns false.
        /// </summary>
        public bool UploadBootFileToDevice(string IPAddress, string filePath)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://" + IPAddress + "/upgrade/boot");
                String boundary = "***boundaryEvritor***";

                request.Method = "POST";
                request.ContentType = "multipart/form-data; boundary=" + boundary;
                request.KeepAlive = true;
                request.Credentials = System.Net.CredentialCache.DefaultCredentials;

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    StreamWriter stringDataWriter = new StreamWriter(memoryStream);

                    stringDataWriter.Write("\r\n--" + boundary + "\r\n");
                    stringDataWriter.Write("Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}", "formid", "0");
                    stringDataWriter.Write("\r\n--" + boundary + "\r\n");
                    stringDataWriter.Write("Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}", "fmt", "html");
                    stringDataWriter.Write("\r\n--" + boundary + "\r\n");
                    stringDataWriter.Write(
                        "Content-Disposition: form-data;name=\"{0}\";filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n",
                        "firmware", Path.GetFileName(filePath), "application/octet-stream");

                    // The header text must be flushed into the memory stream before raw file bytes
                    // are written to it directly; otherwise the buffered headers would land after
                    // the file content.
                    stringDataWriter.Flush();

                    //Now, write the actual file being streamed
                    using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                    {
                        byte[] buffer = new Byte[1024];
                        int bytesRead = 0;
                        if(fileStream != null)
                        {
                            // Copies the file in 1 KB chunks until Read returns 0 at end of file.
                            while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
                            {
                                memoryStream.Write(buffer, 0, bytesRead);
                            }

                            fileStream.Close();
                        }
                        
                        // The closing boundary ends with "--"; flushing again before Length is
                        // read makes sure it is counted in ContentLength.
                        stringDataWriter.Write("\r\n--" + boundary + "--\r\n");
                        stringDataWriter.Flush();

                        // ContentLength must be set before GetRequestStream and must equal the
                        // bytes written, or the request fails.
                        request.ContentLength = memoryStream.Length;

                        using (Stream requestStream = request.GetRequestStream()) //Write the properly formatted  
                        {
                            // reqeust body to the request stream.
                            memoryStream.WriteTo(requestStream);
                            memoryStream.Close();

                            //The request stream is the resulting multipart request
                            request.GetResponse().Close();

                            if(fileStream != null)
                            {
                                fileStream.Close();                                
                            }
                            return true;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                Console.WriteLine("Exception in UploadBootFileToDevice: " + err.Message);
            }
            return false;
        }
    }
}
