/*
 * Shows one mail in the mailbox list with a title, message, item icon, selection toggle and the
 * sender's profile picture. One of three setters fills the cell for a heart mail, a message mail
 * with rewards, or a permit request mail; each stores the mail and chooses an icon through
 * ChangeItemImage. The profile image starts loading when the cell enters the clip area.
 * StartLoadImage uses the sender's stored profile texture when present, falls back to the base
 * loader otherwise, and shows the NoImage texture when there is no sender.
 */
using System;
using System.Text;
using UnityEngine;

namespace WaterToss
{
    public class UITicketListCustomCell : UIImageBaseCustomCell
    {
        public UILabel Title_Label;
        public UILabel Message_Label;

        public UIToggle Toggle_Toggle;

        public UISprite Item_Sprite;
        public UISprite SeperateLine_Sprite;

        /// <summary>
        /// Set by each setter; RefPerson and StartLoadImage read mail.sender, so mail must be set
        /// before the image loads.
        /// </summary>
        public Mail mail = null;
        public Person RefPerson
        {
            get
            {
                return mail.sender;
            }
        }

        public bool ToggleState
        {
            get
            {
                return this.Toggle_Toggle.value;
            }
            set
            {
                this.Toggle_Toggle.value = value;
            }
        }


        private void Start()
        {
            // Resets the fade tween on the toggle's check sprite to its start so a new cell does
            // not begin partway through it.
            TweenAlpha tweenAlpha = this.Toggle_Toggle.activeSprite.GetComponent<TweenAlpha>();
            if (tweenAlpha != null)
            {
                tweenAlpha.ResetToBeginning();
            }
        }

     

        public override void UpdateInClipArea()
        {
            base.UpdateInClipArea();

            // 이미지 로드
            DownloadImage();
        }

        public void ShowSeperateCellLine(bool state)
        {
            SeperateLine_Sprite.gameObject.SetActive(state);
        }

        public void SetHeartMail(Mail mailData)
        {
            mail = mailData;
            // With no mail or no sender both labels are blanked, but the heart icon is still set.
            if (mail == null || mail.sender == null)
            {
                Title_Label.text = string.Empty;
                Message_Label.text = string.Empty;
            }
            else
            {
                // This id gets its own title and message, built from a localized string
                // instead of a nickname.
                if (mail.sender.Id == "321654987")
                {
                    string str = Model.Localization.Format(0x161300);
                    Title_Label.text = Model.Localization.Format(0x54205A81,str);
                    Message_Label.text = Model.Localization.Format(0xB496495A,str);
                }
                else if (Model.UserInfo.OtherPersons.ContainsKey(mail.sender.Id) == false)
                {
                    Title_Label.text = Model.Localization.Format(0xF72DA9D0, mail.sender.DisplayName);
                    Message_Label.text = Model.Localization.Format(0x4FBA312C,mail.sender.DisplayName);
                }
                else
                {
                    Title_Label.text = Model.Localization.Format(0x54205A81, mail.sender.DisplayName);
                    Message_Label.text = Model.Localization.Format(0xB496495A, mail.sender.DisplayName);
                }
            }

            ChangeItemImage("Icon_Heart");
        }

        public void SetMessageMail(MessageMail mailData)
        {
            mail = mailData;

            Title_Label.text = mailData.title;
            Message_Label.text = mailData.text;

            // Reward text is added on a new line only when at least one reward is positive; the
            // count also picks the icon sprite.
            int giftTypeCount = GetGiftTypeCount(mailData);
            if (giftTypeCount > 0)
            {
                Message_Label.text += "\n" + GetGiftString(mailData);
            }

            string spriteName = Model.ResInfo.GetSpriteName(giftTypeCount, mailData);
            ChangeItemImage(spriteName);
        }

        public void SetPermitRequestMail(PermitRequestMail mailData, MapController.Stage tStageData, int tClearedStageNumber)
        {
            mail = mailData;
            Title_Label.text = Model.Localization.Format(0x9F87874E);

            string stageName = null;
            // Example: no stage data and tClearedStageNumber 12 give the localized word followed
            // by " 12"; with stage data the city name is used, or the country name when the city
            // name is empty.
            if (tStageData == null)
            {
                stageName = string.Format("{0} {1}", Model.Localization.Format(0xC49C5542), tClearedStageNumber);
                   
            }
            else if(string.IsNullOrEmpty(tStageData.City.name) == false)
            {
                stageName = tStageData.City.name;
            }
            else
            {
                stageName = tStageData.City.countryName;
            }

            // mail was just set to mailData, so this checks the passed mail and its sender.
            if (mail == null || mail.sender == null)
            {
                Message_Label.text = string.Empty;
            }
            else
            {

                Message_Label.text = Model.Localization.Format(0x39BB4838, new System.Object[] { mail.sender.DisplayName, stageName });


            }
            ChangeItemImage("ticket");
        }

        protected override void StartLoadImage()
        {
            // A null sender ends here without starting a download.
            if (RefPerson == null)
            {
                SetTextureForce(Melvezo.Repository.Find<Texture2D>("NoImage"));
                return;
            }

            // 클래스를 통해 콜렉션에 저장된 텍스쳐 가져오기
            Texture2D tTex = RefPerson.GetProfileTexture();
            // 텍스쳐가 있는가?
            if (tTex != null)
            {
                SetTextureForce(tTex);
            }
            else // 텍스쳐가 없으면 일반 텍스쳐로드 시작
            {
                base.StartLoadImage();
            }
        }

        protected override bool IsReadyLoadImage()
        {
            // Adds no condition to the base check; the result is the same as
            // base.IsReadyLoadImage.
            if (!base.IsReadyLoadImage())
            {
                return false;
            }
            return true;
        }

        // 메시지에 추가된 보상 종류 갯수 0~7
        private int GetGiftTypeCount(MessageMail data)
        {
            // Counts kinds of reward with a positive amount, not amounts: cash 100 and gold 5 give
            // 2.
            int count = 0;
            if (data.cash > 0)
            {
                count++;
            }
            if (data.mileage > 0)
            {
                count++;
            }
            if (data.magnet > 0)
            {
                count++;
            }
            if (data.vortex > 0)
            {
                count++;
            }
            if (data.clock > 0)
            {
                count++;
            }
            if (data.gold > 0)
            {
                count++;
            }
            if (data.bstaff > 0)
            {
                count++;
            }
            return count;
        }

        private string GetGiftString(MessageMail data)
        {
            StringBuilder sb = new StringBuilder();

            // works counts the rewards appended so far and picks the separator before the next
            // one.
            int works = 0;
            if (data.cash > 0)
            {
                // Every reward uses the same format key with a label and an amount, in the fixed
                // order cash, mileage, magnet, vortex, clock, gold, bstaff.
                sb.Append(Model.Localization.Format(0xCB19856E, Model.Localization.Format(0x17A2A9), data.cash));
                works++;
            }

            if (data.mileage> 0)
            {
                sb.Append(GetSeperator(works));
                sb.Append(Model.Localization.Format(0xCB19856E, Model.Localization.Format(0x9DD4C5C6), data.mileage));
                works++;
            }

            if (data.magnet > 0)
            {
                sb.Append(GetSeperator(works));
                sb.Append(Model.Localization.Format(0xCB19856E, Model.Data.magnet.name, data.magnet));
                works++;
            }

            if (data.vortex > 0)
            {
                sb.Append(GetSeperator(works));
                sb.Append(Model.Localization.Format(0xCB19856E, Model.Data.vortex.name, data.vortex));
                works++;
            }

            if (data.clock > 0)
            {
                sb.Append(GetSeperator(works));
                sb.Append(Model.Localization.Format(0xCB19856E, Model.Data.timeBonus.name, data.clock)); 
                works++;
            }
            
            if(data.gold > 0)
            {
                sb.Append(GetSeperator(works));
                sb.Append(Model.Localization.Format(0xCB19856E, Model.Data.pointBonus.name, data.gold));
                works++;
            }
            if(data.bstaff > 0)
            {
                sb.Append(GetSeperator(works));
                sb.Append(Model.Localization.Format(0xCB19856E, Model.Data.blueStaff.name, data.bstaff));
                works++;
            }
            return sb.ToString();
        }

        private string GetSeperator(int works)
        {
            // Example: rewards A, B and C give "A, B,\nC": B follows ", " and C follows ",\n", so
            // each line holds two rewards.
            if (works == 0)
            {
                return string.Empty;
            }
            else if (works % 2 == 0)
            {
                return ",\n";
            }
            else
            {
                return ", ";
            }
        }

        private void ChangeItemImage(string spriteName)
        {
            // A name the atlas lacks falls back to the "null" sprite name.
            if (Item_Sprite.atlas.GetSprite(spriteName) == null)
            {
                Item_Sprite.spriteName = "null";
            }
            else
            {
                Item_Sprite.spriteName = spriteName;
            }
        }

    }
}
