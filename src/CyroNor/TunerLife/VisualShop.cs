using CyroNor;
using UnityEngine;
using CyroNor.Utils;

namespace CyroNor.TunerLife
{	
	/// <summary>
	/// Page name constants for derived shops; case differs between them and must match how they are
	/// compared.
	/// </summary>
	public class VisualShop : ServerEventQueueMonoBehaviour 
	{	
		protected const string PAGE_DISKS = "disk";
		protected const string PAGE_COLORS = "Color";
		protected const string PAGE_VINYLS = "vinyl";
		
		// Use this for initialization
		void Start () 
		{
			
		}
		
		// Update is called once per frame
		void Update () 
		{
		}		
	}
}
