/*
 * Request.UserCheckOnline sends a DC_CheckOnlineSend's count and list as one user.checkOnline
 * portion; the Get classes hold each user's online flag and rating.
 */
using System.Collections.Generic;

public class DC_CheckOnlineSend
{
	public int count;
	public List<string> list;
}

public class DC_CheckOnlineGet : DataClass
{
	public List<DC_CheckOnlineGetItem> list = new List<DC_CheckOnlineGetItem>();
}

public class DC_CheckOnlineGetItem : DataClass
{
	public string networkid;
	public bool on;
	public int rating;
}
