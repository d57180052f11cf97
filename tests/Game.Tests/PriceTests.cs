using System;
using System.Linq;
using app;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.TestScenes;

namespace Game.Tests
{
	// Prices (J12): the shipped price table, its lookups, and the price UIs.
	public class PriceTests : IDisposable
	{
		public PriceTests()
		{
			Sdm.Clean();
		}

		public void Dispose()
		{
			Sdm.Clean();
		}

		// J12: the set-up loads the shipped table (every label the code names, 0 too: the forced rescue's); a price, a stage's reward and
		// a character's diamond price are found by label or stage; a stage or label without one finds none.
		[Fact]
		public void PriceTableIsLoadedAndLookedUp()
		{
			Sdm.Boot();
			foreach(var label in typeof(PriceLabelDef).GetFields().Where(f => f.IsLiteral).Select(f => (uint)f.GetValue(null)).Append(0u))
			{
				Assert.True(PriceManager.GetPriceInfo(label) != null, label.ToString());
				Assert.Equal(PriceManager.GetPriceInfo(label).Value, PriceManager.GetPriceInfoFromFile(label).Value);
			}
			var life = PriceManager.GetPriceInfo(PriceLabelDef.PRICE_CHARGE_LIFE);
			Assert.True(life.IsDiamond && life.Calc != 1 && life.Value > 0);
			Assert.Equal(PriceLabelDef.PRICE_CHARGE_LIFE, life.GetLabel());
			Assert.Null(PriceManager.GetPriceInfo(12345u));

			var reward = PriceManager.GetStageReward(99);
			Assert.Equal(PriceLabelDef.PRICE_STAGE_REWARD_NO100, reward.GetLabel());
			Assert.Equal(100, reward.RewardStageNo);
			Assert.Null(PriceManager.GetStageReward(100));

			PlayerID player;
			var chara = PriceManager.GetCharaBuyDiamond(19, out player);
			Assert.Equal(PriceLabelDef.PRICE_CHARA_DIA_001, chara.GetLabel());
			Assert.Equal((PlayerID)1, player);
			Assert.Null(PriceManager.GetCharaBuyDiamond(20, out player));
			Assert.Equal(PlayerID.None, player);
		}

		// J12: the game canvas's price dialog (its PricedUI) shows a price and charges it; a diamond price the player can't
		// pay is refused and charges nothing. (SelectPricedUI: the colour purchase of CharaCreateTests.)
		[Fact]
		public void PricedUIChargesAPriceAndRefusesOneThePlayerCantPay()
		{
			Sdm.Boot();
			var priced = GameManager.GameCanvas_.ConfirmPriceUI.GetComponent<PricedUI>();
			Sprite diamond = Field<Sprite>(priced, "icon_diamond_"), coin = Field<Sprite>(priced, "icon_coin_");
			var icon = Field<Image>(priced, "price_icon_image_");

			priced.Apply(PriceManager.GetPriceInfo(PriceLabelDef.PRICE_BOOST_SPEED_UP));
			Assert.Equal(3, Field<NumberText>(priced, "price_number_").Value);
			Assert.Same(diamond, icon.sprite);
			Assert.True(priced.ComputePrice());
			Assert.Equal(2u, PlayData.Diamond);
			Assert.False(priced.ComputePrice());
			Assert.Equal(2u, PlayData.Diamond);

			priced.Apply(PriceManager.GetPriceInfo(PriceLabelDef.PRICE_CHARA_CREATE_PARTS_COLOR_COM));
			Assert.Same(coin, icon.sprite);
			Sdm.Call("AddCoin", 1000);
			Assert.True(priced.ComputePrice());
			Assert.Equal(800u, PlayData.Coin);
			Assert.Equal(2u, PlayData.Diamond);
		}
	}
}
