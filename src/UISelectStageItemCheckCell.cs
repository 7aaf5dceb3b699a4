/*
 * Adds a toggle to the item slot. An unused item with stock shows the toggle, an unused item with
 * none shows the add button, and infinite items never show the toggle.
 */
using UnityEngine;

public class UISelectStageItemCheckCell : UISelectStageItemCell
{
    public UIToggle toggle;
    protected override void UpdateUI()
    {
        base.UpdateUI();

        if (item != null && item.isInfinity)
        {
            this.toggle.gameObject.SetActive(false);
        }
        else
        {
            // This overrides the base rule, so an unused item with stock shows the toggle instead
            // of the add button.
            this.btnAdd.gameObject.SetActive(Used == false && ItemCount == 0);
            this.toggle.gameObject.SetActive(Used == false && ItemCount > 0);
        }
    }
    
}
