using System.IO;
using Example;

// Starts the game through the example host, as README's start command does, with the log kept.
public static class Play
{
    // two players join and ready up: the menu counts down and the race's lights start
    public const string TwoPlayersReady = "10 p0 UISubmit\n12 p1 UISubmit\n20 p0 UISubmit\n22 p1 UISubmit\n";

    // the frame by which the lights have gone green after TwoPlayersReady
    public const int Green = 530;

    public static Game Start(out StringWriter log, int joysticks = 4, int seed = 1)
    {
        log = new StringWriter();
        return new Game(log, seed, joysticks);
    }

    public static Game Start(int joysticks = 4)
    {
        return Start(out StringWriter _, joysticks);
    }

    // two players racing, both started, just after the green light
    public static Game TwoPlayerRace(out StringWriter log)
    {
        Game game = Start(out log);
        game.Play(TwoPlayersReady + Green + " p0 GearUp\n" + Green + " p1 GearUp\n");
        return game;
    }
}
