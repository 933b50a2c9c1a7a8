/// <summary>
/// What the Styling carousel offers: paints or wheels.
/// </summary>
public enum StylingState
{
	Paints,
	Disks,
}
