/*
 * Base behaviours for scroll-list rows: a hook called when a row enters the clip area, and an
 * image row that loads a profile texture once. DownloadImage starts a load only when
 * IsReadyLoadImage allows it. UpdateLoadedImage or SetTextureForce then hides the loading
 * indicator and shows the texture.
 */
using UnityEngine;

namespace WaterToss {
    public class UIBaseCustomCell : MonoBehaviour
    {
        public UIBaseCustomCell() {
        }
        /// <summary>
        /// Clip Area 범위 안에 들어왔을때 이미지 다운
        /// </summary>
        public virtual void UpdateInClipArea() {
            
        }
    }

    public class UIImageBaseCustomCell : UIBaseCustomCell {

        public UITexture profileImage;
        public GameObject loadingIndicator;
    
        protected bool LoadingImage = false;
        protected UnityEngine.Texture2D loadedTexture;
        public UnityEngine.Color defaultColor = UnityEngine.Color.white;

        public UIImageBaseCustomCell()
        {
        }

        protected virtual void Awake()
        {
            profileImage.color = defaultColor;
        }

        protected virtual void DownloadImage()
        {
            if (IsReadyLoadImage())
            {
                StartLoadImage();
            }
        }

        protected virtual bool IsReadyLoadImage()
        {
            // No new load starts while one is flagged or once a texture is held; a null texture
            // passed to UpdateLoadedImage allows loading again.
            if (LoadingImage)
            {
                return false;
            }

            if (loadedTexture != null)
            {
                return false;
            }
         
            return true;
        }

        protected virtual void StartLoadImage()
        {
            LoadingImage = true;
            loadingIndicator.SetActive(true);
        }

        protected virtual void OnDestroy()
        {
            if (loadedTexture != null)
            {
                loadedTexture = null;
            }
        }

        /// <summary>
        /// Unlike UpdateLoadedImage, it leaves loadedTexture unchanged, so this texture does not
        /// stop IsReadyLoadImage from returning true.
        /// </summary>
        protected void SetTextureForce(Texture2D i_profileTexture) {
            loadingIndicator.SetActive(false);

            profileImage.mainTexture = i_profileTexture;
            profileImage.color = Color.white;
            profileImage.gameObject.SetActive(true);
        }

        public void UpdateLoadedImage(Texture2D texture)
        {
            loadingIndicator.SetActive(false);

            loadedTexture = texture;
            profileImage.mainTexture = loadedTexture;
            profileImage.color = Color.white;
            profileImage.gameObject.SetActive(true);
        }
   
    }
}
