/*
 * Shows a friend's profile picture as a tk2d sprite on the map. Assigning Person releases any
 * earlier downloaded texture and shows the default texture first. It then switches to the person's
 * profile texture when one is available. UpdateLoadedImage lets outside code supply a texture, and
 * SetTexture resizes the sprite so any texture spans the same width.
 */
using UnityEngine;

public class UIMapFriendInfoObject : MonoBehaviour
{
    public tk2dSpriteFromTexture spriteTexture;
    public Texture2D defaultTexture;
    private Person m_Person;
    private Texture2D m_DownloadTexture;
    private Transform m_CachedTransform;
    /// <summary>
    /// Target width in sprite units that SetTexture scales each texture to.
    /// </summary>
    private float m_IconSize = 128;
    public Person Person
    {
        get
        {
            return m_Person;
        }
        set
        {
            this.m_Person = value;

            // 사진을 다운받고 있거나, 공개되어 있으면 기본 텍스쳐 나오게 하기.
            DestroyDownloadTexture();
            // The default is set before trying the profile, so a person without a profile texture
            // still shows an image.
            SetTexture(this.defaultTexture);

            if (IsReadyLoadImage())
                DownloadImage();
        }
    }
    public Transform cachedTransform
    {
        get
        {
            if (m_CachedTransform == null)
            {
                m_CachedTransform = this.transform;
            }
            return m_CachedTransform;
        }
    }
    public void UpdateLoadedImage(Texture2D texture)
    {
        // Kept so that DestroyDownloadTexture clears it on the next Person change or on destroy.
        this.m_DownloadTexture = texture;

        SetTexture(this.m_DownloadTexture);
    }

    void OnDestroy()
    {
        DestroyDownloadTexture();
    }
    private void DestroyDownloadTexture()
    {
        // 다운로드 받은 텍스쳐가 있으면 Clear 해주기.
        if (this.m_DownloadTexture != null)
        {
            spriteTexture.Clear();
            this.m_DownloadTexture = null;
        }
    }

    /// <summary>
    /// When the person has no profile texture, nothing changes and the default set by the Person
    /// setter remains.
    /// </summary>
    private void DownloadImage()
    {
        // 사용자 정보에서 받아온 텍스처가 없으면 기본 텍스처를 사용한다
        var profileTexture = this.m_Person.GetProfileTexture();
        if (profileTexture != null)
        { 
            SetTexture(profileTexture);
            return;
        }
    }

    private void SetTexture(Texture texture)
    {
        spriteTexture.Clear();
        spriteTexture.texture = texture;
        // Scale is icon size divided by texture width. A 256-pixel texture gets 128 / 256 = 0.5;
        // only scale.x is changed.
        float scale = m_IconSize / (float)texture.width;
        spriteTexture.scale.x = scale;
        spriteTexture.ForceBuild();
    }

    private bool IsReadyLoadImage()
    {
        if (this.m_Person == null)
            return false;

        return true;
    }
}
