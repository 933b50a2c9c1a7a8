/*
 * Checks the client's core helpers in-process, with no server: the JSON object model and its
 * number typing, filling data classes from a reply, the locale table, the game event dispatcher,
 * and the queue that carries server replies from a reading thread to the main loop. The tests that
 * create GameObjects end with EngineHost.Quit.
 */
using System.Collections;
using System.Collections.Generic;
using CyroNor;
using CyroNor.Utils;
using UnityEngine;
using Xunit;

namespace TunerLife.Tests
{
	public class CoreTests
	{
		[Fact]
		public void ExpandoObjectJson_KeepsNestingAndTheNumberRules()
		{
			// Whole numbers that fit in an int are read as int, larger ones such as 3000000000 as
			// long, and numbers with a fraction as double.
			ExpandoObject o = ExpandoObject.FromJSONString(
				"{\"i\":7,\"big\":3000000000,\"d\":1.5,\"b\":true,\"n\":null,\"s\":\"a\\\"b\\n\\u00e9\",\"a\":[1,[2,\"x\"],{\"k\":-3}]}");

			Assert.IsType<int>(o["i"]);
			Assert.IsType<long>(o["big"]);
			Assert.IsType<double>(o["d"]);
			Assert.Equal(true, o["b"]);
			// The indexer answers null both for a key holding null and for a missing key; only
			// HasMember tells them apart.
			Assert.True(o.HasMember("n"));
			Assert.Null(o["n"]);
			Assert.False(o.HasMember("missing"));
			Assert.Null(o["missing"]);
			Assert.Equal("a\"b\n\u00e9", o["s"]);
			ArrayList a = (ArrayList)o["a"];
			Assert.Equal(2, ((ArrayList)a[1])[0]);
			Assert.Equal(-3, ((ExpandoObject)a[2])["k"]);
			Assert.Equal(o.ToJSONString(), ExpandoObject.FromJSONString(o.ToJSONString()).ToJSONString());

			// The collections requests carry are written as JSON arrays.
			ExpandoObject request = new ExpandoObject();
			request["get"] = new string[] { "moneyRU", "moneyEU" };
			request["list"] = new List<string> { "7" };
			request["speed"] = 1.5f;
			ExpandoObject sent = ExpandoObject.FromJSONString(request.ToJSONString());
			Assert.Equal(new ArrayList { "moneyRU", "moneyEU" }, (ArrayList)sent["get"]);
			Assert.Equal("7", ((ArrayList)sent["list"])[0]);
			Assert.Equal(1.5, sent["speed"]);
		}

		[Fact]
		public void DataClassParse_FillsNestedClassesListsAndConvertsNumbers()
		{
			ExpandoObject reply = ExpandoObject.FromJSONString(
				"{\"moneyRU\":\"1200\",\"premiumLeft\":30,\"isPremium\":1,\"inventory\":[{\"stringID\":\"gadget_coffee\",\"attrs\":{\"priceEU\":2,\"onSale\":true}}],\"unknown\":5}");

			// The text "1200" fills an int and 1 fills a bool. The unknown key is skipped, and
			// moneyEU, which the reply lacks, keeps its default 0.
			DC_UserInfo info = DataClass.Parse<DC_UserInfo>(reply);

			Assert.Equal(1200, info.moneyRU);
			Assert.Equal(30f, info.premiumLeft);
			Assert.True(info.isPremium);
			Assert.Equal("gadget_coffee", info.inventory[0].stringID);
			Assert.Equal(2, info.inventory[0].attrs.priceEU);
			Assert.True(info.inventory[0].attrs.onSale);
			Assert.Equal(0, info.moneyEU);
		}

		[Fact]
		public void LocaleManager_ReadsPropertiesTextAndMergesFiles()
		{
			LocaleManager.SetLocaleData("# comment\nT_TITLE = Hello\\nworld\nT_LONG=one \\\n  two\nT_NUMBER=42\n! also a comment\n");
			// A later call merges into the table: its keys replace earlier values of the same
			// keys, and the other keys stay.
			LocaleManager.SetLocaleData("T_TITLE=Привет");

			Assert.Equal("Привет", LocaleManager.GetString("T_TITLE"));
			Assert.Equal("one two", LocaleManager.GetString("T_LONG"));
			Assert.Equal(42, LocaleManager.GetInt("T_NUMBER"));
			Assert.Equal("T_NOT_LOADED", LocaleManager.GetString("T_NOT_LOADED"));

			LocaleManager.SetLocaleData("T_LINE=a\\nb");
			Assert.Equal("a\nb", LocaleManager.GetString("T_LINE"));
		}

		[Fact]
		public void GameEventDispatcher_DeliversToLiveListenersOnly()
		{
			// live is only made inactive, and it still receives the event, so an inactive listener
			// counts as live.
			Recorder live = new GameObject("live").AddComponent<Recorder>();
			Recorder gone = new GameObject("gone").AddComponent<Recorder>();
			live.gameObject.SetActive(false);
			Object.Destroy(gone.gameObject);
			// The destroyed object goes away at the end of a frame, so one frame runs before the
			// event is sent.
			EngineHost.Frame();

			GameEventDispatcher.GameEvent(ClientEvent.WalletShow, 5);

			Assert.Single(live.Events);
			Assert.Equal(5, live.Events[0].Value[0]);
			Assert.Empty(gone.Events);
			EngineHost.Quit();
		}

		/// <summary>Counts what its queued listener hands on.</summary>
		public class QueueCounter : CyroNor.TunerLife.ServerEventQueueMonoBehaviour
		{
			public int Handled;
			public CyroNor.TunerLife.Net.Server.ServerEventHandler Listener() { return CreateQueuedListener(e => Handled++); }
			public void Process() { ProcessEventQueue(); }
		}

		[Fact]
		public void ServerEventQueue_HandsOnEveryReplyQueuedOnTheReadingThread()
		{
			QueueCounter queue = new GameObject("queue").AddComponent<QueueCounter>();
			CyroNor.TunerLife.Net.Server.ServerEventHandler listener = queue.Listener();
			// The 200000 events come from a second thread while the main loop keeps calling
			// Process; this race is what the test checks.
			System.Threading.Thread reader = new System.Threading.Thread(() => { for (int i = 0; i < 200000; i++) listener(new DataEventArgs(null)); });
			reader.Start();
			while (reader.IsAlive)
				queue.Process();
			// One more pass after the reader ends drains the events it queued between the last
			// check and its exit.
			queue.Process();
			Assert.Equal(200000, queue.Handled);
			EngineHost.Quit();
		}
	}
}
