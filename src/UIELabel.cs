/*
 * A label that, after the normal anchoring pass, places itself to the right of a label used as its
 * left anchor target.
 */
using UnityEngine;

public class UIELabel : UILabel
{
    protected override void OnAnchor()
    {
        base.OnAnchor();

        // Runs after the base anchoring, so the left-anchor position set below overrides it;
        // Invalidate then refreshes the drawn label.
        ResetAnchors();
        UpdateUIEAnchor();
        Invalidate(true);
    }

    private void UpdateUIEAnchor()
    {
        if (leftAnchor.target)
        {
            // Only a UILabel target is handled; other widget types keep the anchored position.
            UILabel target = leftAnchor.target.GetComponent<UILabel>();
            if (target != null)
            {
                //Correction display panel offset
                Transform Targettransform = target.cachedTransform;
                Transform myTransform = cachedTransform;
                var pos = myTransform.localPosition;
                // Example: target x 100, relativeSize.x 40 and absolute 5 give x 145.
                pos.x = Targettransform.localPosition.x + (target.relativeSize.x) + leftAnchor.absolute;

                myTransform.localPosition = pos;
                MakePixelPerfect();
            }
        }
        if (bottomAnchor.target)
        {
            Debug.LogError(name + " / UIEAnchor.OnAnchor().bottomAnchor is not implemented.");
        }
        if (rightAnchor.target)
        {
            Debug.LogError(name + " / UIEAnchor.OnAnchor().rightAnchor is not implemented.");
        }
        if (topAnchor.target)
        {
            Debug.LogError(name + " / UIEAnchor.OnAnchor().topAnchor is not implemented.");
        }
    }
}
