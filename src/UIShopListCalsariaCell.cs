/*
 * Extends the base cell with a button, a label and a boolean flag, and adds no methods.
 */
using UnityEngine;

public class UIShopListCalsariaCell : WaterToss.UIBaseCustomCell
{
	public UIButton Button_Item;
	public UILabel Lb_Price;
	public bool m_bData_Package;
	
}
