/*
 * Tests of the lodge, shop and gear pages. Each test saves a diver into a KnownCave, presses
 * Continue, then clicks labelled controls and checks the printed screen or the game's inventory
 * indexes. Owning sets up a diver who holds items but wears none. Wear, used by the other tests,
 * also equips the items and fills the tanks.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// The rules behind the lodge, the shop and the gear page.
public class LodgeRules
{
    /// <summary>
    /// Each name is looked up by its exact name in game.items and added once per occurrence, so a
    /// repeated name gives that many copies.
    /// </summary>
    static Session Owning(params string[] names)
    {
        return Session.Continue(new KnownCave(), game =>
        {
            foreach (var name in names)
            {
                game.AddItem(Array.FindIndex(game.items, item => item.name == name));
            }
        });
    }

    [Fact]
    public void ShopShowsItemsPricedUnderTwiceTheCashAndBuysOnlyWhatTheCashCovers()
    {
        using (var session = Owning())
        {
            session.Click("Shop");
            // With $1000 of cash, the $1250 regulator is listed because it is under $2000, but it
            // can't be bought.
            Assert.Equal("Professional Regulator | Produces few bubbles. Supports four tank. | $1250 | Buy (disabled) | Not owned. (disabled)", session.Line("Professional Regulator"));
            Assert.DoesNotContain("Technical Harness", session.screen);
            session.Click("Buy", "Standard Harness");
            // Buying the harness leaves $200. The $300 console stays listed because it is under
            // $400, but it is disabled. The $200 regulator can be bought, since cash equal to the
            // price is enough.
            Assert.Contains("Cash: $200", session.screen);
            Assert.DoesNotContain("Basic Harness", session.screen);
            Assert.EndsWith("| $300 | Buy (disabled) | Not owned. (disabled)", session.Line("Imperial SPG Console"));
            Assert.EndsWith("| $200 | Buy | Not owned. (disabled)", session.Line("Standard Regulator"));
        }
    }

    [Fact]
    public void ShopRefusesToBuyWhileTheInventoryIsFull()
    {
        // 127 knives fill the inventory, so Buy reads Too many items. Selling one for $2 frees a
        // slot and enables Buy again.
        using (var session = Owning(Enumerable.Repeat("Steak Knife", 127).ToArray()))
        {
            session.Click("Shop");
            Assert.EndsWith("| $5 | Too many items (disabled) | Sell 1 (of 127) for $2", session.Line("Steak Knife"));
            session.Click("Sell", "Steak Knife");
            Assert.Contains("Cash: $1002", session.screen);
            Assert.EndsWith("| $5 | Buy | Sell 1 (of 126) for $2", session.Line("Steak Knife"));
        }
    }

    [Fact]
    public void GearPageSaysWhatIsMissing()
    {
        using (var session = Owning("Basic Regulator"))
        {
            // Each disabled control names what it lacks: a tank needs both a harness and a
            // regulator, and an accessory needs a harness.
            Assert.Contains("None owned | [1] Change Harness (disabled)\nNothing | [2] Change Regulator\nNo harness & regulator | [3] Change Tank (disabled)\nNo harness | [4] Change Accessory (disabled)\n[5] Return to Lodge", session.Click("Change Gear"));
            session.Click("Change Regulator");
            Assert.Contains("No harness. | [3] Change Tank (disabled)", session.Click("Select", "Basic Regulator"));
        }
    }

    [Fact]
    public void GearPageOffersTheTanksThatHarnessAndRegulatorBothCarryAndTheHarnessDRings()
    {
        // The Technical Harness with the Basic Regulator gives one tank slot and five accessory
        // slots. The second session, with the Technical Regulator, shows two tank slots, each full
        // at 3015 PSI.
        using (var session = Session.Continue(new KnownCave(), game => Session.Wear(game, "Compressed Air", "Technical Harness", "Basic Regulator", "Aluminum-80")))
        {
            session.Click("Change Gear");
            Assert.Single(Regex.Matches(session.screen, "Change Tank"));
            Assert.Equal(5, Regex.Matches(session.screen, "Change Accessory").Count);
        }
        using (var session = Session.Continue(new KnownCave(), game => Session.Wear(game, "Compressed Air", "Technical Harness", "Technical Regulator", "Aluminum-80", "Aluminum-80")))
        {
            session.Click("Change Gear");
            Assert.Contains("Aluminum-80 (Compressed Air) | 3015 /3015 PSI | [3] Change Tank | [4] Fill\nAluminum-80 (Compressed Air) | 3015 /3015 PSI | [5] Change Tank | [6] Fill", session.screen);
            // A tank worn in the other slot is not offered.
            Assert.Single(Regex.Matches(session.Click("Change Tank"), "Aluminum-80"));
        }
    }

    [Fact]
    public void FillingATankNeedsTheGasPrice()
    {
        // With exactly $20, the $20 Nitrox fill is enabled and the $50 gas is not.
        using (var session = Session.Continue(new KnownCave(), game =>
        {
            Session.Wear(game, "Compressed Air", "Basic Harness", "Basic Regulator", "Aluminum-80");
            game.playerCash = 20;
        }))
        {
            session.Click("Change Gear");
            session.Click("Fill");
            Assert.Contains("Nitrox68/32 | 32% oxygen, 68% nitrogen. Safe to 100'/30m, less chance of narcosis. | $20 | [2] Fill\n", session.screen);
            Assert.Contains("$50 | [3] Fill (disabled)", session.screen);
        }
    }

    [Fact]
    public void SellingFromTheSelectionRefillsItAndFollowsTheBackFilledItem()
    {
        // Setup charges nothing, so selling a tank for $66 lifts the cash from $1000 to $1066.
        // Selling the spare tank moves the last item, which is the worn tank, into its place.
        // tankIndexes[0] then follows it to index 1. After the second sale, the tank slot reads
        // Nothing.
        using (var session = Session.Continue(new KnownCave(), game =>
        {
            game.AddItem(Array.FindIndex(game.items, item => item.name == "Aluminum-80"));
            Session.Wear(game, "Compressed Air", "Basic Harness", "Basic Regulator", "Aluminum-80");
        }))
        {
            session.Click("Change Gear");
            session.Click("Change Tank");
            Assert.Equal(2, Regex.Matches(session.screen, "Aluminum-80").Count);
            session.Click("Sell", "Aluminum-80");
            Assert.Contains("$1066", session.screen);
            Assert.Contains("Aluminum-80 | A common recreational tank with 80ft^3 gas capacity. | [2] Select | [3] Sell for $66", session.screen);
            Assert.Equal(1, session.game.tankIndexes [0]);
            session.Click("Sell", "Aluminum-80");
            Assert.DoesNotContain("Aluminum-80", session.screen);
            Assert.Contains("Nothing () | [3] Change Tank", session.Click("Cancel"));
        }
    }

    [Fact]
    public void SellingAnItemBackFillsTheWornIndexesWithTheLastItem()
    {
        // The asserted indexes fit this trace: index 0 is already taken, the Basic Harness is at
        // 1, and the worn items are at 2 to 5. Selling index 1 moves the Compass from 5 to 1,
        // while the harness, regulator and tank keep 2, 3 and 4.
        using (var session = Session.Continue(new KnownCave(), game =>
        {
            game.AddItem(Array.FindIndex(game.items, item => item.name == "Basic Harness"));
            Session.Wear(game, "Compressed Air", "Standard Harness", "Basic Regulator", "Aluminum-80", "Compass");
        }))
        {
            session.Click("Shop");
            session.Click("Sell", "Basic Harness");
            var game = session.game;
            Assert.Equal(new[] { 2, 3, 4, 1 }, new[] { game.harnessIndex, game.regulatorIndex, game.tankIndexes [0], game.dRingIndexes [0] });
            Assert.Equal("Compass", game.inventory [game.dRingIndexes [0]].name);
            session.Click("Return to Lodge");
            Assert.Contains("Standard Harness | [1] Change Harness", session.Click("Change Gear"));
            Assert.Contains("Compass | [5] Change Accessory", session.screen);
        }
    }

    [Fact]
    public void LodgeReportsOneRelicAndTheEmptyCave()
    {
        // With one relic left and one relic pending, the lodge reports the $300 sale and the empty
        // cave together.
        var cave = new KnownCave { relicsRemaining = 1 };
        using (var session = Session.Continue(cave, game =>
        {
            game.playerPendingCash = 300;
            game.playerPendingRelicsRecovered = 1;
        }))
        {
            Assert.Contains("Your relic sold for $300. The cave is empty of Yendori relics! Congratulations! | [1] Shop", session.screen);
        }
    }
}
