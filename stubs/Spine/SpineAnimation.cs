// Stands in for spine-unity 2.x SpineAnimation attribute (global namespace): marks a string field as the name of an animation of the object's skeleton (an inspector aid; no effect at run time).
using UnityEngine;

[System.AttributeUsage(System.AttributeTargets.Field)]
public class SpineAnimation : PropertyAttribute
{
	public string startsWith;
	public string dataField;

	public SpineAnimation(string startsWith = "", string dataField = "")
	{
		this.startsWith = startsWith;
		this.dataField = dataField;
	}
}
