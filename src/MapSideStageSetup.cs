using UnityEngine;

/// <summary>
/// A setup component of the stage on the map.
/// </summary>
public class MapSideStageSetup : MonoBehaviour
{
    public enum PathKind {
        DoNotNeedTicket,
        NeedTicket,
    }

    /// <summary>
    /// This cache is static, so it is shared by every instance. Reading StageSetup refreshes
    /// it when it does not belong to the reading instance's parent.
    /// </summary>
    public static MapStageSetup stageSetup;

    public Vector3 PathPositionOffset = Vector3.zero;

    public int Number;

    private GameObject _pathContainer = null;

    public Vector3 PathTipRotation
    {
        get { return new Vector3(0, -0.0125f, 0); }
    }

    public MapStageSetup StageSetup
    {
        get
        {
            if (stageSetup == null || stageSetup.transform != this.gameObject.transform.parent)
            {
                // This looks up a MapStageSetup on the parent, so the component must sit under a
                // stage object.
                stageSetup = this.gameObject.transform.parent.GetComponent<MapStageSetup>();
            }
            return stageSetup;
        }
    }

    public GameObject PathContainer
    {
        get { return _pathContainer; }
    }

    /// <summary>
    /// 지정한 오브젝트 이름을 찾으면 해당 게임 오브젝트를 리턴하라. (깊이 있는 계층 오브젝트를 찾기 위한 처리임.)
    /// </summary>
    /// <param name="obj">조사 대상, 만약 지정한 오브젝트를 찾지 못하면 널을 리턴함.</param>
    /// <param name="name">찾으려는 게임 오브젝트 이름.</param>
    /// <returns>지정된 포인트의 게임 오브젝트를 리턴.</returns>
    private GameObject SearchChildByName(GameObject obj, string name)
    {
        // This is an exact name match, searched depth-first with the object itself checked first.
        if( obj.name == name )
        {
            return obj;
        }

        Transform trans = obj.transform;
        for( int i = 0; i < trans.childCount; ++i )
        {
            Transform child = trans.GetChild(i);
            GameObject result = SearchChildByName(child.gameObject, name);
            if( result != null )
            {
                return result;
            }
        }
        return null;
    }

    /// <summary>
    /// 경로(Path) 에셋을 연결한다.
    /// </summary>
    private void UpdatePathToNextStage()
    {
        if (this.gameObject == null)
        {
            return;
        }

        if (this.gameObject.transform == null)
        {
            return;
        }

        if (this.gameObject.transform.parent == null)
        {
            return;
        }

        // The first call caches the "Path" child before it is used below.
        if (_pathContainer == null)
        {
            _pathContainer = SearchChildByName(this.gameObject, "Path");
        }

        if (_pathContainer == null)
        {
            return;
        }

        // In a built player the path child is hidden, while in the editor it stays visible.
        if (!Application.isEditor && Application.isPlaying)
        {
            _pathContainer.SetActive(false);
            return;
        }
    }

    // Use this for initialization
    void Start()
    {
    }

    public void UpdateInfo()
    {
        UpdatePathToNextStage();
    }
}
