/*
 * Declares the callback types the pages hold and invoke: most carry no data and only move between
 * screens, while the rest pass a network name, device name, code, peer list, app count, size or
 * pop-up placement.
 */
namespace PCMigration.Common
{
    using System;
    using System.Collections.Generic;

    // Signals the pages raise to ProDataMangerPage and MainWindow to move between screens.
    public delegate void SignalChangeMainPage(MacType macType);

    public delegate void SignalReturnToCloneHome();

    public delegate void ReturnCloneHomeProSignal();

    public delegate void NextNetworkApplySignal();

    public delegate void NextWifiPwdApplySignal();

    public delegate void ClearSelectedList();

    public delegate void SetWifiName(string wifiName);

    public delegate void SetWifiDevName(string devName);

    /// <summary>
    /// The handler returns the network name by writing into the caller's variable, not by a return
    /// value.
    /// </summary>
    public delegate void GetWifiName(ref string wifiName);

    public delegate void SetWifiCode(string wifiCode);

    /// <summary>
    /// As with GetWifiName, the device name comes back through the ref argument.
    /// </summary>
    public delegate void GetWifiDevName(ref string devName);

    public delegate void ReturnOldNetSelectSignal();

    public delegate void NextFileSelectSignal();

    public delegate void ConnectNewPCFailSignalHo(string ids);

    /// <summary>
    /// The scanned peers: network name, device name and platform of each.
    /// </summary>
    public delegate void GetWifiList(List<Tuple<string, string, int>> wifiList);

    public delegate void NextNetDataSendSignal(int selectedApps);

    public delegate void ReturnNetworkApplySignal();

    public delegate void TipsPopShow(PageType pageType, string text, double top, double left, int seconds);

    /// <summary>
    /// Receives the size of the current selection as a double.
    /// </summary>
    public delegate void GetCurrentSelectedSize(double size);
}
