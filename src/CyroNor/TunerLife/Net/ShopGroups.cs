/*
 * Holds the string keys of the shop groups, such as cars, parts and disks.
 */
namespace CyroNor.TunerLife.Net
{
	public class ShopGroups
	{
		public const string CARS = "cars";
		public const string PARTS = "parts";
		public const string GADGETS = "gadgets";
		public const string DISKS = "disks";
		public const string COLORS = "colors";
		public const string VINYLS = "vinyl";
	}
}
