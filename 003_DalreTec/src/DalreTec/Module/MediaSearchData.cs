/*
 * Holds one media search entry: numeric id, user id, name, keywords and creation time.
 */
using System;

namespace DalreTec.Module;

public sealed class MediaSearchData
{
    public uint MediaId;
    public string UserId = "";
    public string MediaName = "";
    public string Keywords = "";
    public DateTime CreatedAt;
}
