/*
 * Shows an introduction window. Registration queues an Opened message, whose handler shows the
 * IntroduceUI layer and pops the window in. The OK button pops the window out, then hides the
 * layer and dispatches Closed. Once the layer reports it is hidden, the parent object is
 * destroyed.
 */
using Melvezo;
using UnityEngine;

public class IntroduceUIController : Module
{
    public class Opened : MessageBase { }

    [SceneInjection("UIRoot", "IntroduceUI_Panel", "ParentObject")]
    GameObject parentObject;
    [SceneInjection("UIRoot", "IntroduceUI_Panel", "Introduce_Window")]
    GameObject window;

    public override void OnRegistered()
    {
        IdleMessageController.Enqueue(new Opened());
    }

    [Handler]
    void Handler_Opened(Opened message)
    {
        UIELayerManager.SetVisible("IntroduceUI", true);
        BeginPanelInnerTween();
    }

    [Handler("IntroduceUI")]
    void Handler_IntroduceUI_Layer_Enabled(UIELayerManager.Showed message)
    {
        if (false == message.isVisible)
        {
            Object.Destroy(parentObject);
        }
    }

    [Handler("IntroduceUI_Panel/Ok_Button")]
    void Handler_IntroduceUIController_OkButton(UIEEventDispatcher.Clicked message)
    {
        BeginPanelOuterTween();
    }

    void BeginPanelInnerTween()
    {
        MasterAudio.PlaySound("Notice");
        // InputBlock is turned on for the tween and off by the finish callback, which the true
        // flag in EventDelegate.Add makes one-shot, so taps cannot interrupt the tween.
        UIELayerManager.SetVisible("InputBlock", true);

        var ts = TweenMaker.PopInner(window, 0.5F);

        EventDelegate.Add(ts.onFinished, OnFinishPanelInnerTween, true);
    }

    void OnFinishPanelInnerTween()
    {
        UIELayerManager.SetVisible("InputBlock", false);
    }

    void BeginPanelOuterTween()
    {
        UIELayerManager.SetVisible("InputBlock", true);

        var ts = TweenMaker.PopOuter(window, 0.15F);

        EventDelegate.Add(ts.onFinished, OnFinishPanelOuterTween, true);
    }

    void OnFinishPanelOuterTween()
    {
        UIELayerManager.SetVisible("InputBlock", false);
        UIELayerManager.SetVisible("IntroduceUI", false);

        GameSystem.Dispatch(new Closed());
    }

    public class Closed : MessageBase { }

}
