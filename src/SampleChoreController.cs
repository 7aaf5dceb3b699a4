using UnityEngine;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// Chore(작업) 클래스 사용법 예제
/// </summary>
public class SampleChoreController : Melvezo.Module {
    //-------------------------------------------------------------------------
    /// <summary>
    /// 메세지 클래스
    /// </summary>
    public class Message01 : Melvezo.MessageBase {
        public int n;
    }
    //-------------------------------------------------------------------------
    /// <summary>
    /// 메세지 클래스
    /// </summary>
    public class Message02 : Melvezo.MessageBase {
        public int n;
    }
    //-------------------------------------------------------------------------
    /// <summary>
    /// 메세지 클래스
    /// </summary>
    public class Message03 : Melvezo.MessageBase {
        public int n;
    }

	// Friend 버튼
	[Melvezo.SceneInjection("UIRoot", "Map_Panel", "Friend_Button")]
	GameObject m_btnFriend;
    //-------------------------------------------------------------------------
    /// <summary>
    /// 작업 실행 예
    /// </summary>
    [Melvezo.Handler("Map")]
    public void Handler_UIELayerManager_Enabled(Melvezo.UIELayerManager.Showed a)
    {
        // Only the show transition starts the sample; a hide event with isVisible false is
        // ignored, so hiding the panel never starts a second run.
        if( a.isVisible ) {
            StartSample();
        }
    }
    private void StartSample() {
        // GS 로 실행
        Debug.LogError( "----메소드를 Chore 로 바로 실행시키기----" );
        // The returned Chore is dropped, so this run cannot be cancelled or awaited later.
        Melvezo.Chore.Execute( Method01 );

        // 취소하는 방법
        Melvezo.Chore chore = Melvezo.Chore.Execute(Method01);
        // Cancelling right after Execute stops Method01 before it reaches any of its waits.
        chore.Cancel();

        // 하나의 Chore 자료를 재활용하기
        chore.Reset();
        chore.Execute();

        // Chore 자료에 상태 저장하기.
        Debug.LogError("----작업이 여러번 실행될 수 있어서 자신만의 저장공간을 가져야 하는 경우----");
        for (int i = 0; i < 2; i++)
        {
            // Each Chore01 instance keeps its own n, so the two runs print 0 and 1 independently
            // rather than sharing one captured variable.
            Chore01 c = new Chore01(i);
            c.Execute();
        }
    }
    // 새로운 Chore 정의
    private class Chore01 : Melvezo.ChoreBase
    {
        int n;
        public Chore01(int n)
        {
            this.n = n;
        }
        public override IEnumerator Start()
        {
            // Output appears only after the late-update stage of the current frame, not inside
            // StartSample.
            yield return Melvezo.WaitFor.LateUpdateFrame;
            Debug.Log( "Chore01.Start(): " + this.n );
        }
    }

    //-------------------------------------------------------------------------
    /// <summary>
    /// 코루틴으로 구현
    /// </summary>
    IEnumerator Method01() {
        yield return Melvezo.WaitFor.AwakeFrame;
        yield return Melvezo.WaitFor.IdleFrame;
        yield return Melvezo.WaitFor.LateUpdateFrame;
        // WaitFor.Seconds returns a shared static box; yield it at once, because another Seconds
        // call before the scheduler reads it overwrites the value.
        yield return Melvezo.WaitFor.Seconds( 1.5f );

        // Yielding a nested IEnumerator runs Method02 to completion before Method01 continues.
        yield return Method02();

        // Random.value is in the 0..1 range, so each branch runs about half the time.
        if( Random.value > 0.5f ) {
            yield return Method03(2);
        }
        else {
            yield return Method03(3);
        }

        // Chore 구동 방식
        yield return Melvezo.Chore.Execute( Method04 );          // 새로운 chore 실행 하지만 끝날 때까지 기다리지 않고 다음줄로 넘어감
        // another is never assigned, so this yield waits on null, which is the same as IdleFrame.
        Melvezo.Chore another = null;
        yield return another;                                   // 새로운 chore 가 끝날 때 까지 기다림
    }

    //-------------------------------------------------------------------------
    /// <summary>
    /// 메세지를 기다리는 예
    /// </summary>
    IEnumerator Method02() {
        // 가장 간단한 형태
        Melvezo.GameSystem.ReserveDispatch(1.0f, new Message01());   // 1초 후에 메세지를 보냄
        // The handler is registered when Message<T>() is constructed, so constructing before the
        // one-second dispatch fires is what lets the wait see it.
        yield return Melvezo.WaitFor.Message<Message01>();

        // 메세지를 받는 동안 메세지 내용 처리하기
        Message01 msg01 = new Message01();
        msg01.n = 42;
        Melvezo.GameSystem.ReserveDispatch(1.0f, msg01);             // 1초 후에 메세지를 보냄

        // Keep the signal in a variable so the received message can be read after the yield.
        var sMsg = Melvezo.WaitFor.Message<Message01>();
        yield return sMsg;
        // With the reserved msg01 this prints 42.
        Debug.Log( "메세지의 내용은: " + sMsg.Message.n );

        // 여러가지 메세지 대기하기
        Message02 msg02 = new Message02();
        msg02.n = 13;
        Melvezo.GameSystem.ReserveDispatch(1.0f, msg02);             // 1초 후에 메세지를 보냄

        // Only one of the two types completes the wait; the first to arrive unregisters the other,
        // so exactly one of Message1 and Message2 is non-null afterwards.
        var sMsgs = Melvezo.WaitFor.Messages<Message01, Message02>();
        yield return sMsgs;
        if (sMsgs.Message1 != null) {
            Debug.Log( "Message01 이 도착: " + sMsgs.Message1.n );
        }
        if (sMsgs.Message2 != null) {
            Debug.Log( "Message02 가 도착: " + sMsgs.Message2.n );
        }

        // 특정한 조건을 갖춘 메세지 대기하기
        Message03 msg03 = new Message03();
        msg03.n = 77;
        Melvezo.GameSystem.ReserveDispatch(1.0f, msg03);             // 1초 후에 메세지를 보냄

        // 해당 이름을 가진 채널로 보내지는 3가지의 메세지를 기다린다.
        var sMsgs2 = Melvezo.WaitFor.Messages<Message01, Message02, Message03>("Login_Button", "Server", null);
        yield return sMsgs2;

        // 위에서 기다린 메세지가 아닌 다른 메세지들 기다리기
        var exp = Melvezo.WaitFor.Messages();
        // A Kind call with no name listens on every channel; here Message01 is accepted only when
        // sent under "Name".
        exp.Kind<Message01>(name:"Name");
        exp.Kind<Message02>(priority:Melvezo.HandlerPriority.Early );
        // Call Expire only once per signal; a second call logs an error and is ignored.
        exp.Expire(2.0f);
        yield return exp;

        // exp.Message holds whichever message ended the wait, possibly the Expired marker.
        if( exp.Message as Message01 != null) {
            Debug.Log("Message01 도착: " + (exp.Message as Message01).n);
        }
        if( exp.IsExpired == true ) {
            Debug.Log("메세지가 오지 않고 2초가 지나버렸다.");
        }

        // Tweening 기다리기
        var lPos = m_btnFriend.transform.localPosition;     // 캔버스에서의 위치는 localPosition 밖에 없다.
        // The tween moves the button 400 units up over 2 seconds from its current local position.
        var tInOut = TweenPosition.Begin(m_btnFriend, 2f, lPos + new Vector3(0, 400f, 0));
        yield return Melvezo.WaitFor.Tweenning(tInOut);
        // Going back to the stored lPos rather than the current position returns the button
        // exactly to where it started.
        tInOut = TweenPosition.Begin(m_btnFriend, 2f, lPos); ;
        yield return Melvezo.WaitFor.Tweenning(tInOut);

        // 중간에 강제로 취소
        sMsgs2.Cancel();
        if(sMsgs2.IsCancelled == true) {
            Debug.Log("누군가가 직접 취소시켰다.");
        }
    }

    //-------------------------------------------------------------------------
    /// <summary>
    /// 작업 실행 함수 [간단]
    /// </summary>
    IEnumerator Method03(int n) {
        // yield return null defers the log by one frame.
        yield return null;
        Debug.Log("인자를 넘겨받아서 별도로 처리할 수도 있겠지: " + n);
    }

    //-------------------------------------------------------------------------
    /// <summary>
    /// 작업 실행 함수 [복잡]
    /// </summary>
    IEnumerator Method04() {
        yield return null;
    }
}
