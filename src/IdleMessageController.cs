/*
 * Holds queued messages and releases them one at a time while the map layer is shown and no
 * blocking UI is up. Callers use the static Enqueue, which dispatches a RequestEnqueue that
 * Handler_Enqueue appends to a first-in, first-out queue. While the map is visible, Update starts
 * a polling coroutine whenever none is running. After a one-second wait, the coroutine releases at
 * most one queued message per frame whenever CanProcessIdleMessages passes. When processing is
 * allowed and the queue is empty, an Idle message is dispatched every frame instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class IdleMessageController : Melvezo.Module
{
    /// <summary>
    /// Waited once at the start of each coroutine cycle, not between dispatches; later loop
    /// iterations wait one frame each.
    /// </summary>
    const float Interval = 1f; // 1회 checker 실행 간격.

    MapController m_mapController = null;
    /// <summary>
    /// The lookup is cached once found; while it returns null, it is retried on every access.
    /// </summary>
    private MapController mapController
    {
        get
        {
            if (m_mapController == null)
            {
                m_mapController = Melvezo.GameSystem.FindModule<MapController>();
            }
            return m_mapController;
        }
    }

    GameObject m_topLayer = null;       // uielayer Popup (가장 높은 레이어)
    bool bInProcess = false;            // 코루틴 처리 상태.
    /// <summary>
    /// Incremented whenever a coroutine starts; a running coroutine compares it with its own index
    /// and exits when they differ.
    /// </summary>
    int iCycleIndex = 0;                // 코루틴 순번 확인용.

    bool m_bOpenedMap = false;
    public bool bOpenedMap
    {
        get
        {
            return m_bOpenedMap;
        }
        private set
        {
            m_bOpenedMap = value;
        }
    }

    Queue<RequestEnqueue> listRequest = new Queue<RequestEnqueue>();
    /// <summary>
    /// A single Idle instance is reused for every Idle dispatch.
    /// </summary>
    Idle msg = new Idle();

    public override void OnRegistered()
    {

    }

    public override void Update()
    {
        if (bOpenedMap)
        {
            UpdateIdleMessages();
        }
        
    }

    [Melvezo.Handler("Map")]
    public void Handler_Map_UIELayerManager_Showed(Melvezo.UIELayerManager.Showed msg)
    {
        // Hiding the layer stops Update from starting new cycles, and the running coroutine ends
        // at its next exit check.
        bOpenedMap = msg.isVisible;
    }

    [Melvezo.Handler]
    public void Handler_Enqueue(RequestEnqueue msg)
    {
        EnqueueIdleMessage(msg);
    }

    /// <summary>
    /// The message goes through the dispatch system, so it reaches the queue only via
    /// Handler_Enqueue; sender and context are passed to Dispatch, not stored on the request.
    /// </summary>
    public static void Enqueue(Melvezo.MessageBase msg, object sender = null, 
        object dispatchContext = null)
    {
        Melvezo.GameSystem.Dispatch(new RequestEnqueue{ message = msg }, sender, 
            dispatchContext);
    }

    private void EnqueueIdleMessage(RequestEnqueue msg)
    {
        // Requests with no payload are dropped, so the coroutine never dispatches a null message.
        if (msg == null || msg.message == null)
        {
            return;
        }

        listRequest.Enqueue(msg);
    }

    private bool CanProcessIdleMessages()
    {
        // The map's node selection: a stage picked on the map, its select panel open. (The map's stage
        // lock is no such state: a first clear holds it until the vehicle, moved from an idle message, starts.)
        if (mapController != null && (Melvezo.UIELayerManager.GetVisible("SelectStageUI") || Melvezo.UIELayerManager.GetVisible("SelectPinballUI")))
        {
            return false;
        }

        if (Melvezo.UIELayerManager.GetVisible("Nana") == true)
        {
            return false;
        }

        // If the Popup layer is never found, the layer scan below is skipped and processing is
        // allowed.
        if (m_topLayer == null)
        {
            m_topLayer = Melvezo.UIELayerManager.FindGameObject("Popup");
        }

        if (m_topLayer != null)
        {
            int order = m_topLayer.GetComponent<Melvezo.UIELayer>().hierarchyOrder;
            foreach(var item in Melvezo.UIELayerManager.instance.layerQueue)
            {
                if (item.gameObject.activeSelf == false)
                {
                    continue;
                }

                // Any active layer at or above Popup's order blocks processing, including Popup
                // itself. For example, with Popup at order 10, an active layer at 12 blocks and
                // one at 5 is ignored.
                if (item.hierarchyOrder < order)
                {
                    continue;
                }

                // The map itself and transition layers never block.
                if (item.name == "Map" || item.name.Contains("Transition"))
                {
                    continue;
                }

                if (item.gameObject.activeSelf == true)
                {
                    return false;
                }
            }
        }

        return true;
    }

    private void UpdateIdleMessages()
    {
        // This flag is cleared only by the coroutine on exit, so at most one coroutine runs per
        // cycle.
        if (bInProcess == false)
        {
            iCycleIndex = iCycleIndex + 1;
            bInProcess = true;
            componentProc.StartCoroutine(Coroutine_ProcessIdleMessages(iCycleIndex));
        }

        if (CanProcessIdleMessages() == true)
        {
            // This runs every frame, independent of the coroutine's initial one-second wait.
            if (listRequest.Count == 0)
            {
                Melvezo.GameSystem.Dispatch(msg, null, null);
            }
        }
    }

    private System.Collections.IEnumerator Coroutine_ProcessIdleMessages(int index)
    {
        yield return new WaitForSeconds(Interval);

        while (true)
        {
            if (CanProcessIdleMessages() == true)
            {
                if (0 < listRequest.Count)
                {
                    // At most one request is released per frame, in arrival order.
                    var req = listRequest.Dequeue();
                    Melvezo.GameSystem.Dispatch(req.message, req.Subject, req.Property);
                }
            }

            // Checked after the dispatch attempt, so the pass that finds the map closed can still
            // release one request. Queued requests survive until the next open.
            if (bOpenedMap == false || iCycleIndex != index)
            {
                bInProcess = false;
                break;
            }
            else
            {
                yield return null;
            }
        }
    }

    public class RequestEnqueue : Melvezo.MessageBase
    {
        public Melvezo.MessageBase message;
    }

    public class Idle : Melvezo.MessageBase
    {

    }
}
