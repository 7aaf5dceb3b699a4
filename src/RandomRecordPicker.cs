/*
 * Picks up to count records of a stage, spread evenly across its records sorted by time, and
 * reuses one list that each call clears and refills.
 */
using Melvezo;
using System;
using System.Collections.Generic;
using UnityEngine;
using WaterToss;

public class RandomRecordPicker
{
    const int RETURN_COUNT = 3;

    public List<StageConciseRecord> pickedUpList { get; private set; }

    public RandomRecordPicker()
    {
        pickedUpList = new List<StageConciseRecord>();
    }

    public List<StageConciseRecord> PickupRandomRecords(int stageID, int count = RETURN_COUNT)
    {
        pickedUpList.Clear();

        if (Model.UserInfo.RecordsSet.ContainsKey(stageID))
        {
            var records = Model.UserInfo.RecordsSet[stageID];

            // Removes empty-id records from the model's own list in place and sorts that list too,
            // so the stored order changes.
            records.RemoveAll(record => record.recordId.IsNullOrEmpty());

            records.Sort((a, b) => a.time.CompareTo(b.time));

            int recordCount = records.Count;
            int realCount = Mathf.Min(recordCount, count);

            float step = 1.0f / (realCount + 1);
            
            for (int i = 0; i < realCount; i++)
            {
                float selectionPercent = step * (i + 1);

                // With 10 records and count 3, step is 0.25 and the indices are 2, 5 and 7.
                int selectedIndex = (int)(recordCount * selectionPercent);
                if (selectedIndex < recordCount)
                    pickedUpList.AddIfNotExist(records[selectedIndex]);
            }
        }

        return pickedUpList;
    }
}
