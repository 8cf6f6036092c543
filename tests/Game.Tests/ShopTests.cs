using System;
using System.Collections.Generic;
using System.Linq;
using PriveRen;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

// Shop, crystal purchase, stones, daily reward and redeem, each with a new guest account that logs in to MainScene.
[Collection("engine")]
public class ShopTests
{
	/// <summary>
	/// Counter added to every account name that EnterMain makes. Being static, it is shared by all
	/// tests of the class, and the "engine" collection keeps xUnit from running those tests in
	/// parallel.
	/// </summary>
	static int s_count;

	// A new account, then the app started again on its data folder: MainScene, and the menu's popup manager.
	static UIMainPopup EnterMain()
	{
		// The name is "Shop", the tick count modulo 10000, "x" and the counter. For example, tick
		// 123456789 on the third call gives "Shop6789x3". The counter keeps two accounts made
		// within the same modulo window apart.
		TestGame.CreateAccount("Shop" + Environment.TickCount % 10000 + "x" + ++s_count);
		EngineLoop.Reset();
		GameHost.Start(Application.persistentDataPath, TestServer.url);
		// Waits up to 10 seconds until the main scene manager exists and its main mode is active.
		// The null check comes first, so mainMode is never read before the scene has loaded. The
		// assert makes a timeout fail here and not in a later step.
		Assert.True(TestGame.StepUntil(() => UIMainSceneManager.instance != null && UIMainSceneManager.instance.mainMode.activeSelf, 10));
		Frames(0.2f);
		// FindObjectOfType looks only at active objects, so this returns null if the menu's popup
		// manager is not up yet.
		return UnityEngine.Object.FindObjectOfType<UIMainPopup>();
	}

	/// <summary>
	/// Runs frames for the given time. The condition never turns true, so StepUntil always runs
	/// until its limit, and its result is ignored.
	/// </summary>
	static void Frames(float seconds) { TestGame.StepUntil(() => false, seconds); }

	static List<T> Shown<T>() where T : Component
	{
		// Keeps only components whose object is active in the hierarchy, so rows of a hidden tab
		// or list are not counted.
		return UnityEngine.Object.FindObjectsOfType<T>().Where(c => c.gameObject.activeInHierarchy).ToList();
	}

	static UIShopPanel OpenShop(UIMainPopup popup)
	{
		popup.OpenShop();
		var panel = UnityEngine.Object.FindObjectOfType<UIShopPanel>();
		// Waits up to 5 seconds for the panel's contents object. The panel is looked up once,
		// right after OpenShop, so it must already exist by then.
		Assert.True(TestGame.StepUntil(() => panel.contentsObject.activeSelf, 5));
		return panel;
	}

	// A tab of the shop, shown by its toggle (UIShopGold: OnToggleGold).
	static T Tab<T>(GameObject list) where T : MonoBehaviour
	{
		// The toggle's name is the type name with the "UIShop" prefix cut off. For example,
		// UIShopCoupon gives "call UIShopPanel.OnToggleCoupon".
		TestGame.Do("call UIShopPanel.OnToggle" + typeof(T).Name.Substring("UIShop".Length));
		Frames(0.3f);
		// The component is read from the list object passed in, so the caller must pass the list
		// that belongs to T.
		return list.GetComponent<T>();
	}

	static string Price(UIShopGoldItem row) { return row.itemPrice.labelPrice.text; }

	/// <summary>
	/// Single throws unless exactly one shown gold row has this name, so names must be unique among
	/// the visible rows.
	/// </summary>
	static UIShopGoldItem GoldRow(string name) { return Shown<UIShopGoldItem>().Single(r => r.itemName.text == name); }

	[Fact]
	public void ShopTabsListTheTableAndTheLiveOffers()
	{
		var panel = OpenShop(EnterMain());

		Tab<UIShopGold>(panel.goldList);
		var gold = Shown<UIShopGoldItem>();
		Assert.Equal(GameApp.shopTable.goldItems.Count, gold.Count);
		Assert.Equal("5", Price(GoldRow("1,000 Gold")));				// the first-purchase offer, for 10
		Assert.Equal("10", GoldRow("1,000 Gold").itemPrice.labelOldPrice.text);
		Assert.Equal("50", Price(GoldRow("5,500 Gold")));
		Assert.False(GoldRow("5,500 Gold").itemEvent.eventObject.activeSelf);

		Tab<UIShopCoupon>(panel.couponList);
		var coupons = Shown<UIShopCouponItem>();
		Assert.Equal(GameApp.shopTable.couponItems.Count, coupons.Count);
		var prices = coupons.Select(r => r.itemPrice.labelPrice.text).ToList();
		Assert.Contains("40", prices);			// coupon_pack's live offer, for 60
		Assert.Contains("60", coupons.Select(r => r.itemPrice.labelOldPrice.text));
		Assert.Contains("10", prices);			// coupon_easy_5 at its own price: its offer is over
		Assert.DoesNotContain("5", prices);

		Tab<UIShopStone>(panel.stoneList);	// all stones, then each filter its kind
		Func<string, string> stones = filter =>
		{
			TestGame.Do("call UIShopStone.OnToggle" + filter);
			// The names are sorted before they are joined, so row order does not matter.
			// Duplicates stay, as in the two Heal Stone rows.
			return string.Join(",", Shown<UIShopStoneItem>().Select(r => r.itemName.text).OrderBy(n => n));
		};
		// The tuple calls the Self, Damage and Disturb filters in that order, and one assert
		// compares all three results.
		Assert.Equal(("Heal Stone,Heal Stone,Shield Stone", "Bomb Stone,Meteor Stone", "Speed Stone"), (stones("Self"), stones("Damage"), stones("Disturb")));
		// Counting the All filter's names against the table's stone items checks that no filter is
		// left on.
		Assert.Equal(GameApp.shopTable.stoneItems.Count, stones("All").Split(',').Length);
	}

	[Fact]
	public void BuyingWithCrystalsOrGoldChangesTheCurrenciesCouponsAndStones()
	{
		var popup = EnterMain();
		var panel = OpenShop(popup);
		// Snapshot taken before any purchase. Every later check counts from these values.
		int crystal = Me.crystal, goldBefore = Me.gold, stones = Me.stones.Count, easy = Me.GetCoupons(MusicMode.EASY);

		// gold for crystals: the first-purchase offer
		var goldTab = Tab<UIShopGold>(panel.goldList);
		GoldRow("1,000 Gold").SendMessage("OnClick");
		goldTab.purchaseBox.msgbox.OnButtonOK();
		// The purchase is answered over frames, so the test waits on the gold change before it
		// looks at crystals.
		Assert.True(TestGame.StepUntil(() => Me.gold == goldBefore + 2000, 5));
		Assert.Equal(crystal - 5, Me.crystal);

		// coupons for crystals, and a package (the coupon pack's offer)
		var couponTab = Tab<UIShopCoupon>(panel.couponList);
		Frames(0.3f);
		// The first coupon row priced 10. By the tab test this is coupon_easy_5, and it adds 5
		// easy coupons.
		Shown<UIShopCouponItem>().First(r => r.itemPrice.labelPrice.text == "10").SendMessage("OnClick");
		couponTab.purchaseBox.msgbox.OnButtonOK();
		Assert.True(TestGame.StepUntil(() => Me.GetCoupons(MusicMode.EASY) == easy + 5, 5));
		Frames(0.3f);
		// The row priced 40 leads to a package list instead of a confirm box. The purchase is then
		// sent through UIShopPackagePurcase.
		Shown<UIShopCouponItem>().First(r => r.itemPrice.labelPrice.text == "40").SendMessage("OnClick");
		Assert.Contains(Shown<UIShopPackageItem>(), x => x.labelName.text.StartsWith("Extreme Coupons 2 "));
		TestGame.Do("call UIShopPackagePurcase.OnButtonPurchase");
		// This check is absolute, not relative. It relies on a new account holding 3 extreme
		// coupons before the pack adds 2.
		Assert.True(TestGame.StepUntil(() => Me.GetCoupons(MusicMode.EXTREME) == 3 + 2, 5));
		// The pack also adds 5 easy coupons, on top of the 5 bought just before.
		Assert.Equal(easy + 10, Me.GetCoupons(MusicMode.EASY));
		// Crystals spent: 5 for the gold offer, 10 for the coupons and 40 for the pack.
		Assert.Equal(crystal - 5 - 10 - 40, Me.crystal);

		// a stone for gold, through the stone's info box
		Tab<UIShopStone>(panel.stoneList);
		// Stone 10001 is looked up only for its display name, which matches the row.
		var heal = GameApp.stoneTable.Find(10001);
		Shown<UIShopStoneItem>().First(r => r.itemName.text == heal.name).SendMessage("OnClick");
		Shown<UIStoneInfo>().Single().OnButtonBuy();
		Assert.True(TestGame.StepUntil(() => Me.stones.Count == stones + 1, 5));
		// The gold gained from the offer, less the heal stone's 1000 gold.
		Assert.Equal(goldBefore + 2000 - 1000, Me.gold);

		// the first-purchase offer is at its limit: not shown when the shop opens again
		panel.OnButtonClose();
		Frames(0.5f);
		panel = OpenShop(popup);
		Tab<UIShopGold>(panel.goldList);
		// Once the shop is reopened, the 1,000 Gold row shows its regular price of 10 and no
		// longer the offer's 5.
		Assert.Equal("10", Price(GoldRow("1,000 Gold")));
	}

	[Fact]
	public void NotEnoughCurrencyIsRefusedBeforeAnyRequest()
	{
		var panel = OpenShop(EnterMain());
		int gold = Me.gold;
		Tab<UIShopStone>(panel.stoneList);
		var speed = GameApp.stoneTable.Find(10007);		// 3000 gold, more than the account has
		Shown<UIShopStoneItem>().First(r => r.itemName.text == speed.name).SendMessage("OnClick");
		Shown<UIStoneInfo>().Single().OnButtonBuy();

		// With no "purchase" wait entry, no request was sent.
		Assert.False(UIInputWait.Contains("purchase"));
		Assert.True(panel.msgboxNotEnoughGold.isOpened);
		Frames(0.5f);
		Assert.Equal(gold, Me.gold);
		// The user stays Busy while the not-enough box is open. Its OK returns the user to
		// StandBy.
		Assert.Equal(UserStatus.Busy, Me.status);
		panel.msgboxNotEnoughGold.OnButtonOK();
		Assert.Equal(UserStatus.StandBy, Me.status);

		// through a confirm box, which closes itself after OK: the not-enough box stays until its own OK
		Me.crystal = 5;
		Tab<UIShopCoupon>(panel.couponList);
		Shown<UIShopCouponItem>().First(r => r.itemPrice.labelPrice.text == "10").SendMessage("OnClick");
		TestGame.Do("call UIMessageBox.OnButtonOK");
		Frames(0.5f);
		// Single also proves that only one message box is shown: the confirm box has closed
		// itself.
		Assert.Equal("Not enough crystals.", Shown<UIMessageBox>().Single().labelMessage.text);
		TestGame.Do("call UIMessageBox.OnButtonOK");
		Assert.Equal(UserStatus.StandBy, Me.status);
	}

	[Fact]
	public void CrystalPurchaseFailsUnpaidAndCancelsThenPaysWhenTheStoreIsPaid()
	{
		var popup = EnterMain();
		var panel = OpenShop(popup);
		var tab = Tab<UIShopCrystal>(panel.crystalList);
		int crystal = Me.crystal;
		// Re-finds the row of the table's first crystal item on each call instead of keeping the
		// component.
		UIShopCrystalItem Row() { return Shown<UIShopCrystalItem>().First(r => r.itemName.text == GameApp.shopTable.crystalItems[0].name); }

		Row().SendMessage("OnClick");
		tab.purchaseBox.msgbox.OnButtonOK();
		// While UnityPurchasing.paid is false, the store's failure reaches the error box as the
		// text "PurchasingUnavailable".
		Assert.True(TestGame.StepUntil(() => tab.msgboxPurchaseError.labelMessage.text == "PurchasingUnavailable", 5));
		// After the cancel, no crystal_60 is left in the payload, no purchase is processing and
		// the crystal count is unchanged.
		Assert.False(Me.payload.Contains("crystal_60"));		// cancelled
		Assert.False(IAPManager.IsPurchaseProcessing);
		Assert.Equal(crystal, Me.crystal);
		tab.msgboxPurchaseError.OnButtonOK();
		Frames(0.3f);

		// The paid flag is static. The finally block clears it even if an assert throws, so later
		// tests in the collection see the unpaid store.
		UnityPurchasing.paid = true;
		try
		{
			Row().SendMessage("OnClick");
			tab.purchaseBox.msgbox.OnButtonOK();
			Assert.True(TestGame.StepUntil(() => Me.crystal == crystal + 60, 5));
			Assert.False(Me.payload.Contains("crystal_60"));
			// The paid purchase is not left incomplete, and the 60 crystals arrived.
			Assert.False(IAPManager.IsIncomplete("crystal_60"));
		}
		finally
		{
			UnityPurchasing.paid = false;
		}
	}

	/// <summary>
	/// Stones of the visible inventory slots. Empty slots, whose stone is null, are skipped.
	/// </summary>
	static List<Stone> SlotStones() { return Shown<UIStoneInvenSlot>().Where(x => x.stone != null).Select(x => x.stone).ToList(); }

	static void Select(Stone stone)
	{
		// Slots are matched by uid, not by reference, because Me.stones can hold objects other
		// than the slots' own.
		var slot = Shown<UIStoneInvenSlot>().First(x => x.stone != null && x.stone.uid == stone.uid);
		slot.toggle.value = true;	// a touch on the slot
	}

	[Fact]
	public void StonesFilterEquipShowDiscardRefineAndReset()
	{
		var popup = EnterMain();
		popup.OpenInventory();
		var inven = Shown<UIStoneInven>().Single();
		Assert.True(TestGame.StepUntil(() => SlotStones().Count == Me.stones.Count, 5));

		// filter: damage stones only
		TestGame.Do("call UIStoneInven.OnToggleDamage");
		// The Damage filter must show exactly the stones whose attribute IsDamage reports.
		Assert.True(TestGame.StepUntil(() => SlotStones().Count == Me.stones.Count(x => x.attribute.IsDamage()), 5));
		TestGame.Do("call UIStoneInven.OnToggleAll");
		Assert.True(TestGame.StepUntil(() => SlotStones().Count == Me.stones.Count, 5));

		// info, its refine count, mana cost and cooldown named; the refine panel is closed until opened
		var heal = Me.stones.First(x => x.attribute == PrimaryAttribute.Heal && x.type != StoneType.Item);
		Assert.False(inven.stoneRefine.gameObject.activeSelf);
		Select(heal);
		Assert.Equal(heal.name, inven.stoneInfo.stoneName.text);
		// Carriage returns are removed so the check does not depend on line endings. The text
		// keeps its color tags.
		Assert.Contains("Refined : [ffffff]0[-] / [ffffff]2[-]\nMana cost : [ffffff]30[-]\nCooldown : [ffffff]20 sec", inven.stoneInfo.attrInfo.mainAtrribute.text.Replace("\r", ""));

		// refine with a refine point: a new attribute that the table allows on the stone's skill, in its range, shown; then reset
		int refine = Me.refine;
		// The first call opens the refine panel from the info box, and the second spends the
		// refine point.
		inven.stoneInfo.OnButtonRefine();
		inven.stoneRefine.OnButtonRefine();
		// Until the reply arrives, secondary may be null. The null count does not equal 1, so the
		// wait goes on.
		Assert.True(TestGame.StepUntil(() => Me.stones.Single(x => x.uid == heal.uid).secondary?.Count == 1, 5));
		Assert.Equal(refine - 1, Me.refine);
		var added = Me.stones.Single(x => x.uid == heal.uid).secondary.Single();
		// The CSV row whose first column is the new attribute's numeric key.
		var row = System.IO.File.ReadAllLines(System.IO.Path.Combine(GameHost.FindAssets(), "tables", "AttributeTable.csv")).Select(l => l.Split(',')).Single(r => r[0] == ((int)added.Key).ToString());
		Assert.Contains(added.Key, GameApp.skillTable.GetAttachableAttributs(heal).Select(x => x.attr));
		// The bounds sit at fixed offsets from the row's end. For example, with 12 columns and
		// grade 3, the low bound is column 4 and the high bound is column 7.
		Assert.InRange(added.Value.value, int.Parse(row[row.Length - 8]), int.Parse(row[row.Length - 8 + heal.grade]));
		Assert.True(TestGame.StepUntil(() => inven.stoneRefine.refineComplete.labelDesc.text != "", 5));
		TestGame.Do("call UIMessageBox.OnButtonOK");
		Frames(0.3f);
		inven.stoneRefine.OnButtonReset();
		TestGame.Do("call UIMessageBox.OnButtonOK");
		// `?? 0` counts a null secondary as no attributes, so either form of the reset passes.
		Assert.True(TestGame.StepUntil(() => (Me.stones.Single(x => x.uid == heal.uid).secondary?.Count ?? 0) == 0, 5));

		// the refine panel closed, a stone discarded for a refine point
		TestGame.Do("call UIStoneInvenRefine.OnButtonCancel");
		var meteor = Me.stones.First(x => x.attribute == PrimaryAttribute.Meteor && x.type != StoneType.Item);
		Select(meteor);
		inven.stoneInfo.OnButtonDestroy();
		TestGame.Do("call UIMessageBox.OnButtonOK");
		// The refine spent one point and the discard returned one, so the count is back at its
		// value before the refine.
		Assert.True(TestGame.StepUntil(() => Me.refine == refine, 5));
		Assert.DoesNotContain(Me.stones, x => x.uid == meteor.uid);
		inven.OnButtonClose();
		Frames(0.5f);

		// equip to a mode's slot: the inventory in equip mode hands the stone to the mode, which keeps it
		popup.OpenSelectStone(new List<Stone>(), stone => Me.SetStoneSlot("battle", 0, stone));
		Assert.True(TestGame.StepUntil(() => SlotStones().Count == Me.stones.Count, 5));
		Select(heal);
		Assert.True(inven.isCanEquip);
		inven.stoneInfo.OnButtonEquip();
		// The slot is saved in the prefs under stone_set_battle_0 as the stone's uid.
		Assert.Equal(heal.uid, GamePrefs.GetInt("stone_set_battle_0", 0));
		Assert.Equal(heal.uid, Me.GetStoneSlot("battle", 0).uid);
	}

	/// <summary>
	/// The DateTimeOffset constructor reads a Local or Unspecified DateTime as local time and a Utc
	/// one as UTC, and the result is given in Unix milliseconds.
	/// </summary>
	static long Ms(DateTime local) { return new DateTimeOffset(local).ToUnixTimeMilliseconds(); }

	[Fact]
	public void DailyRewardStepsGetReadyAsServerTimePassesAndTakingOnePays()
	{
		var popup = EnterMain();
		popup.OpenDailyReward();
		var panel = Shown<UIDailyReward>().Single();
		var second = Shown<UIDailyRewardItem>().Single(x => x.dailyStep == 2);
		Assert.Equal(UserDailyReward.Step.Step1Ready, Me.dailyReward.step);		// the first step has no wait

		int gold = Me.gold;
		panel.OnButtonReward();
		// The first step pays its table gold, shown in the reward popup as 100.
		Assert.True(TestGame.StepUntil(() => Me.gold == gold + GameApp.dailyRewardTable.Find(1).gold, 5));
		Assert.Equal("100", Shown<UIOpenReward>().Single().rewardGold.labelGold.text);
		Assert.Equal(UserDailyReward.Step.Step2Progress, Me.dailyReward.step);
		Assert.True(second.progressObject.activeSelf);

		try
		{
			// Moves server time past step 2's interval by one minute. The interval is in minutes,
			// since it goes to AddMinutes.
			ServerTime.Reset(Ms(ServerTime.Now.AddMinutes(GameApp.dailyRewardTable.Find(2).interval + 1)));
			Assert.True(TestGame.StepUntil(() => Me.dailyReward.step == UserDailyReward.Step.Step2Ready, 3));
			Assert.True(second.rewardObject.activeSelf);
		}
		finally
		{
			// Restores server time in the finally block, even when the wait fails.
			ServerTime.Reset(Ms(DateTime.Now));
		}
	}

	[Fact]
	public void RedeemPaysAGoodCodeSaysAUsedOneAndLocksAfterWrongOnes()
	{
		var popup = EnterMain();
		popup.OpenOption();
		var options = Shown<UIGameOptions>().Single();
		var redeem = options.redeemObject.GetComponent<UISettingRedeem>();
		// The first box gets only two characters, so the accept button stays disabled.
		TestGame.Do("call UIGameOptions.OnButtonRedeem", "type AB", "type 1234");	// a half short: its accept takes no touch
		var screen = new System.IO.StringWriter();
		GameHost.Execute("call UISettingRedeem.OnButtonAccept", screen);
		// Execute writes the engine's answer to the writer, and for a disabled button that answer
		// is the message checked here.
		Assert.Equal("acceptButton is disabled", screen.ToString().Trim());
		TestGame.Do("call UISettingRedeem.OnButtonClose", "wait 0.3", "call UIGameOptions.OnButtonRedeem");	// opened again, empty
		void Send(string code)
		{
			// Splits the code around its dash. For example, "gold-1000" types "gold" and then
			// "1000".
			TestGame.Do("type " + code.Substring(0, 4), "type " + code.Substring(5), "call UISettingRedeem.OnButtonAccept");
			// A cleared first input is taken as the reply having been handled.
			Assert.True(TestGame.StepUntil(() => redeem.enableObject.inputCoupon1.value == "", 5));
		}

		int gold = Me.gold;
		Send("gold-1000");
		Assert.Equal(gold + 1000, Me.gold);
		Assert.Equal("1,000", Shown<UIOpenReward>().Single().rewardGold.labelGold.text);
		// The same code in capitals counts as already used, and it pays nothing more.
		Send("GOLD-1000");
		Assert.True(redeem.msgboxAlreadyUsed.isOpened);
		Assert.Equal(gold + 1000, Me.gold);

		// Sends NOPE-0000 through NOPE-3000.
		for (int i = 0; i < 4; i++) Send("NOPE-" + i + "000");
		Assert.True(redeem.enableObject.gameObject.activeSelf);			// four wrong codes: not locked yet
		Send("NOPE-9999");
		Assert.False(redeem.enableObject.gameObject.activeSelf);
		Assert.True(redeem.disableObject.gameObject.activeSelf);
		Assert.StartsWith("try again in 6", redeem.disableObject.labelTime.text);		// an hour
		// The lock holds for at least 59 minutes of server time.
		Assert.True(Me.redeemResetTime > ServerTime.Now.AddMinutes(59));
	}

	// The shop's check before a purchase: the offer's price when bought as the offer, in the item's own currency.
	[Fact]
	public void PriceCheckTakesTheOfferPriceInTheItemsCurrency()
	{
		var panel = OpenShop(EnterMain());
		// Searches the gold, coupon and stone lists. Single throws if the id is missing or appears
		// twice.
		ShopItem Item(string id) { return GameApp.shopTable.goldItems.Concat(GameApp.shopTable.couponItems).Concat(GameApp.shopTable.stoneItems).Single(i => i.productID == id); }
		bool Buy(string id, ShopEvent offer = null)
		{
			panel.RequestPurchase(Item(id), offer);
			// A "purchase" wait entry means a request went out. With no entry, the price check
			// refused the purchase.
			bool sent = UIInputWait.Contains("purchase");
			if (sent) Assert.True(TestGame.StepUntil(() => UIInputWait.Contains("purchase") == false, 5));
			// The complete box is confirmed after every attempt, whether or not it was sent.
			panel.msgboxPurchaseComplete.OnButtonOK();
			Frames(0.2f);
			return sent;
		}

		Assert.True(Buy("gold_5500") && Buy("coupon_extreme_5") && Buy("coupon_normal_5"));
		// From 100 crystals: 50, 30 and 15 spent leaves 5.
		Assert.Equal(100 - 50 - 30 - 15, Me.crystal);
		// This item costs 10 crystals and only 5 are left, so no request is sent.
		Assert.False(Buy("coupon_easy_5"));						// 10 crystals
		Assert.Equal(5, Me.crystal);
		var offer = ShopEventManager.FindItems("gold_1000").Single();	// 5 crystals instead of 10
		int gold = Me.gold;
		// Bought as the offer, it costs 5 crystals, which brings the count to 0 and still pays
		// 2000 gold.
		Assert.True(Buy("gold_1000", offer));
		Assert.Equal(0, Me.crystal);
		Assert.Equal(gold + 2000, Me.gold);
		Assert.True(Buy("stone_heal_item"));					// 1500 gold: no crystal needed
		Assert.Equal(gold + 2000 - 1500, Me.gold);
	}

	static UserDailyReward.Step StepAfter(int order, DateTime received)
	{
		// Login data with an empty profile and last reward. Only the daily reward's order and
		// receive time are filled in.
		var data = new PriveRen.Network.LoginData { profile = new PriveRen.Network.LoginData.Profile(), lastreward = new PriveRen.Network.LoginData.LastReward() };
		data.profile.dailyreward = new PriveRen.Network.LoginData.Profile.DailyReward { order = order, recvtime = Ms(received) };
		var reward = new UserDailyReward();
		reward.Login(data);
		return reward.step;
	}

	// A step is ready its table interval after the previous one was taken; a new day starts again at the first.
	[Fact]
	public void DailyRewardStepRules()
	{
		// The tables are loaded by a login, so an account is entered only if no earlier test has
		// already loaded them.
		if (GameApp.isInitTable == false) EnterMain();
		var now = ServerTime.Now;
		int third = GameApp.dailyRewardTable.Find(3).interval;
		Assert.Equal(UserDailyReward.Step.Step1Ready, StepAfter(0, new DateTime(1970, 1, 1)));
		// A reward taken before today starts again at step 1, even after order 2.
		Assert.Equal(UserDailyReward.Step.Step1Ready, StepAfter(2, ServerTime.Today.AddMinutes(-1)));
		// Checks only when both test times fall today. For example, with a 60-minute interval at
		// 00:30, these asserts are skipped.
		if (now.AddMinutes(-third - 1) >= ServerTime.Today)
		{
			Assert.Equal(UserDailyReward.Step.Step3Progress, StepAfter(2, now.AddMinutes(-third + 1)));
			Assert.Equal(UserDailyReward.Step.Step3Ready, StepAfter(2, now.AddMinutes(-third - 1)));
		}
		// Taking the table's last order now leaves nothing more, so the step is Done.
		Assert.Equal(UserDailyReward.Step.Done, StepAfter(GameApp.dailyRewardTable.lastOrder, now));
	}
}
