/*
 * Shows the in-game stage clear overlay. A cleared StageFinished message stores the first-clear
 * and over-friend flags, fills the record panel, hides the stars and heart, then makes the
 * InGameClearUI layer visible. When that layer reports it is shown, a chore plays the stamp, the
 * stars (skipped for Pinball), the over-friend records and the first-clear heart in that order. A
 * StageCleanUp message then swaps this layer for the Pinball or regular stage clear layer. The
 * flags and the friend and me persons are shared between the prepare step, the animation and the
 * profile handler.
 */
using Melvezo;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static WaterToss.View.WaterTank;
using WaterToss;
using WaterToss;

public class InGameClearUIController : Module
{
    /// <summary>
    /// Heart y offsets: -200 when the over-friend record block is shown, 0 otherwise;
    /// PrepareFirstClearHeart picks one.
    /// </summary>
    const float OffsetYWithoutFirstClearHeart = 0f;
    const float OffsetYWithFirstClearHeart = -200f;

    /// <summary>
    /// Local y given to the friend record object in PrepareFriendAndMyRecords.
    /// </summary>
    const float OffsetYWhenTheRankUpAndOverFriend = 0f;
    const float OffsetYWhenTheRankUpWithoutOverFriend = -92F;

    [Injection(false)] private MapController mapController;

    [Injection(false)] private WebModule webModule_ = null;
    /// <summary>
    /// Star timing in seconds: the wait before the first star, and the gap around each star's
    /// sound.
    /// </summary>
    const float DelayStartStarTween = 0.3f;
    const float DelayStarSound = 0.1f;
    /// <summary>
    /// Minutes, then seconds padded to two digits, e.g. 2 and 5 become 2:05.
    /// </summary>
    const string TimeRecordFormat = "{0:0}:{1:00}";

    [SceneInjection("UIRoot", "InGameClearUI_Panel")] UIPanel inGameClearUIPanel;
    [SceneInjection("UIRoot", "InGameClearUI_Panel", "ClearWindow")] GameObject clearWindowGameObject;
    [SceneInjection("UIRoot/InGameClearUI_Panel/ClearWindow/StageClear_Sprite")] UISprite stageSprite;
    [SceneInjection("UIRoot/InGameClearUI_Panel/ClearWindow/StageClearEffect_Sprite")] UISprite stageEffectSprite;
    [SceneInjection("UIRoot/InGameClearUI_Panel/ClearWindow/FirstClear_Heart_Objects")] GameObject firstClearHeartGameObjects;
    [SceneInjection("UIRoot/InGameClearUI_Panel/ClearWindow/Over_Friend_Objects")] GameObject overFriendGameObjects;
    [SceneInjection("UIRoot/InGameClearUI_Panel/ClearWindow/FriendRecord_Object")] GameObject friendRecordGameObject;
    [SceneInjection("UIRoot/InGameClearUI_Panel/ClearWindow/MyRecord_Object")] GameObject myRecordGameObject;
    [SceneInjection("UIRoot/InGameClearUI_Panel/ClearWindow/Stars")] GameObject starsGameObject;
    [SceneInjection("UIRoot/InGameClearUI_Panel/ClearWindow/Star1_Sprite")] TweenScale star1TS;
    [SceneInjection("UIRoot/InGameClearUI_Panel/ClearWindow/Star2_Sprite")] TweenScale star2TS;
    [SceneInjection("UIRoot/InGameClearUI_Panel/ClearWindow/Star3_Sprite")] TweenScale star3TS;
    [SceneInjection("UIRoot/InGameClearUI_Panel/ClearWindow/Friend_Texture")] UITexture friendPhotoTexture;
    [SceneInjection("UIRoot/InGameClearUI_Panel/ClearWindow/MyImage_Texture")] UITexture myPhotoTexture;
    [SceneInjection("UIRoot/InGameClearUI_Panel/ClearWindow/FriendNickname_Label")] UILabel friendNameLabel;
    [SceneInjection("UIRoot/InGameClearUI_Panel/ClearWindow/MyNickname_Label")] UILabel myNameLabel;
    [SceneInjection("UIRoot/InGameClearUI_Panel/ClearWindow/FriendRank_Label")] UILabel friendRankLabel;
    [SceneInjection("UIRoot/InGameClearUI_Panel/ClearWindow/MyRank_Label")] UILabel myRankLabel;
    [SceneInjection("UIRoot/InGameClearUI_Panel/ClearWindow/FriendTime_Label")] UILabel friendTimeLabel;
    [SceneInjection("UIRoot/InGameClearUI_Panel/ClearWindow/MyTime_Label")] UILabel myTimeLabel;
    [SceneInjection("UIRoot/InGameClearUI_Panel/ClearWindow/StageClear_Sprite")] TweenScale stageClearTS;
    [SceneInjection("UIRoot/InGameClearUI_Panel/ClearWindow/FriendRecord_Object")] TweenScale friendRecordTS;
    [SceneInjection("UIRoot/InGameClearUI_Panel/ClearWindow/FriendRecord_Object")] TweenPosition friendRecord_TP;
    [SceneInjection("UIRoot/InGameClearUI_Panel/ClearWindow/MyRecord_Object")] TweenScale myRecordTS;
    [SceneInjection("UIRoot/InGameClearUI_Panel/ClearWindow/MyRecord_Object")] TweenPosition myRecord_TP;
    [SceneInjection("UIRoot/InGameClearUI_Panel/ClearWindow/FirstClear_Heart_Objects")] TweenScale firstClearHeartTS;

    /// <summary>
    /// Set from the StageFinished message; isOverFriend is later replaced by the result of
    /// PrepareFriendAndMyRecords.
    /// </summary>
    bool isFirstClear;
    bool isOverFriend;
    /// <summary>
    /// Persons whose photos are shown, kept so Handler_Person_ProfileLoaded can match later profile
    /// messages; they are assigned only when the record block is filled.
    /// </summary>
    Person friend;
    Person me;
    /// <summary>
    /// Index i animates star i+1, so list order must match the star count in
    /// Model.StageInfo.achievedStar.
    /// </summary>
    List<TweenScale> starTweens_ = new List<TweenScale>(3);


    public override void OnRegistered()
    {
        base.OnRegistered();

        starTweens_.Add(star1TS);
        starTweens_.Add(star2TS);
        starTweens_.Add(star3TS);
    }

    [Handler("InGameClearUI")]
    void Handler_UIELayerManager_Enabled(UIELayerManager.Showed message)
    {
        // Only showing the layer starts the animation; hiding it does nothing here.
        if (message.isVisible)
        {
            StartClearUI();
        }
    }

    [Handler]
    void Handler_StageCleared(WaterTossController.StageFinished message)
    {
        if (message.clear)
        {
            // Both flags must be set before PrepareStartClearUI, because PrepareFriendAndMyRecords
            // reads isOverFriend as a gate before it is overwritten.
            isFirstClear = message.new_record;
            isOverFriend = message.new_badge;
            PrepareStartClearUI();
            UIELayerManager.SetVisible("InGameClearUI", true);
        }
    }

    [Handler]
    void Handler_StageCleanedUp(WaterTossController.StageCleanUp message)
    {
        ShowStageClearUI();
    }

    #region StartClearUI

    void PrepareStartClearUI()
    {
        PrepareMissionClear();
        PrepareStars();
        // Replaced by whether a slower friend was found, so the over-friend animation and heart
        // offset follow the record data and not the message flag alone.
        isOverFriend = PrepareFriendAndMyRecords();
        PrepareFirstClearHeart(isOverFriend);
    }

    void PrepareMissionClear()
    {
    }

    void PrepareStars()
    {
        star1TS.gameObject.SetActive(false);
        star2TS.gameObject.SetActive(false);
        star3TS.gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns true only when the player exists, the over-friend flag is set, the stage has friend
    /// records, and at least one friend took longer than the player's time. Photos start as NoImage
    /// and all record objects start hidden.
    /// </summary>
    bool PrepareFriendAndMyRecords()
    {
        Texture2D noImage = Repository.Find("NoImage") as Texture2D;
        friendPhotoTexture.mainTexture = noImage;
        myPhotoTexture.mainTexture = noImage;

        overFriendGameObjects.SetActive(false);
        friendRecordGameObject.SetActive(false);
        myRecordGameObject.SetActive(false);

        var stageNumber = Model.StageInfo.stageId;
        if (Model.UserInfo.MyMe == null || false == isOverFriend || false == Model.UserInfo.RecordsSet.ContainsKey(stageNumber))
            return false;

        // Exists friend records
        overFriendGameObjects.SetActive(true);

        var myTime = Model.StageInfo.overTime;
        var friends = Model.UserInfo.RecordsSet[stageNumber];
        var count = friends.Count;
        if (count <= 0)
            return false;

        // Friends with a longer time than the player are the ones overtaken.
        var candidate = friends.FindAll(f => myTime < f.time);

        var countOfOverFriends = candidate.Count;
        if (countOfOverFriends == 0)
            return false;

        candidate.Sort((a, b) => a.time.CompareTo(b.time));

        // Rank counts the faster friends plus the player. With 5 records of which 2 are slower,
        // rank is 5 - 2 + 1 = 4, and the overtaken friend is shown at 5.
        var rank = count - countOfOverFriends + 1;
        var giantKillingRank = rank + 1;

        // After the ascending sort, the first candidate is the overtaken friend whose time is
        // closest to the player's.
        var friendData = candidate[0];
        friend = Model.UserInfo.FindFriend(friendData.recordId);

        friendRankLabel.text = giantKillingRank.ToString();
        myRankLabel.text = rank.ToString();

        // Splits seconds into minutes and whole seconds, dropping fractions: 125.7 gives 2 and 5.
        var minute = (int)(friendData.time / 60);
        var second = (int)(friendData.time - minute * 60);
        friendTimeLabel.text = string.Format(TimeRecordFormat, minute, second);

        var minute2 = (int)(myTime / 60);
        var second2 = (int)(myTime - minute2 * 60);
        myTimeLabel.text = string.Format(TimeRecordFormat, minute2, second2);

        if (friend == null)
        {
            friendNameLabel.text = "Unknown";
        }
        else
        {
            friendNameLabel.text = friend.DisplayName;
        }

        myNameLabel.text = Model.UserInfo.MyMe.DisplayName;

        Vector3 elemetPos = friendRecordGameObject.transform.localPosition;
        elemetPos.y = OffsetYWhenTheRankUpAndOverFriend;
        friendRecordGameObject.transform.localPosition = elemetPos;

        if (friend != null)
        {
            var profileTexture = friend.GetProfileTexture();
            friendPhotoTexture.mainTexture = profileTexture;
        }

        // The player's own photo comes from the Person looked up by the player's id.
        me = Model.UserInfo.FindPerson(Model.UserInfo.MyMe.Id);
        var myProfileTexture = me.GetProfileTexture();
        myPhotoTexture.mainTexture = myProfileTexture;

        return true;
    }

    [Handler]
    public void Handler_Person_ProfileLoaded(Person.ProfileLoaded message)
    {
        // Reapplies the photo when a profile message arrives for the stored friend or player,
        // replacing NoImage or an earlier texture.
        if (friend == message.Profile)
        {
            friendPhotoTexture.mainTexture = friend.GetProfileTexture();
        }
        else if (me == message.Profile)
        {
            myPhotoTexture.mainTexture = me.GetProfileTexture();
        }
    }

    void PrepareFirstClearHeart(bool isOverFriend)
    {
        // The heart is always hidden here; ClearUI_FirstClear shows it later. It sits lower, at
        // -200, when the record block fills the space above it.
        firstClearHeartGameObjects.SetActive(false);

        var offsetHeart = firstClearHeartGameObjects.transform.localPosition;
        if (isOverFriend)
        {
            offsetHeart.y = OffsetYWithFirstClearHeart;
        }
        else
        {
            offsetHeart.y = OffsetYWithoutFirstClearHeart;
        }

        firstClearHeartGameObjects.transform.localPosition = offsetHeart;
    }

    IEnumerator PlayClearAnimation()
    {
        // Each step waits for the previous coroutine to finish before the next starts.
        yield return ClearUI_MissionClear();

        if (Model.StageInfo.type != SimulationType.Pinball)
            yield return ClearUI_ShowStarCoroutine();

        if (isOverFriend)
            yield return ClearUI_OverFriendCoroutine();

        if (isFirstClear)
            yield return ClearUI_FirstClear();
    }

    void StartClearUI()
    {
        Chore.Execute(PlayClearAnimation);
    }

    IEnumerator ClearUI_MissionClear()
    {
        // 스탬프
        stageClearTS.ResetToBeginning();
        stageClearTS.PlayForward();
        yield return 0;
    }

    /// <summary>
    /// Each star takes its tween duration plus 0.1 s: wait 0.1, start the scale tween, wait
    /// duration - 0.1, play the sound, then wait 0.1. With a 0.4 s tween, stars start 0.4, 0.9 and
    /// 1.4 s after entry, and each sound plays 0.1 s before its tween ends.
    /// </summary>
    IEnumerator ClearUI_ShowStarCoroutine()
    {
        // 별
        yield return WaitFor.Seconds(DelayStartStarTween);

        var acheiveStars = Model.StageInfo.achievedStar;
        // Shows achievedStar stars, indexing starTweens_ from 0.
        for (var i = 0; i < acheiveStars; ++i)
        {
            yield return WaitFor.Seconds(DelayStarSound);
            starTweens_[i].gameObject.SetActive(true);
            starTweens_[i].ResetToBeginning();
            starTweens_[i].PlayForward();
            yield return WaitFor.Seconds(starTweens_[i].duration - DelayStarSound);
            MasterAudio.PlaySound("Stage_Star");
            yield return WaitFor.Seconds(DelayStarSound);
        }

        yield return 0;
    }

    IEnumerator ClearUI_OverFriendCoroutine()
    {
        // 순위
        friendRecordGameObject.SetActive(true);
        // The friend record scales in over 0.5 s. Then the player's record scales in while the
        // friend record moves, so the two swap places.
        friendRecordTS.ResetToBeginning();
        friendRecordTS.PlayForward();
        yield return WaitFor.Seconds(0.5F);

        // 기록
        myRecordGameObject.SetActive(true);
        friendRecord_TP.ResetToBeginning();
        friendRecord_TP.PlayForward();
        myRecordTS.ResetToBeginning();
        myRecordTS.PlayForward();
        yield return WaitFor.Seconds(0.5F);
    }

    IEnumerator ClearUI_FirstClear()
    {
        // 초클 하트
        firstClearHeartGameObjects.SetActive(true);
        firstClearHeartTS.ResetToBeginning();
        firstClearHeartTS.PlayForward();
        yield return 0;
    }

    void ShowStageClearUI()
    {
        // Pinball stages use their own clear layer; the in-game layer is hidden after either one
        // is shown.
        if (Model.StageInfo.type == SimulationType.Pinball)
            UIELayerManager.SetVisible("PinballClearUI", true);
        else
            UIELayerManager.SetVisible("StageClearUI", true);

        UIELayerManager.SetVisible("InGameClearUI", false);
    }
    #endregion
}
