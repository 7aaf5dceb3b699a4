/*
 * One row in a friend list, showing the player's name, a cancel/invite button and a separator
 * line. The profile picture loads when the row enters the clip area: the person's cached texture
 * is used if there is one, otherwise the base loader runs. Loading is blocked until a person is
 * assigned.
 */
namespace WaterToss
{
    using UnityEngine;

    public class UIFriendListCustomCell : UIImageBaseCustomCell
    {
        public UILabel lblPlayerName;
        public UIButton btnCancelOrInvite;
        public GameObject sperateCellLine;
        public UILabel lblChatWarningPlayer;

        private const int CancelOrInviteButtonVisibleCount = 3;

        private Person m_Person;
        public Person Person
        {
            get
            {
                return m_Person;
            }

            set
            {
                m_Person = value;

                // A null person leaves the previous name on the label.
                if (m_Person == null)
                    return;

                lblPlayerName.text = m_Person.DisplayName;
            }
        }

        public override void UpdateInClipArea()
        {
            base.UpdateInClipArea();

            DownloadImage();
        }

        public void ShowSeperateCellLine(bool visible)
        {
            this.sperateCellLine.SetActive(visible);
        }

        /// <summary>
        /// The cached profile texture is applied directly. The base loader runs only when it is
        /// missing.
        /// </summary>
        protected override void StartLoadImage()
        {
            var profileTexture = this.m_Person.GetProfileTexture();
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

            if (this.m_Person == null)
                return false;

            return true;
        }
    }
}
