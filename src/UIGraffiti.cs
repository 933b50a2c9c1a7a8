/*
 * Runs the graffiti editor: it opens over the car, picks a spray colour and saves or deletes the
 * drawing on the server. Show snapshots the current pixels into tmpTex, creating a blank copy of
 * graffitiClear on first use, so that Close can discard edits. While the editor is open, Update
 * picks the spray colour from the rainbow texture based on the colour strip's scroll, unless white
 * or black was chosen. Save and Delete first request a key; when ResponseCustomizeGetKey arrives,
 * the pending action runs with that token. SendImage posts the PNG as a multipart form.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using CyroNor.TunerLife;

public class UIGraffiti : GameEvent
{
	public UIPanel panel;
	public BoxCollider fader;
	public Texture2D rainbow;
	public UIPanel panelColors;
	public UISprite spray;

	public UISlider slider;

	public UITexture graffiti;
	public Texture2D graffitiClear;

	Color32[] tmpTex;

	public bool show = false;

	/// <summary>
	/// 0 means rainbow, 1 white and 2 black; moving the colour strip resets it to 0.
	/// </summary>
	int colorType = 0;

	int mPos = 0;

	DC_CustomizeGetKey token;
	/// <summary>
	/// These flags record which action awaits the key response; the response is ignored unless
	/// waitToken is set.
	/// </summary>
	bool waitToken = false;
	bool sendGraffiti = false;
	bool deleteGraffiti = false;

	/// <summary>
	/// Seconds since the editor opened; SendGraffiti passes whether it exceeded 10.
	/// </summary>
	float timer;

	void Start()
	{
		colorType = 0;
	}
	
	public override void OnGameEvent(ClientEvent eName , params object[] args)
	{
		switch (eName)
		{
		case ClientEvent.GraffitiEditShow:
			GameEventDispatcher.GameEvent(ClientEvent.FriendListHide);
			GameEventDispatcher.GameEvent(ClientEvent.GadgetButtonsHide);
			if (Player.curFriend != null)
			{
				GameEventDispatcher.GameEvent(ClientEvent.FriendCarsPanelHide);
			}
			else
			{
				GameEventDispatcher.GameEvent(ClientEvent.PlayerCarsPanelHide);
			}
			Show();
			break;
			
		case ClientEvent.GraffitiEditHide:
			GameEventDispatcher.GameEvent(ClientEvent.GadgetButtonsShow);
			if (Player.curFriend != null)
			{
				GameEventDispatcher.GameEvent(ClientEvent.FriendCarsPanelShow);
			}
			else
			{
				GameEventDispatcher.GameEvent(ClientEvent.PlayerCarsPanelShow);
			}
			Hide();
			break;

		case ClientEvent.ResponseCustomizeGetKey:
			if(waitToken == false) break;
			waitToken = false;
			token = DataClass.Parse<DC_CustomizeGetKey>((CyroNor.ExpandoObject)args[0]);
			if(sendGraffiti)
			{
				SendGraffiti();
			}
			if(deleteGraffiti)
			{
				DeleteGraffiti();
			}
			break;
		}		
	}

	public void Show()
	{
		if(show) return;

		show = true;
		fader.enabled = true;
		timer = 0f;

		TweenPosition[] tweens = panel.GetComponents<TweenPosition>();
		foreach(TweenPosition curTween in tweens)
		{
			// Show restarts group 1 tweens and Hide restarts group 2 tweens, both played forward
			// from factor 0.
			if(curTween.tweenGroup == 1)
			{
				curTween.tweenFactor = 0f;
				curTween.PlayForward();
			}	
		}


		if (!graffiti.gameObject.activeSelf)
		{
			tmpTex = graffitiClear.GetPixels32();
			Texture2D tex = new Texture2D(graffitiClear.width, graffitiClear.height);
			tex.SetPixels32(tmpTex);
			tex.Apply();
			graffiti.mainTexture = tex;	
			graffiti.gameObject.SetActive(true);
		}
		else
		{
			// The drawing already on screen is copied so that Close can restore it.
			tmpTex = (graffiti.mainTexture as Texture2D).GetPixels32();
		}
	}
	
	public void Hide()
	{	
		show = false;
		fader.enabled = false;

		TweenPosition[] tweens = panel.GetComponents<TweenPosition>();
		foreach(TweenPosition curTween in tweens)
		{
			if(curTween.tweenGroup == 2)
			{
				curTween.tweenFactor = 0f;
				curTween.PlayForward();
			}	
		}
	}
	
	void Update()
	{
		if(show == false) return;

		timer += Time.deltaTime;

		// Wraps the offset into 0 to 349 and scales it to a column of the rainbow texture. For
		// example, an x of 157 gives 250, and with a 512-wide texture pos = 250*512/350 = 365; an
		// x of -200 gives -107, which becomes 243.
		int xOff = (int)(panelColors.clipOffset.x + 93) % 350;
		if(xOff < 0) xOff += 350;
		int pos = xOff * rainbow.width / 350;

		if(mPos != pos)
		{
			colorType = 0;
			mPos = pos;
		}

		switch(colorType)
		{
		case 0:
			spray.color = rainbow.GetPixel(pos, 0);
			break;
		case 1:
			spray.color = Color.white;
			break;
		case 2:
			spray.color = Color.black;
			break;
		}
	}

	public void SetColorWhite()
	{
		colorType = 1;
	}

	public void SetColorBlack()
	{
		colorType = 2;
	}

	public void Close()
	{
		// Restores the pixels captured at Show, dropping edits made since then.
		Texture2D tex = new Texture2D(graffiti.mainTexture.width, graffiti.mainTexture.height);
		tex.SetPixels32(tmpTex);
		tex.Apply();
		graffiti.mainTexture = tex;

		GameEventDispatcher.GameEvent(ClientEvent.GraffitiEditHide);
	}

	public void Save()
	{
		waitToken = true;
		sendGraffiti = true;
		deleteGraffiti = false;
		Request.GetKey();
		// The panel hides at once; the upload happens later, when the key response arrives.
		GameEventDispatcher.GameEvent(ClientEvent.GraffitiEditHide);
	}

	public void Delete()
	{
		waitToken = true;
		sendGraffiti = false;
		deleteGraffiti = true;
		Request.GetKey();

		//delete image
		Color32[] tex = graffitiClear.GetPixels32();
		Texture2D tex2d = new Texture2D(graffitiClear.width, graffitiClear.height);
		tex2d.SetPixels32(tex);
		tex2d.Apply();
		graffiti.mainTexture = tex2d;	

		GameEventDispatcher.GameEvent(ClientEvent.GraffitiEditHide);
	}

	void DeleteGraffiti()
	{
		DC_UserInfo myInfo = Player.GetUserInfo();
		// Builds the delete URL with the player's own UID in both user positions and the received
		// key, then issues the request.
		string url = AppConfig.GetDeleteImagePath(myInfo.infoUID, myInfo.infoUID, 0, this.token.key);
		WWW www = new WWW(url);
	}

	void SendGraffiti()
	{
		DC_UserInfo myInfo = Player.GetUserInfo();
		DC_UserInfo playerInfo = Player.GetUserInfo();
		if(Player.curFriend != null)
		{
			// When visiting, the drawing is uploaded to the friend's record, with the player as
			// author.
			playerInfo = Player.curFriend.userInfo;
		}
		string url = AppConfig.GetDrawingImageUploadPath(myInfo.infoUID, playerInfo.infoUID, 0, this.token.key, (timer > 10));
		SendImage(url);
	}

	/// <summary>
	/// Builds a multipart/form-data body (boundary header, PNG bytes, closing boundary) and posts it.
	/// </summary>
	void SendImage(string url)
	{
		Texture2D tex = graffiti.mainTexture as Texture2D;
		byte[] bytes = tex.EncodeToPNG();
		// The same boundary string must appear in the Content-Type header and around the body
		// parts, or the server cannot split the form.
		string strBoundary = "---------------------------7d76d1b56035e";
		string head = "--" + strBoundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"picture.png\"\r\nContent-Type: image/png\r\n\r\n";
		string end = "\r\n--" + strBoundary + "--\r\n";

		byte[] headBytes = System.Text.Encoding.ASCII.GetBytes(head);
		byte[] endBytes = System.Text.Encoding.ASCII.GetBytes(end);
		// Body layout is header part, PNG bytes, closing boundary, so its length is the sum of the
		// three arrays.
		byte[] formData = new byte[(headBytes.Length + bytes.Length + endBytes.Length)];

		int curIndex = 0;
		headBytes.CopyTo(formData, curIndex);
		curIndex += headBytes.Length;
		bytes.CopyTo(formData, curIndex);
		curIndex += bytes.Length;		
		endBytes.CopyTo(formData, curIndex);

		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers["Content-Type"] = "multipart/form-data; boundary=" + strBoundary;
		new WWW(url, formData, headers);
	}
}
