/*
 * Declares the popup-opening calls the game's UI uses, one method per screen, such as profile,
 * rankings, shop pages, chat, missions and options. Screens that act on data take it as arguments.
 * Screens that end in a choice or purchase also take an Action for reporting the outcome, as
 * OpenSelectStone does with the picked stone.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public interface IPopupManager
{
    void OpenProfile(int uid);
    void OpenRanking();
    void OpenBattleRanking();
    void OpenFriends();
    void OpenInventory();
    void OpenSelectStone(List<PriveRen.Stone> slot, Action<PriveRen.Stone> callback);
    void OpenShop();
    void OpenShopCrystal();
    void OpenShopGold();
    void OpenShopCoupon();
    void OpenDailyReward();
    void OpenChatBox();
    void OpenChatWhisper(int useruid, string name);
    void OpenPlayMode();
    void OpenOption();
    void OpenMusicRanking(PriveRen.Music music, int noteid);
    void OpenMission();
    void OpenStoneInfo(PriveRen.Stone stone);
    void OpenMusicInfo(PriveRen.Music music, PriveRen.Note note);
    void OpenGradeInfo();
    void OpenBuyStone(PriveRen.Stone stone, UIStoneInfo.PriceType type, int price, Action onBuyStone);
    void OpenUnequipStone(PriveRen.Stone stone, Action onUnequip);
    void OpenChallengeRequest(int useruid, string name, string nation, int sp, int bp, string image);
    void OpenVisualizerOption();
    void OpenSoundSync();
    void OpenCredits();
}
