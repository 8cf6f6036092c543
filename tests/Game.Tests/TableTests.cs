/*
 * Builds a table bundle from the tables CSV folder into a fresh data folder, loads it through
 * GameApp's coroutine, and checks sample rows from the music, level and shop tables.
 */
using System.IO;
using PriveRen;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class TableTests
{
	[Fact]
	public void BundleMadeFromTheCsvLoadsThroughGameApp()
	{
		string dataPath = TestGame.Start();
		string bundlePath = TableBundle.Make(Path.Combine(GameHost.FindAssets(), "tables"), dataPath, 1);

		GameApp.StartCoroutine(GameApp.LoadTable(AssetBundle.LoadFromFile(bundlePath)));
		// The load runs as a coroutine, so frames are stepped until isInitTable is set, giving up
		// after 10.
		for (int i = 0; i < 10 && GameApp.isInitTable == false; ++i) EngineLoop.Step();

		Assert.True(GameApp.isInitTable);
		Assert.Equal("Night Drive", Music.Find(2).title);
		Assert.Equal("song002_hard", Music.FindNote(2, (int)MusicMode.HARD).fileName);
		// These two checks place the level boundary between 999 and 1000.
		Assert.Equal(1, GameApp.levelTable.GetLevel(999));
		Assert.Equal(2, GameApp.levelTable.GetLevel(1000));
		ShopItem gold = GameApp.shopTable.goldItems.Find(item => item.productID == "gold_1000");
		Assert.Equal(ShopItem.Payment.CRYSTAL, gold.payment);
		Assert.Equal(10, gold.price);
	}
}
