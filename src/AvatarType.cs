/// <summary>
/// Which of a user's pictures a row shows: photo_small or photo_medium.
/// </summary>
public enum AvatarType
{
	Small,
	Medium,
}
