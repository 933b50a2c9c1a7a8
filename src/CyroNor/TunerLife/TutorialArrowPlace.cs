namespace CyroNor.TunerLife {

	/// <summary>
	/// The spots of the screen a tutorial arrow can point at; each TutorialArrowHolder names one.
	/// </summary>
	public enum TutorialArrowPlace {
		TopPanel,
		BottomPanel,
		Carshop,
		RaceButton,
		Gadgets,
		Friendslist,
		Underhood,
	}

}
