/// <summary>
/// The screens a ListGUI builds; SceneSet names one of them.
/// </summary>
public enum GarageSceneType
{
	None,
	Login,
	Main,
	CarFront,
	/// <summary>The garage is the car's front view.</summary>
	Garage = CarFront,
	MyGarage = CarFront,
	CarAngle,
	CarSide,
	CarUnder,
	CarShop,
	PartsShop,
	Styling,
	VinylsFront,
	VinylsAngle,
	VinylsSide,
	Chat,
	Party,
	Lottery,
}
