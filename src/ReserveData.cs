/*
 * Plain data holder for one reservation, carrying the programme, its station identifiers, the
 * recording settings and the file names.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 予約一件 (SendAddTaskReserve, SendEnumReserve, exec_app)
/// </summary>
class ReserveData
{
    public string Title;
    public DateTime StartTime;
    public UInt32 DurationSecond;
    public string StationName;
    public UInt16 OriginalNetworkID;
    public UInt16 TransportStreamID;
    public UInt16 ServiceID;
    public UInt16 EventID;
    public string Comment;
    public UInt32 ReserveID;
    public UInt32 ReserveStatus;
    public RecSettingData RecSetting = new RecSettingData();
    public DateTime StartTimeEpg;
    public string RecFilePath;
    /// <summary>
    /// For a later-check task, the tests find the condition's tag, e.g. 確認, at index 0.
    /// </summary>
    public List<string> RecFileNameList = new List<string>();
    public UInt32 param1;
}

class RecSettingData
{
    public byte RecMode;        //5:無効
    public byte TuijyuuFlag;    //1:キーワード予約
}
