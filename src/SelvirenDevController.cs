using System.Collections;

using UnityEngine;

using Melvezo;

/** 네틱스 개발 환경을 점검하는 개발 전용 컨트롤러
    배포시에는 없어질 컨트롤러
  */
public class SelvirenDevController : Module
{
    public class Message01 : MessageBase
    {
        public int Int01;
    }
    
    public class Request01 : RequestBase
    {
        public string String01;
    }

    /// <summary>
    /// Interval of two seconds; elapsedTime_ and late_action are never read or changed in the code
    /// here.
    /// </summary>
    const float kInterval = 2.0f;
    
    float elapsedTime_;
    
    static System.Action late_action = null;

    /** @brief OnRegistered() */
    public override void OnRegistered()
    {
        // The reserved action is empty, so registration only schedules a no-op one second later.
        DPCModule.Reserve(1.0f, () => 
                          {
                          });
    }

    /** @brief Update() */
    public override void Update()
    {
    }
    
    /** HandlerFunction
     */
    [RequestHandler]
    public void Handler_Request( Request01 request )
    {
        // 요청을 받았을 경우
        
        // Dispatch 가 아닌 Request이므로 async, sync 모두 지원할 수 있음.
        Debug.Log("SelvirenDevController.Handler_Request(): " + request.String01 );
            
        // DPC 예약
        DPCModule.Reserve(3.0f, () =>
                                {
                                    // Runs three seconds after the request arrives, so the reply
                                    // is deferred rather than sent within the handler call.
                                    Debug.Log("Sending Reply: " + request.String01 );
                                    
                                    // 예약된 리플라이 발송
                                    // 송신시 request 를 보존할 필요가 없으므로 수신한 것을 그대로 리턴해줄 수 있음.
                                    GameSystem.Reply( request );
                                } );                        
    }
    
    /** Chore - 명시적인 요청과 응답 사이에 시차가 있을 때 사용한다
     */
    IEnumerator Chore01()
    {
        Debug.Log("SelvirenDevController.Chore01(): Start");
        
        // 3.0f 초 대기
        yield return WaitFor.Seconds(3.0f);
        
        // 에러 처리를 명시하지 않고 싶을 때
        Debug.Log("SelvirenDevController.Chore01(): Request");        
        Request01 request = new Request01();
        // Waits on the reply routed by Request01's reply path; if no reply ever arrives, this
        // coroutine and anything awaiting it stay suspended.
        yield return WaitFor.Reply<Request01>(request);
        
        // 코루틴으로 구현된 Chore 에서는 원하는 블럭에서 Request + Reply 구성을 할 수 있다
        // 상위 코루틴에 종속되므로 Chore01 자체가 예외가 발생/처리되어 실패했을 경우, Chore01를 기다리는 쪽은 실패 처리하지 않으면 영영 대기하게 될 수 있다.
        Debug.Log("SelvirenDevController.Chore01(): Reply");
    }
    
    /** Response
     */
    [ReplyHandler]
    public void Handler_Reply( Request01 reply )
    {
        // The reply carries the same Request01 instance that was sent, so fields set before
        // sending, such as String01, are still readable here.
        
        // 보내진 request 가 남아있다.
        Debug.Log("SelvirenDevController.Handler_Reply(): " + reply.String01 );
    }
    
    
    /** Handler function
     */
    [DevCommand("Selviren")]
    public static void Command01( int param01, bool boolParam, string strParam01 )
    {
        // This log is labelled Command02 although it is emitted by Command01.
        Debug.Log("SelvirenDevController.Command02(): " + param01 + " / " + boolParam + " / " + strParam01 );
    }
    
    /** Handler function
     */
    [DevCommand("Selviren")]
    public void Command02()
    {
        Debug.Log("SelvirenDevController.Command02(): ");
    }
}
