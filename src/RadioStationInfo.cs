/*
 * Plain data holder for one defined station: an index, a display name, a tag and an area, set
 * together by the constructor.
 */
using System;

/// <summary>
/// 局の定義 (Setting\radio_station.json に保存される)
/// </summary>
class RadioStationInfo
{
    public UInt32 index;
    public string name;
    public string tag;
    public string area;

    public RadioStationInfo(UInt32 index, string name, string tag, string area)
    {
        this.index = index;
        this.name = name;
        this.tag = tag;
        this.area = area;
    }
}
