/*
 * Sets up a ticket-point marker under a stage on the map. On Start it picks one of three sprite
 * names from the passed-ticket dictionary and the next stage, then looks for a descendant named
 * "Path2" and hides it in a built player at runtime. StageNumber comes from the parent's
 * MapStageSetup, or is −1 without one. MapVehicle reads the in and out tangent fields when it
 * builds a path through this point.
 */
using UnityEngine;

public class MapTicketPointSetup : MonoBehaviour
{
    /// <summary>
    /// Cached once SearchChildByName finds it; exposed through PathToNextStageLocator.
    /// </summary>
    private GameObject ticketPointPathLocater;
    public Vector3 OutTangent = Vector3.zero;
    public Vector3 InTangent = Vector3.zero;

    // 부모의 스테이지 번호
    public int StageNumber
    {
        get
        {
            if (gameObject.transform.parent != null)
            {
                MapStageSetup p = gameObject.transform.parent.GetComponent<MapStageSetup>();

                if (null != p)
                    return p.Number;
            }

            return -1;
        }
    }

    public GameObject PathToNextStageLocator
    {
        get
        {
            return ticketPointPathLocater;
        }
    }

    public Vector3 PathToNextStageLocation
    {
        get
        {
            // A constant that depends neither on the locator nor on this object's transform.
            return new Vector3(0, -0.0125f, 0);
        }
    }

    // 우선 주어진 GameObject에서 이름으로 검색하고, 그 아래 모든 자식들에서 검색
    private GameObject SearchChildByName(GameObject go, string name)
    {
        // Depth-first in child index order, so a match deep inside an earlier child wins over a
        // later direct child.
        if (go.name == name)
        {
            return go;
        }

        Transform curTransform = go.transform;
        for (int i = 0; i < curTransform.childCount; ++i)
        {
            Transform currChild = curTransform.GetChild(i);

            GameObject g = SearchChildByName(currChild.gameObject, name);

            if (g != null)
            {
                return g;
            }
        }

        return null;
    }

    void Start()
    {
        UpdateSprite(false);
        UpdatePathToNextStage();
    }


    public void UpdateSprite(bool isTouchDown)
    {
        tk2dSprite stageSprite = gameObject.GetComponent<tk2dSprite>();
        stageSprite.SetSprite(stageSprite.GetSpriteIdByName(FindSpriteName(isTouchDown)));
    }

    public string FindSpriteName(bool isTouchDown)
    {
        // Disabled if this stage's ticket was already passed or the point is more than one stage
        // behind; e.g. stage 3 with NextStage 5 gives 4 < 5, disabled, while NextStage 4 leaves it
        // enabled.
        bool invalid = WaterToss.Model.GameInfo.DictReadyonlyPassedTicket.ContainsKey(StageNumber);
        invalid = invalid || ((StageNumber + 1) < WaterToss.Model.GameInfo.NextStage);
        if (invalid)
        {
            return "TicketStageButton2_Disabled";
        }
        else
        {
            // The touch look applies only to enabled points.
            if (isTouchDown)
            {
                return "TicketStageButton2_Touch";
            }
            else
            {
                return "TicketStageButton2";
            }
        }
    }

    public void UpdatePathToNextStage()
    {
        if (null == gameObject)
        {
            return;
        }

        if (null == gameObject.transform)
        {
            return;
        }

        if (null == gameObject.transform.parent)
        {
            return;
        }

        // Searched again on each call until found.
        if (ticketPointPathLocater == null)
        {
            ticketPointPathLocater = SearchChildByName(gameObject, "Path2");
        }

        if (null == ticketPointPathLocater)
        {
            return;
        }

        // In the editor, and in a player when not playing, the locator stays visible.
        if (Application.isEditor == false &&
            Application.isPlaying == true)
        {
            ticketPointPathLocater.SetActive(false);
            return;
        }
    }
}
