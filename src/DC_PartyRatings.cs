using System.Collections.Generic;

/// <summary>
/// A user.rating reply: the king and the five boards of the party, with the player's own values.
/// </summary>
public class DC_PartyRatings : DataClass
{
	public DC_Rating king;
	public List<DC_Rating> eloRatings = new List<DC_Rating>();
	public List<DC_Rating> euroRatings = new List<DC_Rating>();
	public List<DC_Rating> ratings = new List<DC_Rating>();
	/// <summary>Best quarter-mile and mile times, in ms.</summary>
	public List<DC_Rating> races0 = new List<DC_Rating>();
	public List<DC_Rating> races1 = new List<DC_Rating>();
	public int eloRating;
	public int reputationGainedToday;
	public int bestRaceResult0;
	public int bestRaceResult1;
}

/// <summary>
/// One row of a board: who and the value they rank by.
/// </summary>
public class DC_Rating : DataClass
{
	public DC_NetworkInfo networkinfo;
	public int rating;
	public string name;
}
