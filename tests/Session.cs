using System;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The stand-in's engine is one per process: the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One player at the terminal: the start's scene and commands, in a save folder of the test's own.
public sealed class Session : IDisposable
{
    public readonly string folder = Directory.CreateTempSubdirectory("cave-diving-").FullName;
    public Scene scene;
    public string screen;
    Terminal m_terminal;

    public Session()
    {
        Start();
    }

    public Game game
    {
        get { return scene.game; }
    }

    // Starts the game again on the same save folder.
    public void Start()
    {
        scene = Scene.Load(folder);
        m_terminal = new Terminal(scene);
        screen = m_terminal.Start();
    }

    public string Do(string command)
    {
        screen = m_terminal.Execute(command);
        return screen;
    }

    public string Key(string key)
    {
        return Do("key " + key);
    }

    // Clicks the control whose label begins with label, on the first line that holds context.
    public string Click(string label, string context = "")
    {
        foreach (var line in screen.Split('\n'))
        {
            // The label is escaped, so its punctuation matches literally. It must follow the
            // control's number directly.
            var match = Regex.Match(line, @"\[(\d+)\] " + Regex.Escape(label));
            // With the default empty context every line qualifies, so the first control with the
            // label is clicked.
            if (line.Contains(context) && match.Success)
            {
                return Do("click " + match.Groups [1].Value);
            }
        }
        // The screen goes into the message so a failed test shows what was on offer.
        throw new InvalidOperationException("No control " + label + " in:\n" + screen);
    }

    // The screen's line that begins with start, without the controls' numbers.
    public string Line(string start)
    {
        var line = Array.Find(screen.Split('\n'), text => text.StartsWith(start));
        // Null when no line begins with start.
        return line == null ? null : Regex.Replace(line, @"\[\d+\] ", string.Empty);
    }

    public void Quit()
    {
        m_terminal.Quit();
    }

    public void NewDiver(string name)
    {
        Click("New Game");
        Do("type 1 " + name);
        Click("Start");
    }

    // The mark that the printed cave shows at so many cells along the diver's up and right.
    public char Cell(int up, int right)
    {
        var lines = screen.Split('\n');
        int row = Array.FindIndex(lines, line => line.Contains('@')) - up;
        int col = lines [row + up].IndexOf('@') + right;
        // A column past a line's end reads as blank.
        return col < lines [row].Length ? lines [row] [col] : ' ';
    }

    // The printed cave: the rows around the diver's line.
    public string Cave()
    {
        var lines = screen.Split('\n');
        int middle = Array.FindIndex(lines, line => line.Contains('@'));
        // The range end is exclusive, so this is 15 rows: 7 above the diver, his row, and 7 below.
        return string.Join("\n", lines [(middle - 7)..(middle + 8)]);
    }

    // A diver saved in the known cave, and Continue pressed.
    public static Session Continue(KnownCave cave, Action<Game> diver)
    {
        var session = new Session();
        session.game.NewGame("Ann");
        diver(session.game);
        // Quitting and starting again makes the new terminal read the diver and the cave back from
        // the folder.
        session.game.SavePlayer();
        cave.Write(session.folder);
        session.Quit();
        session.Start();
        session.Click("Continue");
        return session;
    }

    // A diver saved in the known cave wearing the gear, who continues and dives.
    public static Session Dive(KnownCave cave, string gas, params string[] gear)
    {
        var session = Continue(cave, game => Wear(game, gas, gear));
        session.Click("Dive");
        return session;
    }

    // Buys and wears the named items, tanks filled with the gas.
    public static void Wear(Game game, string gas, params string[] names)
    {
        int tanks = 0;
        int dRings = 0;
        foreach (var name in names)
        {
            // AddItem appends, so the new item is the last inventory entry.
            game.AddItem(Array.FindIndex(game.items, item => item.name == name));
            var worn = game.inventory [game.numInventory - 1];
            worn.flags |= ItemFlags.IsEquipped;
            switch (worn.id)
            {
            case ItemId.Harness:
                game.harnessIndex = worn.inventoryIndex;
                break;
            case ItemId.Regulator:
                game.regulatorIndex = worn.inventoryIndex;
                break;
            case ItemId.Tank:
                // Tanks and other gear take their slots in the order named. Anything but a
                // harness, regulator or tank goes on a D-ring.
                game.tankIndexes [tanks++] = worn.inventoryIndex;
                // The gas must be one of the game's mixes whenever a tank is named.
                var mix = Array.Find(game.gasses, g => g.name == gas);
                worn.gasName = mix.name;
                worn.gasVolume = worn.maxGasVolume;
                worn.oxygen = mix.oxygen;
                worn.nitrogen = mix.nitrogen;
                worn.helium = mix.helium;
                break;
            default:
                game.dRingIndexes [dRings++] = worn.inventoryIndex;
                break;
            }
        }
    }

    public void Dispose()
    {
        Directory.Delete(folder, true);
    }
}

// A cave laid out by the test and written in the game's format: rock everywhere, air on the
// surface, the ladder at row 16 and column 16, and a room of open water around it on floor 1.
public class KnownCave
{
    public const int Stone = 3, Mud = 4, Water = 2;
    public readonly int[,,] things = new int[32, 32, 32];
    public readonly int[,,] relics = new int[32, 32, 32];
    public readonly int[,,] flags = new int[32, 32, 32];
    public int relicsRemaining = 100;
    // The state of the game's own random stream for breaths, bumps and breakage.
    public ulong breathState = 1;

    public KnownCave()
    {
        for (int floor = 0; floor < 32; floor += 1)
        {
            for (int row = 0; row < 32; row += 1)
            {
                for (int col = 0; col < 32; col += 1)
                {
                    bool inside = row > 0 && row < 31 && col > 0 && col < 31;
                    bool room = floor == 1 && row >= 14 && row <= 18 && col >= 14 && col <= 22;
                    things [floor, row, col] = floor == 0 && inside ? 6 : room ? Water : Stone;
                }
            }
        }
        // The ladder stands on both the surface and floor 1, joining them.
        things [0, 16, 16] = 5;
        things [1, 16, 16] = 5;
    }

    // Opens a shaft of water below the ladder room, down to the floor given.
    public void Shaft(int row, int col, int bottom)
    {
        // Floor 1 is the ladder room, so the shaft starts on floor 2. A bottom below 2 opens
        // nothing.
        for (int floor = 2; floor <= bottom; floor += 1)
        {
            things [floor, row, col] = Water;
        }
    }

    public void Write(string folder)
    {
        using (var cave = new BinaryWriter(File.Create(Path.Combine(folder, "cave.dat"))))
        {
            cave.Write(1UL);
            cave.Write(1UL);
            // Foreach over a 3-D array runs the last index fastest: floor, then row, then column.
            // The game's reader must take the same order.
            foreach (int thing in things)
            {
                cave.Write(thing);
            }
            cave.Write(1);
            cave.Write(16);
            cave.Write(16);
        }
        using (var data = new BinaryWriter(File.Create(Path.Combine(folder, "cavedata.dat"))))
        {
            data.Write(breathState);
            data.Write(1UL);
            foreach (int flag in flags)
            {
                data.Write(flag);
            }
            foreach (int relic in relics)
            {
                data.Write(relic);
            }
            data.Write(relicsRemaining);
        }
    }
}
