using UnityEngine;

namespace Melvezo
{
/// <summary>
/// リクエストとして使用されるメッセージ。
/// </summary>
public class RequestBase : MessageBase
{
}
}
