/*
 * Picks a random collection drop for a stage or a voucher. A stage first offers its grade-0
 * collections while at least one of them is missing from the player's collection info. Otherwise,
 * and always for vouchers, a roll walks the grade windows in GradeProbabilities to choose a grade
 * from 1 to 4, then picks uniformly among table entries with that dropLevel. Both methods return
 * null when no grade is rolled or no entry matches.
 */
using System;
using System.Linq;
using WaterToss;
using static WaterToss.GameData;
using UnityEngine;

public class CollectionPicker
{
    /// <summary>
    /// Weights of grades 1 to 4 in order. Each entry is the width of that grade's window on the
    /// roll, so without bonuses a stage roll above 37 out of 100 yields no grade.
    /// </summary>
    static readonly float[] GradeProbabilities =
    {
        20f,
        10f,
        5f,
        2f
    };

    public static Collection GetStageRandomCollection(int stage)
    {
        var candidates = Model.Data.collectionTable.Values.Where(collection => collection.dropStageBegin <= stage && stage <= collection.dropStageEnd && collection.dropLevel == 0).ToList();

        if (0 < candidates.Count)
        {
            var allOwned = true;
            for (var i = 0; i < candidates.Count; i++)
            {
                var candidate = candidates[i];
                if (!Model.GameInfo.DictReadOnlyCollectionInfo.ContainsKey(candidate.id))
                {
                    allOwned = false;
                    break;
                }
            }

            // Once every grade-0 candidate is owned, the list is emptied so the graded roll below
            // takes over.
            if (allOwned)
            {
                candidates.Clear();
            }
        }

        if (candidates.Count == 0)
        {
            var grade = 0;
            var roll = UnityEngine.Random.Range(0f, 100f);
            for (var i = 0; i < GradeProbabilities.Length; i++)
            {
                var probability = GradeProbabilities[i];
                // Buff and day bonuses widen every grade's window, which raises the odds of each
                // grade and of any drop at all. Example without bonuses: a roll of 25 exceeds 20,
                // leaving 5, which falls within 10, so the grade is 2.
                probability += BuffEffectBuffer.g_BuffEffectBuffer.CollectionDropProbabilityValue;
                probability += DayEffect.Instance.GetCollectionIncrease(i + 1);
                if (roll <= probability)
                {
                    grade = i + 1;
                    break;
                }

                roll -= probability;
            }

            if (grade == 0)
            {
                return null;
            }

            candidates = Model.Data.collectionTable.Values.Where(collection => collection.dropStageBegin <= stage && stage <= collection.dropStageEnd && collection.dropLevel == grade).ToList();
            if (candidates.Count == 0)
            {
                return null;
            }
        }

        return candidates[UnityEngine.Random.Range(0, candidates.Count)];
    }


    public static Collection GetRandomVoucherCollection(int minGrade)
    {
        var candidates = new System.Collections.Generic.List<Collection>();

        var grade = 0;
        // minGrade is clamped to the table. A value of 3 gives start index 2 and a total of 5 + 2
        // = 7. A value of 0 or 1 starts at grade 1, and anything above 4 leaves only grade 4.
        var startIndex = Mathf.Max(0, Mathf.Min(minGrade, GradeProbabilities.Length) - 1);
        var total = 0f;
        for (var i = startIndex; i < GradeProbabilities.Length; i++)
        {
            total += GradeProbabilities[i];
        }

        var roll = UnityEngine.Random.Range(0f, total);
        for (var i = startIndex; i < GradeProbabilities.Length; i++)
        {
            if (roll <= GradeProbabilities[i])
            {
                grade = i + 1;
                break;
            }

            roll -= GradeProbabilities[i];
            // A leftover roll past the last window still lands on the highest grade, so a voucher
            // always gets a grade.
            if (i + 1 == GradeProbabilities.Length)
            {
                grade = i + 1;
                break;
            }
        }

        if (grade == 0)
            return null;

        // Unlike stage drops, voucher candidates ignore the stage range.
        candidates = Model.Data.collectionTable.Values.Where(collection => collection.dropLevel == grade).ToList();

        if (candidates.Count == 0)
            return null;

        return candidates[UnityEngine.Random.Range(0, candidates.Count)];
    }
}
