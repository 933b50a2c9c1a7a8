namespace CyroNor.TunerLife
{
	/// <summary>
	/// One car's run in a race, as the result window shows it.
	/// </summary>
	public class RaceCarParameters
	{
		/// <summary>The speed, in m/s; at the finish, the finish speed.</summary>
		public float mSpeed;
		/// <summary>The race time at which 100 km/h was reached, in seconds; 0 until then.</summary>
		public float Reached100kmhTime;
		public bool NitroUsed;
	}
}
