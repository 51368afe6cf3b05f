/*
 * Polls a native device scan on a background thread every 200 ms and notifies a listener when the
 * list of found wifi names changes. Each poll fills netNewList from unmanaged memory, and every
 * twenty-first poll also requests a fresh wifi scan. IsWifiListChanged compares netNewList with
 * netSelectList, the last list passed on, under a lock shared with ClearSelectWifiList. The first
 * poll that finds a device reports scan statistics once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading;
using static PCMigration.Common.NativeMethods;
using PCMigration.Common;
using System.Diagnostics;

namespace PCMigration.OldPCManager
{
    public class OldPCGetDevice
    {
        public const int maxWifiNum = 10;
        public const int scanInterval = 200;
        /// <summary>
        /// Static, so the wireless adapter is restarted only on the first scan run in the process,
        /// not once per instance.
        /// </summary>
        public static bool firstInitOldPc = true;

        public Thread scanWifiThread = null;
        private List<Tuple<string, string, int>> netNewList = new List<Tuple<string, string, int>>();
        private List<Tuple<string, string, int>> netSelectList = new List<Tuple<string, string, int>>();
        public GetWifiList getWifiList = null;
        public int scanWifiCount = 0;
        private Stopwatch stopWatch = new Stopwatch();
        public int scanResult = (int)ScanState.NOT_END_SCAN;
        private int scanErrorCode = 0;

        private bool refresh = false;

        private bool IsWifiListChanged()
        {
            lock (netSelectList)
            {
                // Both lists empty counts as a change, so the listener gets an empty list on every
                // poll until something is found.
                if (netNewList.Count == 0 && netSelectList.Count == 0)
                {
                    return true;
                }
                else if (netNewList.Count == 0 && netSelectList.Count != 0 && !refresh)
                {
                    return false;
                }

                if (netNewList.Count != netSelectList.Count)
                {
                    LogTools.LOGGER_INFO("netNewList.Count: " + netNewList.Count + " netSelectList.Count: " + netSelectList.Count);

                    netSelectList.Clear();

                    netNewList.ForEach((i) => netSelectList.Add(i));
                    return true;
                }
                // Counts match here, so names are compared by position. A reorder counts as a
                // change, but a new device name or platform under the same wifi name does not.
                for (int index = 0; index < netSelectList.Count(); index++)
                {
                    if (netSelectList[index].Item1 != netNewList[index].Item1)
                    {
                        LogTools.LOGGER_INFO("netSelectList[index] != netNewList[index], index= " + index);
                        netSelectList.Clear();
                        netNewList.ForEach((i) => netSelectList.Add(i));
                        return true;
                    }
                }

                return false;
            }
        }

        private void UpdateNetVector(List<Tuple<string, string, int>> netUpdateList)
        {
            if (IsWifiListChanged()) {
                // The callback receives netNewList itself, which the scan thread clears and
                // refills on its next poll.
                getWifiList(netUpdateList);
            }

        }

        private void GetWifiNameList(ref List<Tuple<string, string, int>> list)
        {
            // Passed in as the buffer capacity; the native call overwrites it with the number of
            // records written, and the loop reads that many.
            int wifiNum = maxWifiNum;

            int structByte = Marshal.SizeOf(typeof(DeviceName));
            int allocMemByte = structByte * maxWifiNum;

            LogTools.LOGGER_INFO("structByte: " + structByte);

            IntPtr devicepchar = IntPtr.Zero;
            devicepchar = Marshal.AllocHGlobal(allocMemByte);
            
            CommonData.SacnTargetDevice(devicepchar, ref wifiNum, ref scanErrorCode);

            LogTools.LOGGER_INFO("realWifiNum: " + wifiNum);

            for (int index = 0; index < wifiNum; index++)
            {
                // Records sit back to back; with three results, index 2 is read at devicepchar
                // plus 2 × structByte.
                IntPtr ptr = (IntPtr)((Int64)devicepchar + index * structByte);
                DeviceName device = Marshal.PtrToStructure<DeviceName>(ptr);
                Tuple<string, string, int> tuple = new Tuple<string, string, int>(device.wifiName, device.devName, device.pcPlat);

                LogTools.LOGGER_INFO("wifiName: " + device.wifiName + " devName: " + device.devName + " pcPlat: " + device.pcPlat);

                list.Add(tuple);
            }
            // Moving scanResult off NOT_END_SCAN means this report runs at most once per instance.
            if (scanResult == (int)ScanState.NOT_END_SCAN && wifiNum > 0)
            {
                scanResult = (int)ScanState.SCAN_WIFI_FIND;
                Report();
            }
            Marshal.FreeHGlobal(devicepchar);
        }


        public void Report()
        {
            // The stopwatch started on the first GetWiFiInfo run, so the elapsed time spans from
            // scan start to the first device found.
            stopWatch.Stop();

            CommonData.ReportWifiScanResult(scanResult, scanWifiCount, stopWatch.ElapsedMilliseconds, scanErrorCode);            
        }

        private void GetWiFiInfo()
        {
            if (scanResult == (int)ScanState.NOT_END_SCAN)
            {
                stopWatch.Start();
            }

            if (firstInitOldPc)
            {
                CommonData.RestartWirelessAdapter(false);
                firstInitOldPc = false;
            }
            int time = 1;
            while (true)
            {
                scanWifiCount++;
                netNewList.Clear();

                GetWifiNameList(ref netNewList);

                // Cleared each poll, so refresh holds only for the comparison of the poll that
                // triggered ScanWifi, which uses names read before that rescan.
                refresh = false;

                // time is compared before it increments, so polls 1 to 20 skip this and the 21st
                // triggers a rescan, roughly every 4.2 s plus scan time.
                if (time++ > 20)
                {
                    LogTools.LOGGER_INFO("ScanWifi start");
                    CommonData.ScanWifi();
                    time = 1;
                    refresh = true;
                }
                UpdateNetVector(netNewList);
                Thread.Sleep(scanInterval);
            }
        }

        public void StartGetDevice()
        {
            scanWifiThread = new Thread(GetWiFiInfo);
            // Marked as a background thread, so the endless loop does not keep the process alive.
            scanWifiThread.IsBackground = true;
            scanWifiThread.Start();
        }

        public void DeleteThread()
        {
            if (scanWifiThread.IsAlive)
            {
                scanWifiThread.Abort();
                scanWifiThread.DisableComObjectEagerCleanup();
            }
        }

        /// <summary>
        /// After this, the next non-empty scan differs in count, so the listener is notified again.
        /// The caller's thread takes the same lock as the scan thread's comparison.
        /// </summary>
        public void ClearSelectWifiList()
        {
            lock (netSelectList)
            {
                netSelectList.Clear();
            }
        }
    }
}
