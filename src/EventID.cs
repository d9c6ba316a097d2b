/*
 * Byte codes for two events; each value must stay distinct from the other.
 */
using UnityEngine;

public class EventID
{
    public const byte LoadSyncLevel = 1;
    public const byte PlayerJoinPre = 2;
}
