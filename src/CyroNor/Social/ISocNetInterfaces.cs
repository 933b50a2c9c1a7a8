/*
 * Optional capabilities a provider class may add beside SocNetProvider; SendUserRequest tests the
 * provider for ISocNetUserRequestSender with a cast and sends nothing when it is missing.
 */
namespace CyroNor.Social
{
	public interface ISocNetUserWallPoster
	{
		void UserWallPost(string user_id, string title, string text, string image_id = "", ExpandoObject extra_params = null);
	}

	public interface ISocNetUserRequestSender
	{
		void SendUserRequest(string[] user_ids, string title, string text, ExpandoObject extra_data = null);
	}

	public interface ISocNetOnlineFriendsRequester
	{
		void RequestOnlineFriends();
	}

	public interface ISocNetInvitableFriendsRequester
	{
		void RequestInvitabeFriends();
	}
}
