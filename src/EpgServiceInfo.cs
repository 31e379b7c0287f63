/*
 * Plain data holder for one station in the station list, identified by its ONID, TSID and SID.
 */
using System;

/// <summary>
/// 局一覧の一局 (SendEnumRadioService)
/// </summary>
class EpgServiceInfo
{
    public UInt16 ONID;
    public UInt16 TSID;
    public UInt16 SID;
    public byte service_type;
    public string service_provider_name;
    public string service_name;
    public string network_name;
    public byte remote_control_key_id;
    public string ts_name;
}
