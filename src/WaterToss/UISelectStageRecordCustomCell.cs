/*
 * One row of a stage's record list, showing score, play time, player name and profile image.
 * Assigning a record resolves its player: the local user for the player's own id, otherwise a
 * lookup that may find nobody. When no player is found, the name is blank and no image loads,
 * because IsReadyLoadImage requires a person.
 */
namespace WaterToss
{
    using UnityEngine;

    public class UISelectStageRecordCustomCell : UIImageBaseCustomCell
    {
        public UILabel lblScore;
        public UILabel lblPlayTime;
        public UILabel lblPlayerName;
        public UISprite bottomSpriteLine;
        public bool IsRank;

        private StageConciseRecord stageConciseRecord;
        private Person person;

        public StageConciseRecord StageConciseRecord
        {
            get
            {
                return stageConciseRecord;
            }

            set
            {
                this.stageConciseRecord = value;

                // The player's own record uses MyMe directly, not a lookup among known people.
                if (this.stageConciseRecord.recordId == Model.UserInfo.MyId)
                    this.person = Model.UserInfo.MyMe;
                else
                    this.person = Model.UserInfo.FindPerson(this.stageConciseRecord.recordId);

                // time is in seconds. For 125.7, minutes is 2 and seconds is (int)(125.7 - 120) =
                // 5, shown as "02:05". Times of 100 minutes or more show three minute digits.
                int minutes = (int) (this.stageConciseRecord.time / 60);
                int seconds = (int) (this.stageConciseRecord.time - minutes * 60);

                this.lblPlayTime.text = string.Format("{0:00}:{1:00}", minutes, seconds);


                if (this.person != null)
                {
                    this.lblPlayerName.text = this.person.DisplayName;
                }
                else
                {
                    this.lblPlayerName.text = string.Empty;
                }
            }
        }

        public int Score
        {
            set
            {
                this.lblScore.text = value.ToString();
                // The underline is as wide as the rendered score plus 20. A label 80 wide gives a
                // line of 100. The label's size is read after its text has been set.
                this.bottomSpriteLine.width = (int) this.lblScore.localSize.x + 20;
            }
        }

        public override void UpdateInClipArea()
        {
            base.UpdateInClipArea();
            DownloadImage();
        }

        protected override void StartLoadImage()
        {
            // Dereferences person directly, so this must only run after IsReadyLoadImage has
            // passed.
            var profileTexture = this.person.GetProfileTexture();
            if (profileTexture != null)
            {
                this.SetTextureForce(profileTexture);
                return;
            }

            base.StartLoadImage();
        }

        protected override bool IsReadyLoadImage()
        {
            if (false == base.IsReadyLoadImage()) 
                return false;

            if (this.person == null)
                return false;

            return true;
        }
    }
}
