/// <summary>
/// Holds a shape's name and its stroke and visibility flags; a new one starts unnamed, unstroked
/// and visible, and CopyDataFrom copies all three fields.
/// </summary>
public class RageSvgDefShape
{
	public string name;
	public bool isStroke;
	public bool isVisible;

	public RageSvgDefShape()
	{
		this.name = string.Empty;
		this.isStroke = false;
		this.isVisible = true;
	}
	
	public void CopyDataFrom( RageSvgDefShape s )
	{
		this.name = s.name;
		this.isStroke = s.isStroke;
		this.isVisible = s.isVisible;
	}
}
