/*
 * Defers a callback through the message system: Reserve wraps it with its time in a Dpc_Internal
 * message for GameSystem.ReserveDispatch, and Handler_Dpc_Internal invokes it when that message is
 * dispatched.
 */
using System;

namespace Melvezo
{
  public class DPCModule : Module
  {
    public override void Update() { }

    public class Dpc_Internal : MessageBase
    {
      public float time;
      public Action handler;
    }

    [Handler]
    public void Handler_Dpc_Internal(Dpc_Internal dpc)
    {
      dpc.handler();
    }

    public static void Reserve(float time, Action dpcHandler)
    {
      Dpc_Internal dpc = new Dpc_Internal();
      dpc.time = time;
      dpc.handler = dpcHandler;

      GameSystem.ReserveDispatch(dpc.time, dpc, null, null);
    }
  }
}
