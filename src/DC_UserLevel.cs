/*
 * Holds a user's energy, reputation and level as DataClass fields.
 */
using UnityEngine;

public class DC_UserLevel : DataClass {
	
	public int energy;
	public int reputation;
	public int level;
}
