/*
 * Checks the dive's rules end to end by driving a Session with keys and clicks and reading the
 * screen text that each call returns, then checks one Pcg range. Most tests build a KnownCave and
 * wear gear, either through Session.Dive or through a Session.Continue setup callback followed by
 * a Dive click. They then press keys in order and compare whole lines or feedback codes on the
 * returned screen. Several rely on readings that JobTests also checks, so changing one shared
 * number breaks tests in both classes.
 */
using System.Collections.Generic;
using System.IO;
using PcgRandom;
using UnityEngine;
using Xunit;

// The rules behind the dive: gear in use, gauges, line, the body, narcosis and silt.
public class CaveRules
{
    /// <summary>
    /// Sends the space-separated key names one at a time, in order, and drops each returned screen;
    /// an empty string still sends one empty key name, since Split gives one empty part.
    /// </summary>
    static void Keys(Session session, string keys)
    {
        foreach (var key in keys.Split(' '))
        {
            session.Key(key);
        }
    }

    /// <summary>
    /// The three tanks hold a full load, 60 and 40. The 1481psi expected after two shift+T presses
    /// is the reading DiverChangesLightAndTankHoldsBreathAndWaits gets from a tank set to 40. For
    /// the lights, G moves from range 2 to the Hand Light's 3, and two shift+G presses step from 3
    /// to 2 and then to 5, a range that neither the Safety Light (2) nor the Hand Light (3) gives.
    /// </summary>
    [Fact]
    public void NextAndPreviousPickTheNearestTankAndLightInTheKeysDirection()
    {
        var session = Session.Continue(new KnownCave(), game =>
        {
            Session.Wear(game, "Compressed Air", "Professional Harness", "Professional Regulator", "Aluminum-80", "Aluminum-80", "Aluminum-80",
                "Imprial SPG", "Safety Light", "Hand Light", "Gas Spotlight");
            game.inventory [game.tankIndexes [1]].gasVolume = 60f;
            game.inventory [game.tankIndexes [2]].gasVolume = 40f;
        });
        using (session)
        {
            session.Click("Dive");
            session.Key("T");
            Assert.Contains("2235psi", session.Key("Q"));
            Keys(session, "shift+T shift+T");
            Assert.Contains("1481psi", session.Key("Q"));
            session.Key("G");
            Assert.Equal(3f, session.game.playerLight.range);
            Keys(session, "shift+G shift+G");
            Assert.Equal(5f, session.game.playerLight.range);
        }
    }

    /// <summary>
    /// Only the first line of each gauge screen is compared, trailing space included, so any change
    /// to a gauge's spacing fails this test.
    /// </summary>
    [Fact]
    public void MetricGaugesReadBarsAndMetres()
    {
        var cave = new KnownCave();
        cave.Shaft(17, 16, 2);
        using (var session = Session.Dive(cave, "Compressed Air", "Standard Harness", "Basic Regulator", "Aluminum-80", "Metric SPG Console", "Metric Safety Comp."))
        {
            Keys(session, "W F");
            Assert.Equal("204bar 3/3m ", session.Key("Q").Split('\n') [0]);
            Assert.Equal("3/3m ≤0m OK ", session.Key("E").Split('\n') [0]);
        }
    }

    /// <summary>
    /// The first screen is read before any move. The three W presses then bump the rock at 16,18,
    /// as DiverSwimsFromTheLadder shows, and X waits; SiltSpreadsFromABumpedRock shows that this
    /// wait spreads silt, and here the pressure gauge then reads "Can't read".
    /// </summary>
    [Fact]
    public void GaugesSayWhenNoneAreWornOrSiltHidesThem()
    {
        using (var session = Session.Dive(new KnownCave(), "Compressed Air", "Basic Harness", "Basic Regulator", "Aluminum-80", "Imprial SPG"))
        {
            Assert.Equal("No gauges.", session.Key("E").Split('\n') [0]);
            Keys(session, "W W W X");
            Assert.Equal("Can't read", session.Key("Q").Split('\n') [0]);
        }
    }

    /// <summary>
    /// Scuba has no Silt Screws, so Tab next to the mud gives feedback 34 red and no '~' appears
    /// anywhere on the map. With Silt Screws, the same keys give no feedback and a '~' at Cell(-1,
    /// 0).
    /// </summary>
    [Fact]
    public void LineTiesToMudOnlyWithSiltScrews()
    {
        var cave = new KnownCave();
        cave.things [2, 18, 16] = KnownCave.Mud;
        using (var session = Session.Dive(cave, "Compressed Air", JobTests.Scuba))
        {
            Keys(session, "W W");
            Assert.Contains("Feedback: 34 red", session.Key("Tab"));
            Assert.DoesNotContain('~', session.Cave());
        }
        using (var session = Session.Dive(cave, "Compressed Air", "Basic Harness", "Basic Regulator", "Aluminum-80", "Silt Screws"))
        {
            Keys(session, "W W");
            Assert.DoesNotContain("Feedback", session.Key("Tab"));
            Assert.Equal('~', session.Cell(-1, 0));
        }
    }

    /// <summary>
    /// With the stone placed, Tab after W D W W W W gives no feedback, yet shift+Space reports 33
    /// red, the code LineIsAnchoredFoundAndCut gets after the line is cut. After two more W and a
    /// second Tab, it reports 32 cyan, the code that test gets with the line in place.
    /// </summary>
    [Fact]
    public void LineIsDrawnOnlyAlongOpenWater()
    {
        var cave = new KnownCave();
        cave.things [1, 16, 18] = KnownCave.Stone;
        using (var session = Session.Dive(cave, "Compressed Air", JobTests.Scuba))
        {
            Keys(session, "W D W W W W");
            Assert.DoesNotContain("Feedback", session.Key("Tab"));
            Assert.Contains("Feedback: 33 red", session.Key("shift+Space"));
            Keys(session, "W W Tab");
            Assert.Contains("Feedback: 32 cyan", session.Key("shift+Space"));
        }
    }

    /// <summary>
    /// Reliability is set to 0 on the item named by the first D-ring index. The first shift+Tab
    /// then gives 39 red, sets that index to 0 and leaves numInventory at 4. The second shift+Tab
    /// gives 34 red, the same code that LineTiesToMudOnlyWithSiltScrews gets.
    /// </summary>
    [Fact]
    public void CuttingNeedsAKnifeAndTheKnifeMayBreak()
    {
        var session = Session.Continue(new KnownCave(), game => Session.Wear(game, "Compressed Air", "Basic Harness", "Basic Regulator", "Aluminum-80", "Steak Knife"));
        using (session)
        {
            var knife = session.game.inventory [session.game.dRingIndexes [0]];
            knife.reliability = 0;
            session.Click("Dive");
            Keys(session, "W W Tab");
            Assert.Contains("Feedback: 39 red", session.Key("shift+Tab"));
            Assert.Equal(0, session.game.dRingIndexes [0]);
            Assert.Equal(4, session.game.numInventory);
            Assert.Contains("Feedback: 34 red", session.Key("shift+Tab"));
        }
    }

    /// <summary>
    /// Each case presses W and then its own keys. Alpha1 toggles breath holding, as
    /// DiverChangesLightAndTankHoldsBreathAndWaits shows. So the cases are: holding the breath
    /// through eight waits; going three F deep, holding the breath and pressing R; and thirteen F
    /// steps on Nitrox68/32.
    /// </summary>
    [Theory]
    [InlineData("Compressed Air", "Alpha1 X X X X X X X X", " blacked out")]
    [InlineData("Compressed Air", "F F F Alpha1 R", "'s lungs exploded")]
    [InlineData("Nitrox68/32", "F F F F F F F F F F F F F", " had a seizure")]
    public void TheBodyGivesOut(string gas, string keys, string cause)
    {
        var cave = new KnownCave();
        cave.Shaft(17, 16, 20);
        using (var session = Session.Dive(cave, gas, JobTests.Scuba))
        {
            Keys(session, "W " + keys);
            Assert.StartsWith("Ann" + cause + " on ", session.screen);
        }
    }

    /// <summary>
    /// Four waits end the first diver's dive, as in DeathShowsTheGameOverAndRemovesTheSave. After
    /// Restart, a new diver Bea is made, and cavedata.dat must hold exactly as many non-zero relic
    /// cells as the count stored after them.
    /// </summary>
    [Fact]
    public void NewGameAfterADeathHoldsOnlyTheNewCavesRelics()
    {
        using (var session = new Session())
        {
            session.NewDiver("Ann");
            session.Click("Dive");
            Keys(session, "X X X X");
            session.Click("Restart");
            session.NewDiver("Bea");
            using (var data = new BinaryReader(File.OpenRead(Path.Combine(session.folder, "cavedata.dat"))))
            {
                // Past the breath stream's state and the cave's flags.
                data.BaseStream.Seek(16 + 32 * 32 * 32 * 4, SeekOrigin.Begin);
                // The seek lands at 16 + 32·32·32·4 = 131088 bytes. The loop reads 32768 Int32
                // cells, and the Int32 right after them is read as the expected count, since
                // Assert.Equal evaluates its arguments only after the loop has finished.
                int relics = 0;
                for (int cell = 0; cell < 32 * 32 * 32; cell += 1)
                {
                    relics += data.ReadInt32() != 0 ? 1 : 0;
                }
                Assert.Equal(data.ReadInt32(), relics);
            }
        }
    }

    /// <summary>
    /// UpdateTissues runs in the setup, before the dive begins, so the very first wait at the start
    /// cell already ends on the blood-fizzed screen.
    /// </summary>
    [Fact]
    public void BloodFizzesAboveTheSafeDepth()
    {
        var session = Session.Continue(new KnownCave(), game =>
        {
            Session.Wear(game, "Compressed Air", JobTests.Scuba);
            game.UpdateTissues(8f, 0.79f, 0f, 1000f);
        });
        using (session)
        {
            session.Click("Dive");
            Assert.StartsWith("Ann's blood fizzed on ", session.Key("X"));
        }
    }

    /// <summary>
    /// Eight F steps show no "(narcosis)" text and the ninth does, so the onset lies between those
    /// two depths; one R step back up clears it.
    /// </summary>
    [Fact]
    public void DeepAirDrawsTheNarcosisSprites()
    {
        var cave = new KnownCave();
        cave.Shaft(17, 16, 10);
        using (var session = Session.Dive(cave, "Compressed Air", JobTests.Scuba))
        {
            Keys(session, "W F F F F F F F F");
            Assert.DoesNotContain("(narcosis)", session.screen);
            Assert.Contains("(narcosis)", session.Key("F"));
            Assert.DoesNotContain("(narcosis)", session.Key("R"));
        }
    }

    /// <summary>
    /// The first Wear call only serves to get a trimix tank's index. The saved index is written
    /// into tankIndexes[1] after the second Wear call, so that T switches to the trimix tank.
    /// </summary>
    [Fact]
    public void TrimixKeepsTheDiverClearWhereAirNarcotises()
    {
        var cave = new KnownCave();
        cave.Shaft(17, 16, 12);
        var session = Session.Continue(cave, game =>
        {
            Session.Wear(game, "Trimix 10/70/20", "Aluminum-80");
            int trimix = game.tankIndexes [0];
            Session.Wear(game, "Compressed Air", "Professional Harness", "Professional Regulator", "Aluminum-80");
            game.tankIndexes [1] = trimix;
        });
        using (session)
        {
            session.Click("Dive");
            // Down on air to where trimix's 10% oxygen is enough, then on it to where air narcotises.
            Keys(session, "W F F F F T F F F F F");
            // This is the tenth F step overall; on air in DeepAirDrawsTheNarcosisSprites, the
            // ninth already shows "(narcosis)".
            Assert.DoesNotContain("(narcosis)", session.Key("F"));
        }
    }

    /// <summary>
    /// Row 6 of the cave map, columns 6 to 8, reads "ckc" after the bump and "kkk" after one wait.
    /// S S leads back out, and after Sleep and a new Dive no 'k' remains anywhere on the map.
    /// </summary>
    [Fact]
    public void SiltSpreadsFromABumpedRockAndSleepClearsIt()
    {
        using (var session = Session.Dive(new KnownCave(), "Compressed Air", JobTests.Scuba))
        {
            Keys(session, "W W W");
            Assert.Equal("ckc", session.Cave().Split('\n') [6].Substring(6, 3));
            session.Key("X");
            Assert.Equal("kkk", session.Cave().Split('\n') [6].Substring(6, 3));
            Keys(session, "S S");
            session.Click("Sleep");
            session.Click("Dive");
            Assert.DoesNotContain('k', session.Cave());
        }
    }

    /// <summary>
    /// With reliability 0, the first wait gives 35 red, regulatorIndex drops to 0 and the regulator
    /// loses its IsEquipped flag.
    /// </summary>
    [Fact]
    public void RegulatorThatFailsIsTakenOff()
    {
        using (var session = Session.Continue(new KnownCave(), game => Session.Wear(game, "Compressed Air", JobTests.Scuba)))
        {
            var regulator = session.game.inventory [session.game.regulatorIndex];
            regulator.reliability = 0;
            session.Click("Dive");
            Assert.Contains("Feedback: 35 red", session.Key("X"));
            Assert.Equal(0, session.game.regulatorIndex);
            Assert.Equal(ItemFlags.None, regulator.flags & ItemFlags.IsEquipped);
        }
    }
}

public class PcgTests
{
    /// <summary>
    /// Range32(8, 13) is checked as half-open: every value must lie in 8 to 12, and 1000 draws from
    /// the seeds 42 and 54 must hit all five values, 8 through 12.
    /// </summary>
    [Fact]
    public void RangeStaysWithinItsBoundsAndReachesBothEnds()
    {
        var pcg = new Pcg(42, 54);
        var seen = new HashSet<int>();
        for (int i = 0; i < 1000; i += 1)
        {
            int value = pcg.Range32(8, 13);
            Assert.InRange(value, 8, 12);
            seen.Add(value);
        }
        Assert.Equal(5, seen.Count);
    }
}
