using UnityEngine;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// Request(요청) 클래스 사용법 예제
/// </summary>
public class SampleRequestController : Melvezo.Module {
    //-------------------------------------------------------------------------
    /// <summary>
    /// 리퀘스트 예제
    /// </summary>
    public class Request01 : Melvezo.RequestBase {
        // 모듈 등록 시 보낼 인자들
        public string arg;
        public string arg2;

        // 모듈 등록 시 리퀘스트에 붙은 Reply 필드에 담긴 결과로 얻어와 콜백 인자로 넘어가는 값
        public string result;

        // 모듈 등록 시 리퀘스트에 붙은 Reply 필드에 담긴 결과로 얻어와 WaitFor.Reply() 인자로 넘어가는 값
        [Melvezo.Reply] public string result2;
    }

    //-------------------------------------------------------------------------
    /// <summary>
    /// 리퀘스트 예제
    /// </summary>
    public class Request02 : Melvezo.RequestBase {
        // 모듈 등록 시 보낼 인자들
        [Melvezo.Request] public string arg01 { get; set; }
        public int arg02;
        public string arg03;

        // 모듈 등록 시 요청 인자들에 붙은 Reply 필드에 담긴 결과로 얻어와 리퀘스트 핸들러 인자로 넘어가는 값
        public int r01;
    }

    //-------------------------------------------------------------------------
    /// <summary>
    /// 화면 갱신
    /// </summary>
    public class RefreshCall : Melvezo.MessageBase {
    }


    //-------------------------------------------------------------------------
    /// <summary>
    /// 리퀘스트 예제 [콜백 등록]
    /// </summary>
    public override void OnRegistered() {
        // 콜백으로 받기
        Request01 req01 = new Request01();
        req01.arg = "Bla";
        req01.arg2 = "BlaBla";
        // Request01Callback is invoked when the reply for req01 comes back.
        Melvezo.GameSystem.Request( req01, Request01Callback );

        // 리스너로 받기
        Request02 req02 = new Request02();
        req02.arg01 = "Bla";
        // Passing this routes the reply to the module's [ReplyHandler] method whose parameter type
        // matches.
        Melvezo.GameSystem.Request( req02, this );
    }

    //-------------------------------------------------------------------------
    /// <summary>
    /// 리퀘스트 응답
    /// </summary>
    private void Request01Callback(Request01 a) {
        Debug.Log( "Request01의 응답이 돌아와서 요청에 연결된 콜백이 실행되었다." );
    }
    //-------------------------------------------------------------------------
    /// <summary>
    /// 모듈에 리스트로 등록된 리퀘스트 메세지의 응답 메세지를 수신함
    /// </summary>
    [Melvezo.ReplyHandler]
    public void ReplyHandler_Request02(Request02 a) {
        Debug.Log( "Request02의 응답이 돌아와서 모듈에 지정된 [ReplyHandler]를 통해 수신하였다." );
    }

    //-------------------------------------------------------------------------
    /// <summary>
    /// 리퀘스트 수신 시 실행되는 처리기 예제
    /// </summary>
    [Melvezo.RequestHandler]
    public void Handler_Request01(Request01 a) {
        // Fill the reply field before Reply(a), since the reply carries this same object back to
        // the requester.
        a.result2 = "BlaBla";
        Melvezo.GameSystem.Reply(a);
    }

    //-------------------------------------------------------------------------
    /// <summary>
    /// 코루틴에서 WaitFor.Reply() 함수로 응답 기다리기 예제
    /// </summary>
    IEnumerator Chore01() {
        Debug.Log( "Chore 시작. Requst01 요청을 보낸다." );
        var req = new Request01();
        // The request is sent when Reply() is constructed, and the coroutine resumes once the
        // reply arrives.
        yield return Melvezo.WaitFor.Reply( req );
        Debug.Log( "Request01 의 응답이 돌아왔다." );
    }

}
