/// <summary>
/// Purchase outcome; Success is 0, and the other values follow in declaration order.
/// </summary>
public enum PurchaseCode
{
    Success,
    DuplicateReceipt,
    Cancel,
    PurchaseError,
    Failed,
}
