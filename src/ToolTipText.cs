/*
 * On start, copies its tooltip string into the buttonText of the AbilityButton found on or above
 * this object.
 */
using UnityEngine;

public class ToolTipText : StaticToolTipText{
    
    public string tooltip;

	protected new void Start () {
        this.GetComponentInParent<AbilityButton>().buttonText = tooltip;
	}
	
	protected new void Update () {
	
	}
}
