/*
 * Checks scoring, number and vector helpers, seeded shuffling and level rotation with xUnit.
 * Season points are compared against a per-place table and against error codes. The level tests
 * build a BaseInfo holding two visible tracks and one hidden track, then call a TrackLoader's
 * GetNextLevel and ReshuffleAndPutLast. Each level test resets Engine and seeds Unity's Random
 * first, so the shuffles repeat from run to run.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Random = UnityEngine.Random;

public class RulesTests
{
    [Fact]
    public void SeasonPoints_TableFor2To4Players()
    {
        var info = new BaseInfo();
        int[][] table = { new[] { 1, 0 }, new[] { 2, 1, 0 }, new[] { 3, 2, 1, 0 } };
        foreach (int[] row in table)
        {
            // Each row lists the points for places 1..n with n players. With 3 players, place 1
            // gets 2 and place 3 gets 0, so last place scores 0 and each place above it adds one.
            Assert.Equal(row, Enumerable.Range(1, row.Length).Select(place => info.CalculateSeasonPoints(row.Length, place)));
        }
    }

    [Fact]
    public void SeasonPoints_ErrorValues()
    {
        var info = new BaseInfo();
        // A place beyond the player count is expected to give -11000, and a player count outside
        // 2..4 is expected to give -20000.
        Assert.Equal(-11000, info.CalculateSeasonPoints(2, 3));
        Assert.Equal(-11000, info.CalculateSeasonPoints(4, 5));
        Assert.Equal(-20000, info.CalculateSeasonPoints(5, 1));
        Assert.Equal(-20000, info.CalculateSeasonPoints(1, 1));
    }

    [Fact]
    public void NumberToWords_CapitalizedAsTheLapsMenuShowsThem()
    {
        Assert.Equal("Three", MathN.CapitalizeString(MathN.NumberToWords(3)));
        Assert.Equal("Twelve", MathN.CapitalizeString(MathN.NumberToWords(12)));
        Assert.Equal("One", MathN.CapitalizeString(MathN.NumberToWords(1)));
        Assert.Equal("Forty-two", MathN.CapitalizeString(MathN.NumberToWords(42)));
    }

    [Fact]
    public void MapAndRadianToVector2()
    {
        // Map is linear: 5 on 0..10 becomes 100 + 0.5 * 100 = 150, and on the reversed range 10..0
        // the value 2 becomes 8.
        Assert.Equal(150f, MathN.Map(5, 0, 10, 100, 200), 1e-4f);
        Assert.Equal(8f, MathN.Map(2, 0, 10, 10, 0), 1e-4f);
        Assert.Equal(-0.5f, MathN.Map(-5, 0, 10, 0, 1), 1e-4f); // not clamped
        Vector2 up = MathN.RadianToVector2(Mathf.PI / 2);
        Assert.Equal(0f, up.x, 1e-4f);
        Assert.Equal(1f, up.y, 1e-4f);
    }

    [Fact]
    public void Shuffle_IsASeededPermutation()
    {
        var original = Enumerable.Range(0, 20).ToList();
        Random.InitState(3);
        var a = original.ToList();
        MathN.Shuffle(a);
        Random.InitState(3);
        var b = original.ToList();
        MathN.Shuffle(b);
        Assert.NotEqual(original, a);
        Assert.Equal(original, a.OrderBy(x => x));
        Assert.Equal(a, b);
    }

    static TrackLoader Loader()
    {
        var go = new GameObject("base");
        var info = go.AddComponent<BaseInfo>();
        foreach (string name in new[] { "A", "B", "Hidden" })
        {
            // The hidden track is in the list, but the tests below expect GetNextLevel never to
            // return it.
            info.ListAllTracks.Add(new TrackCapsule { Name = name, LevelName = name, IsHidden = name == "Hidden" });
        }
        return go.AddComponent<TrackLoader>();
    }

    [Fact]
    public void GetNextLevel_CyclesTheVisibleLevels()
    {
        Engine.Reset();
        Random.InitState(5);
        var loader = Loader();
        string[] round = { loader.GetNextLevel(), loader.GetNextLevel() };
        Assert.Equal(new[] { "A", "B" }, round.OrderBy(x => x));
        // The second round repeats the first round's order, and a reshuffle naming the hidden
        // track still yields only A and B.
        Assert.Equal(round, new[] { loader.GetNextLevel(), loader.GetNextLevel() });
        loader.ReshuffleAndPutLast("Hidden");
        Assert.Equal(new[] { "A", "B" }, new[] { loader.GetNextLevel(), loader.GetNextLevel() }.OrderBy(x => x));
    }

    [Fact]
    public void ReshuffleAndPutLast_PutsThatLevelLast()
    {
        Engine.Reset();
        Random.InitState(5);
        var loader = Loader();
        foreach (string last in new[] { "A", "B", "A", "B" })
        {
            // With two visible levels, the level named here must come back as the second, and
            // last, level of the new round.
            loader.ReshuffleAndPutLast(last);
            loader.GetNextLevel();
            Assert.Equal(last, loader.GetNextLevel());
        }
    }
}
