/*
 * Plays the game's jobs through a Session as a player does, with clicks on named buttons, typed
 * text, slides and key presses. Each step asserts on the screen text the call returns, on Game
 * fields or on files in the session's folder. A test starts from a fresh Session at the main menu,
 * from Session.Continue with a callback that edits the game first, or from Session.Dive already in
 * the cave. Cash, positions and gauge readings carry over from step to step, so each assertion
 * depends on the steps before it.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

// One test a job of the game, played as a player does it.
public class JobTests
{
    /// <summary>
    /// One harness, one regulator and one tank, with no gauges, lights, knife or Silt Screws; tests
    /// such as LineTiesToMudOnlyWithSiltScrews rely on that missing gear.
    /// </summary>
    public static readonly string[] Scuba = { "Basic Harness", "Basic Regulator", "Aluminum-80" };

    /// <summary>
    /// Continue is disabled until a diver exists. After NewDiver, a Quit and a fresh Start enable
    /// it, and clicking it opens the lodge menu.
    /// </summary>
    [Fact]
    public void MainMenuContinuesASavedSession()
    {
        using (var session = new Session())
        {
            Assert.Contains("[2] Continue (disabled)", session.screen);
            session.NewDiver("Ann");
            session.Quit();
            session.Start();
            Assert.Contains("[1] New Game | [2] Continue\n", session.screen);
            Assert.Contains("[1] Shop | [2] Change Gear | [3] Dive | [4] Sleep", session.Click("Continue"));
        }
    }

    /// <summary>
    /// "type 1" with no name leaves Start disabled, and "type 1 Ann" enables it. "slide 2 1" moves
    /// the second slider to 1, which shows up as the Female gender hash. Start writes cave.dat and
    /// opens the lodge with $1000.
    /// </summary>
    [Fact]
    public void CreatingADiverOpensTheLodgeWithAThousandDollars()
    {
        using (var session = new Session())
        {
            session.Click("New Game");
            Assert.Contains("[3] Start (disabled)", session.Do("type 1"));
            Assert.Contains("[3] Start\n", session.Do("type 1 Ann"));
            session.Do("slide 2 1");
            Assert.Contains("Dive", session.Click("Start"));
            Assert.Equal(Animator.StringToHash("Female"), session.game.playerGenderHash);
            Assert.True(File.Exists(Path.Combine(session.folder, "cave.dat")));
            Assert.Contains("Cash: $1000", session.Click("Shop"));
        }
    }

    /// <summary>
    /// The pending $500 and the two relics are settled as soon as the lodge opens: cash becomes
    /// 1000 + 500 = 1500, with 98 relics expected to remain. Sleep takes the report off the lodge
    /// screen.
    /// </summary>
    [Fact]
    public void LodgePaysForRelicsAndSleepHidesTheReport()
    {
        var cave = new KnownCave();
        using (var session = Session.Continue(cave, game =>
        {
            game.playerPendingCash = 500;
            game.playerPendingRelicsRecovered = 2;
        }))
        {
            Assert.Contains("Your 2 relics sold for $500. | [1] Shop", session.screen);
            Assert.Equal(1500, session.game.playerCash);
            Assert.Equal(98, session.game.relicsRemaining);
            Assert.StartsWith("[1] Shop", session.Click("Sleep"));
        }
    }

    /// <summary>
    /// Buying the $400 harness takes cash from 1000 to 600. Selling it after a quit and restart
    /// brings cash to 600 + 132 = 732 and the item line to "Not owned", which shows that both the
    /// purchase and the cash were saved.
    /// </summary>
    [Fact]
    public void ShopBuysAndSellsAndSaves()
    {
        using (var session = new Session())
        {
            session.NewDiver("Ann");
            session.Click("Shop");
            Assert.Contains("Cash: $600", session.Click("Buy", "Basic Harness"));
            Assert.Contains("Basic Harness | Supports one tank and two accessories. | $400 | [1] Buy | [2] Sell 1 (of 1) for $132", session.screen);
            session.Quit();
            session.Start();
            session.Click("Continue");
            Assert.Contains("Cash: $600", session.Click("Shop"));
            Assert.Contains("Cash: $732", session.Click("Sell", "Basic Harness"));
            Assert.Contains("Basic Harness | Supports one tank and two accessories. | $400 | [1] Buy | [2] Not owned. (disabled)", session.screen);
            Assert.StartsWith("[1] Shop", session.Click("Return to Lodge"));
        }
    }

    /// <summary>
    /// The items are added but not fitted, so every slot reads Nothing. Change Tank stays disabled
    /// until a regulator is fitted. The fitted tank starts unfilled at 0 of 3015 PSI, and a Nitrox
    /// fill raises it to 3015 and drops cash from 1000 to 980.
    /// </summary>
    [Fact]
    public void GearPageFitsAndFillsTheDiver()
    {
        using (var session = Session.Continue(new KnownCave(), game =>
        {
            foreach (var name in new[] { "Basic Harness", "Basic Regulator", "Aluminum-80", "Compass" })
            {
                game.AddItem(Array.FindIndex(game.items, item => item.name == name));
            }
        }))
        {
            Assert.Contains("Nothing | [1] Change Harness\nNothing | [2] Change Regulator", session.Click("Change Gear"));
            session.Click("Change Harness");
            Assert.Contains("No regulator | [3] Change Tank (disabled)", session.Click("Select", "Basic Harness"));
            session.Click("Change Regulator");
            session.Click("Select", "Basic Regulator");
            session.Click("Change Tank");
            Assert.Contains("Aluminum-80 (Unfilled) | 0 /3015 PSI | [3] Change Tank | [4] Fill", session.Click("Select", "Aluminum-80"));
            session.Click("Fill");
            Assert.Contains("Aluminum-80 (Nitrox68/32) | 3015 /3015 PSI", session.Click("Fill", "Nitrox"));
            Assert.Contains("$980", session.screen);
            session.Click("Change Accessory");
            Assert.Contains("Compass | [5] Change Accessory\nNothing | [6] Change Accessory", session.Click("Select", "Compass"));
            Assert.StartsWith("[1] Shop", session.Click("Return to Lodge"));
        }
    }

    /// <summary>
    /// The diver starts at 16,16,1. Two W presses reach 16,18, and the third is blocked by rock, so
    /// the position stays at 16,18. D then W reaches 17,18, and the rotations, F, turns and moves
    /// that follow end at 17,16,1, where W leaves by the ladder to the lodge.
    /// </summary>
    [Fact]
    public void DiverSwimsFromTheLadderIsBlockedByRockAndLeavesByTheLadder()
    {
        using (var session = Session.Dive(new KnownCave(), "Compressed Air", Scuba))
        {
            Assert.Equal(new[] { 16, 16, 1 }, Cell(session.game));
            Assert.Equal('8', session.Cell(1, 0));
            session.Key("W");
            Assert.Equal('7', session.Cell(-1, 0));
            session.Key("W");
            Assert.Equal('c', session.Cell(1, 0));
            session.Key("W");
            Assert.Equal(new[] { 16, 18, 1 }, Cell(session.game));
            Assert.Equal('k', session.Cell(1, 0));
            session.Key("D");
            session.Key("W");
            Assert.Equal(new[] { 17, 18, 1 }, Cell(session.game));
            foreach (var key in new[] { "shift+D", "shift+A", "shift+W", "shift+S", "F", "D", "W", "W", "D" })
            {
                session.Key(key);
            }
            Assert.Equal(new[] { 17, 16, 1 }, Cell(session.game));
            Assert.Contains("[1] Shop", session.Key("W"));
        }
    }

    /// <summary>
    /// The Rogue Knife makes the cut possible. After the cut, the '~' at Cell(-1, 0) stays on the
    /// map, while shift+Space changes from 32 cyan to 33 red.
    /// </summary>
    [Fact]
    public void LineIsAnchoredFoundAndCut()
    {
        using (var session = Session.Dive(new KnownCave(), "Compressed Air", "Basic Harness", "Basic Regulator", "Aluminum-80", "Rogue Knife"))
        {
            session.Key("W");
            session.Key("W");
            session.Key("Tab");
            Assert.Equal('~', session.Cell(-1, 0));
            Assert.Contains("Feedback: 32 cyan", session.Key("shift+Space"));
            session.Key("shift+Tab");
            Assert.Contains("Feedback: 33 red", session.Key("shift+Space"));
            Assert.Equal('~', session.Cell(-1, 0));
        }
    }

    /// <summary>
    /// The relic placed at relics[2,17,16] shows as 'm' at Cell(1, 0) from the start. W and Space
    /// take it and leave $200 pending, and after S the lodge pays it, so cash becomes 1000 + 200 =
    /// 1200.
    /// </summary>
    [Fact]
    public void RelicTakenFromBelowIsPaidAtTheLodge()
    {
        var cave = new KnownCave();
        cave.relics [2, 17, 16] = 8;
        using (var session = Session.Dive(cave, "Compressed Air", Scuba))
        {
            Assert.Equal('m', session.Cell(1, 0));
            session.Key("W");
            session.Key("Space");
            Assert.Equal(200, session.game.playerPendingCash);
            Assert.Contains("Your relic sold for $200. | [1] Shop", session.Key("S"));
            Assert.Equal(1200, session.game.playerCash);
        }
    }

    /// <summary>
    /// At the start, a full Aluminum-80 reads 3015psi and the compass reads North. The depth gauges
    /// read zero and the bottom timer 00:01, with the spacing compared exactly.
    /// </summary>
    [Fact]
    public void GaugesShowWhatTheWornAccessoriesRead()
    {
        using (var session = Session.Dive(new KnownCave(), "Compressed Air", "Standard Harness", "Basic Regulator", "Aluminum-80",
            "Imprial SPG", "Compass", "Imperial Bottom Timer", "Imperial Safety Comp."))
        {
            Assert.Contains("3015psi  | North \n", session.Key("Q"));
            Assert.Contains("0/0ft ≤0ft OK  | 0/0ft 00:01 \n", session.Key("E"));
        }
    }

    /// <summary>
    /// Ranges 2 and 3 come from the Safety Light and the Hand Light. T switches to the second tank,
    /// set to 40, which reads 1481psi; shift+T returns to the first, which reads 2936psi, below the
    /// 3015psi of a full tank at the start. Alpha1 toggles isBreathHeld with feedback 37 and then
    /// 38, and X gives 36 and adds one to diveMinutes.
    /// </summary>
    [Fact]
    public void DiverChangesLightAndTankHoldsBreathAndWaits()
    {
        using (var session = Session.Continue(new KnownCave(), game =>
        {
            Session.Wear(game, "Compressed Air", "Technical Harness", "Technical Regulator", "Aluminum-80", "Aluminum-80", "Imprial SPG", "Safety Light", "Hand Light");
            game.inventory [game.tankIndexes [1]].gasVolume = 40f;
        }))
        {
            session.Click("Dive");
            Assert.Equal(2f, session.game.playerLight.range);
            session.Key("G");
            Assert.Equal(3f, session.game.playerLight.range);
            session.Key("shift+G");
            Assert.Equal(2f, session.game.playerLight.range);
            Assert.Contains("Feedback: 18 cyan", session.Key("T"));
            Assert.Contains("1481psi", session.Key("Q"));
            Assert.Contains("Feedback: 19 cyan", session.Key("shift+T"));
            Assert.Contains("2936psi", session.Key("Q"));
            Assert.Contains("Feedback: 37 cyan", session.Key("Alpha1"));
            Assert.True(session.game.isBreathHeld);
            Assert.Contains("Feedback: 38 cyan", session.Key("Alpha1"));
            int minutes = session.game.diveMinutes;
            Assert.Contains("Feedback: 36 cyan", session.Key("X"));
            Assert.Equal(minutes + 1, session.game.diveMinutes);
        }
    }

    /// <summary>
    /// One wait takes 0.7 from the tank's 80, leaving 79.3. The Beacon's intensity is expected at
    /// 8·19/20.01, about 7.596, and both values are compared to three decimals.
    /// </summary>
    [Fact]
    public void BreathDrawsGasFromTheTankAndTheLightDrains()
    {
        using (var session = Session.Dive(new KnownCave(), "Compressed Air", "Basic Harness", "Basic Regulator", "Aluminum-80", "Beacon"))
        {
            session.Key("X");
            var tank = session.game.inventory [session.game.tankIndexes [0]];
            Assert.Equal(80f - 0.7f, tank.gasVolume, 3);
            Assert.Equal(8f * 19f / 20.01f, session.game.playerLight.intensity, 3);
        }
    }

    /// <summary>
    /// The setup changes nothing, and four waits end the dive. The expected text uses the current
    /// culture's long date format. The death deletes cave.dat, so Continue is disabled again.
    /// </summary>
    [Fact]
    public void DeathShowsTheGameOverAndRemovesTheSave()
    {
        using (var session = Session.Continue(new KnownCave(), game => { }))
        {
            session.Click("Dive");
            for (int turn = 0; turn < 4; turn += 1)
            {
                session.Key("X");
            }
            Assert.Contains("Ann ran out of oxygen on " + DateTime.Now.ToString("D") + ". | [1] Restart", session.screen);
            Assert.False(File.Exists(Path.Combine(session.folder, "cave.dat")));
            Assert.Contains("[1] New Game | [2] Continue (disabled)", session.Click("Restart"));
        }
    }

    /// <summary>
    /// One W moves the diver to 16,17. After Quit, Start and Continue, the diver is back in the
    /// cave at that cell, with '7' still at Cell(-1, 0).
    /// </summary>
    [Fact]
    public void QuittingInTheCaveContinuesTheDive()
    {
        using (var session = Session.Dive(new KnownCave(), "Compressed Air", Scuba))
        {
            session.Key("W");
            session.Quit();
            session.Start();
            session.Click("Continue");
            Assert.Equal(new[] { 16, 17, 1 }, Cell(session.game));
            Assert.Equal('7', session.Cell(-1, 0));
        }
    }

    /// <summary>
    /// F1 shows the kanji help picture and hides the hint. F2 switches to the controls list and
    /// hides the picture. "click 9" brings back the screen with the F1 hint.
    /// </summary>
    [Fact]
    public void HeldF1AndF2ShowTheHelpOverlays()
    {
        using (var session = new Session())
        {
            Assert.Contains("Hold F1 for kanji help", session.screen);
            Assert.Contains("(picture: Kanji help)", session.Key("F1"));
            Assert.DoesNotContain("Hold F1", session.screen);
            Assert.Contains("Toggle Breath Holding | Alpha1\nWait | X\n", session.Key("F2"));
            Assert.DoesNotContain("(picture: Kanji help)", session.screen);
            Assert.Contains("Rotate Up | Shift + W", session.screen);
            Assert.Contains("Hold F1 for kanji help", session.Do("click 9"));
        }
    }

    /// <summary>
    /// Making a diver and quitting writes log lines to Probe.txt in the session's folder; only the
    /// start of one line is checked.
    /// </summary>
    [Fact]
    public void MessagesAreWrittenToTheLog()
    {
        using (var session = new Session())
        {
            session.NewDiver("Ann");
            session.Quit();
            Assert.Contains("  : Player starting at (", File.ReadAllText(Path.Combine(session.folder, "Probe.txt")));
        }
    }

    /// <summary>
    /// Rounds the player's transform position to whole cells, so a position such as 16.9999
    /// compares as 17.
    /// </summary>
    static int[] Cell(Game game)
    {
        var p = game.pTrans.position;
        return new[] { Mathf.RoundToInt(p.x), Mathf.RoundToInt(p.y), Mathf.RoundToInt(p.z) };
    }
}
