/*
 * Wraps a Windows volume found through WMI Win32_Volume queries as a read-only snapshot of its
 * device id, name, label, capacity and free space. The static finders build a WQL query, escape
 * backslashes and single quotes in the search value, and keep only rows whose FreeSpace is not
 * null. Each kept row is read into a VolumeInfo and disposed. AddMountPoint queries WMI again by
 * the stored device id and invokes the volume's AddMountPoint method, turning a non-zero return
 * code into an IOException. Dismount passes the stored name to IOUtils.DismountPoint.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.IO;

namespace Alnenix.Utilities
{
    public class VolumeInfo
    {
        private string _Name;
        private string _Label;
        private string _DeviceId;
        private ulong _FreeSpace;
        private ulong _Capacity;

        /// <summary>
        /// Internal, so instances come only from code in this assembly, such as the finders below;
        /// values never change after construction.
        /// </summary>
        internal VolumeInfo(string deviceId, string name, string label, ulong capacity, ulong freeSpace)
        {
            _DeviceId = deviceId;
            _Name = name;
            _Label = label;
            _Capacity = capacity;
            _FreeSpace = freeSpace;
        }

        public string Name { get { return _Name; } }
        public string Label { get { return _Label; } }
        public string DeviceId { get { return _DeviceId; } }
        public ulong FreeSpace { get { return _FreeSpace; } }
        public ulong Capacity { get { return _Capacity;  } }

        public bool IsMounted()
        {
            // Compares the two stored strings only; WMI repeats DeviceID in Name for a volume with
            // no drive letter or mount path, so differing values count as mounted.
            return _Name != _DeviceId;
        }
        
        public void AddMountPoint(string directory)
        {
            // Queries WMI again on every call, so a volume gone since the snapshot ends in the
            // InvalidOperationException below.
            ManagementObject volume = GetVolumeByDeviceId(_DeviceId);
            if(volume == null)
            {
                throw new InvalidOperationException(string.Format("Invalid operation. Unable to locate volume for device id '{0}'", _DeviceId));
            }
            object[] parms = new object[] { directory };
            var addMountPointResult = volume.InvokeMethod("AddMountPoint", parms);
            // The cast assumes the invoked method returns a boxed uint; zero is success, and any
            // other code becomes the exception message.
            uint errCode = (uint)addMountPointResult;
            if(errCode == 0) 
            {
                return;
            }            
            throw new IOException(GetAddMountPointErrorMessage(errCode));
        }

        /// <summary>
        /// Codes 1 to 5 get their own text; every other non-zero code reads "Unknown Error".
        /// </summary>
        private string GetAddMountPointErrorMessage(uint code)
        {
            switch(code)
            {
                case 1: return "Access Denied";
                case 2: return "Invalid Argument";
                case 3: return "Specified Directory Not Empty";
                case 4: return "Specified Directory Not Found";
                case 5: return "Volume Mount Points Not Supported";
                default:
                    return "Unknown Error";
            }
        }

        public void Dismount()
        {
            // Dismounts by Name, not by DeviceId.
            IOUtils.DismountPoint(_Name);
        }

        private static ManagementObject GetVolumeByDeviceId(string deviceId)
        {
            // Escapes the value for the quoted WQL string; for example a\b'c becomes a\\b\'c.
            string query  = string.Format("Select * from Win32_Volume where DeviceID='{0}'", deviceId.Replace("\\","\\\\").Replace("'","\\'"));
            using (ManagementObjectSearcher q = new ManagementObjectSearcher(query))
            using (ManagementObjectCollection results = q.Get())
            {
                foreach(ManagementObject queryObj in results)
                {                
                    // Rows without FreeSpace are disposed and skipped; the first row that has it
                    // is returned undisposed, so the caller owns it.
                    if(queryObj["FreeSpace"] != null)
                    {
                        return queryObj;
                    }
                    queryObj.Dispose();
                }
            }
            // Null when no row matched or every match lacked FreeSpace.
            return null;
        }

        public static VolumeInfo FindByDeviceId(string deviceId)
        {
            var v = GetVolumeByDeviceId(deviceId);
            if(v != null)
            {
                // These ToString calls throw if Capacity, Name or DeviceID is null; a volume with
                // no label keeps a null Label.
                ulong capacity = ulong.Parse(v["Capacity"].ToString());
                ulong freeSpace = ulong.Parse(v["FreeSpace"].ToString());
                string name = v["Name"].ToString();
                string label = (string)v["Label"];
                string deviceid = v["DeviceID"].ToString();
                // Disposed only after every property has been copied into locals.
                v.Dispose();
                return new VolumeInfo(deviceid, name, label, capacity, freeSpace);
            }
            return null;
        }

        public static VolumeInfo FindFirstByLabel(string label)
        {
            List<VolumeInfo> r = FindByLabel(label);
            // Takes the first match in WMI's enumeration order; no match gives null.
            if(r.Count > 0) {
                return r[0];
            }
            return null;
        }

        public static List<VolumeInfo> FindByLabel(string label)
        {
            List<VolumeInfo> vols = new List<VolumeInfo>();
            // A null label throws NullReferenceException at Replace, before any query runs.
            string query  = string.Format("Select * from Win32_Volume where Label='{0}'", label.Replace("\\","\\\\").Replace("'","\\'"));
            using (ManagementObjectSearcher q = new ManagementObjectSearcher(query))
            using (ManagementObjectCollection results = q.Get())
            {
                foreach(ManagementObject queryObj in results)
                {                
                    if(queryObj["FreeSpace"] != null)
                    {
                        ulong capacity = ulong.Parse(queryObj["Capacity"].ToString());
                        ulong freeSpace = ulong.Parse(queryObj["FreeSpace"].ToString());
                        string name = queryObj["Name"].ToString();
                        // Read with ToString here, unlike the cast in FindByDeviceId.
                        string theLabel = queryObj["Label"].ToString();
                        string deviceid = queryObj["DeviceID"].ToString();
                        vols.Add(new VolumeInfo(deviceid, name, theLabel, capacity, freeSpace));
                    }
                    // Every row is disposed, whether it was kept or skipped.
                    queryObj.Dispose();
                }
            }
            // An empty list, never null, when nothing matches.
            return vols;
        }
    }
}
