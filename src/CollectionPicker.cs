using System;
using System.Linq;
using WaterToss;
using static WaterToss.GameData;
using UnityEngine;

public class CollectionPicker
{
    static readonly float[] GradeProbabilities =
    {
        20f,
        10f,
        5f,
        2f
    };

    public static Collection GetStageRandomCollection(int stage)
    {
        var stageNo = stage;
        Collection picked = null;
        var candidates = Model.ࡾ.fle.Values.Where(collection => collection.fmb <= stageNo && stageNo <= collection.fmc && collection.fmd == 0).ToList();

        if (0 < candidates.Count)
        {
            var allOwned = true;
            for (var i = 0; i < candidates.Count; i++)
            {
                var candidate = candidates[i];
                if (!Model.fnt.jtd.ContainsKey(candidate.ࡑ))
                {
                    allOwned = false;
                    break;
                }
            }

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
                probability += BuffEffectBuffer.jpi.ࡋ;
                probability += DayEffect.ࠏ.GetCollectionIncrease(i + 1);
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

            candidates = Model.ࡾ.fle.Values.Where(collection => collection.fmb <= stageNo && stageNo <= collection.fmc && collection.fmd == grade).ToList();
            if (candidates.Count == 0)
            {
                return null;
            }
        }

        picked = candidates[UnityEngine.Random.Range(0, candidates.Count)];

        return picked;
    }


    public static Collection GetRandomVoucherCollection(int minGrade)
    {
        Collection picked = null;
        var candidates = new System.Collections.Generic.List<Collection>();

        var grade = 0;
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
            if (i + 1 == GradeProbabilities.Length)
            {
                grade = i + 1;
                break;
            }
        }

        if (grade == 0)
            return null;

        candidates = Model.ࡾ.fle.Values.Where(collection => collection.fmd == grade).ToList();

        if (candidates.Count == 0)
            return null;

        picked = candidates[UnityEngine.Random.Range(0, candidates.Count)];

        return picked;
    }
}
