using CyroNor;

/// <summary>
/// The PDA's energy page: the players one may ask for energy (friend.getEnergyInvites), asked
/// with a request of the network.
/// </summary>
public class UIPDAFriendEnergy : UIPDAFriendInactive
{
	protected override ClientEvent ListEvent
	{
		get { return ClientEvent.ResponseFriendGetEnergyInvites; }
	}

	protected override string RequestKey
	{
		get { return "ENERGY_REQUEST"; }
	}

	protected override void RequestList()
	{
		Request.FriendGetEnergyInvites();
	}
}
