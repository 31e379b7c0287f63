/*
 * Plain data holders for one programme guide entry and its parts. The field names appear as JSON
 * keys in the page responses the tests read, such as ShortInfo.event_name, start_time and
 * SearchWord.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 番組表の一番組 (SendEnumRadioPgInfo, SendSearchPg)
/// </summary>
class EpgEventInfo
{
    public UInt16 original_network_id;
    public UInt16 transport_stream_id;
    public UInt16 service_id;
    public UInt16 event_id;
    public byte StartTimeFlag;
    public DateTime start_time;
    public byte DurationFlag;
    public UInt32 durationSec;
    public EpgShortEventInfo ShortInfo;
    public EpgExtendedEventInfo ExtInfo;
    public EpgContentInfo ContentInfo;
    public byte FreeCAFlag;
    /// <summary>
    /// On a search result the tests see this hold the keyword that matched, e.g. ナイター for ナイター中継.
    /// </summary>
    public string SearchWord;   //検索でヒットしたワード
}

class EpgShortEventInfo
{
    public string event_name;   //番組名
    public string text_char;    //出演者
}

class EpgExtendedEventInfo
{
    public string text_char;    //詳細 (HTML)
}

class EpgContentInfo
{
    public List<EpgContentData> nibbleList;
}

class EpgContentData
{
    public byte content_nibble_level_1;
    public byte content_nibble_level_2;
}
