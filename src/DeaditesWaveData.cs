/*
 * Describes one enemy wave as a repeat count and groups of type, count and level range; Copy
 * builds fresh group objects, so the copy's list can change without touching the source.
 */
using System.Collections.Generic;

[System.Serializable]
public class DeaditesWaveData
{
    [System.Serializable]
    public class DeaditeData
    {
        public DeaditeType Type;
        public int Count;
        /// <summary>
        /// Inclusive level bounds, since the spawner draws Random.Range(MinLevel, MaxLevel + 1).
        /// </summary>
        public int MinLevel;
        public int MaxLevel;
        public int BossLevel;
    }

    public int RepeatCount;
    public List<DeaditeData> Deadites;

    public static DeaditesWaveData Copy(DeaditesWaveData wave)
    {
        var result = new DeaditesWaveData();
        result.RepeatCount = wave.RepeatCount;
        result.Deadites = new List<DeaditeData>();
        // Throws if wave or its Deadites list is null.
        for(int i = 0, iMax = wave.Deadites.Count; i < iMax; i++)
        {
            var tempData = new DeaditeData();
            tempData.Type = wave.Deadites[i].Type;
            tempData.Count = wave.Deadites[i].Count;
            tempData.MinLevel = wave.Deadites[i].MinLevel;
            tempData.MaxLevel = wave.Deadites[i].MaxLevel;
            result.Deadites.Add(tempData);
        }
        
        return result;
    }
}
