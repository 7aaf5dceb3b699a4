/*
 * Spins its transform around the local z axis every frame, at m_attackSpeed full turns per second,
 * in the opposite direction when m_bReverse is set.
 */
using UnityEngine;


public class RotateObject : MonoBehaviour
{
    /// <summary>
    /// Measured in full turns per second.
    /// </summary>
    public	float	m_attackSpeed = 4.0f / 6.0f;
    public  bool    m_bReverse = false;

    private GameObject m_gameObject = null;
    /// <summary>
    /// Awake fills both caches; these getters also fill them on demand if they are read earlier.
    /// </summary>
    public GameObject cachedGameObject
    {
        get
        {
            if (m_gameObject == null)
            {
                m_gameObject = this.gameObject;
            }

            return m_gameObject;
        }
    }

    private Transform m_transform = null;
    public Transform cachedTransform
    {
        get
        {
            if (m_transform == null)
            {
                m_transform = this.transform;
            }

            return m_transform;
        }
    }

    void Awake()
    {
        m_gameObject = this.gameObject;
        m_transform = this.transform;
    }

	void	OnEnable()
    {

    }

    void OnDisable()
    {

    }

	void	Update()
	{
        // For example, the default 4/6 turn per second gives 240 degrees per second, or about 4
        // degrees per frame at 60 frames per second.
        float rot = Time.deltaTime * 360f * m_attackSpeed;
        if (m_bReverse == true)
            rot = rot * (-1f);

        cachedTransform.Rotate(0, 0, rot);
    }
}
