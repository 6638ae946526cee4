/*
 * Tests SQLDataService against fresh database files: NewService calls Game.NewFolder, opens
 * players.db and gameQueue.db by relative name and creates both databases, so each test starts
 * with empty tables. One test covers player rows from insert through ban and delete to dropping
 * the players database; the other queues a game and reads its fields back.
 */
using System.Linq;
using Xunit;

public class SqlDataServiceTests
{
    private static SQLDataService NewService()
    {
        Game.NewFolder();
        var service = new SQLDataService("players.db", "gameQueue.db");
        service.CreatePlayersDatabase();
        service.CreateGameQueueDatabase();
        return service;
    }

    [Fact]
    public void RegistersFindsBansAndDeletesPlayers()
    {
        var service = NewService();
        service.CreatePlayerData("hw-1", "Ann");
        var fake = service.CreateFakePlayerData();

        Assert.Equal("Ann", service.GetPlayer("hw-1").name);
        Assert.Equal("hw-1", service.GetPlayerName("Ann").hwid);
        Assert.Null(service.GetPlayer("nobody"));
        // Ordering by the boolean key puts false ("hw-1") before true (the fake player), so the
        // check does not depend on the order GetAllPlayers returns and also asserts exactly two
        // rows.
        Assert.Equal(new[] { "hw-1", fake.hwid }, service.GetAllPlayers().Select(p => p.hwid).OrderBy(h => h == fake.hwid));

        // The ban flag is passed and stored as the string "true", and setting it leaves the name
        // unchanged.
        service.SetIsBanned("hw-1", "true");
        Assert.Equal("true", service.GetPlayer("hw-1").isBanned);
        Assert.Equal("Ann", service.GetPlayer("hw-1").name);

        service.DeletePlayer("hw-1");
        Assert.Null(service.GetPlayer("hw-1"));

        service.DeletePlayersDatabase();
        // ToList makes any lazily returned sequence be read inside the lambda, where the missing
        // table's exception can be caught.
        Assert.Throws<SQLite.SQLiteException>(() => service.GetAllPlayers().ToList());
    }

    [Fact]
    public void QueuesAGameAndReadsItBack()
    {
        var service = NewService();
        // The per-player arrays are stored joined with commas, as the "Ann,Bob" and "1,2" checks
        // below show; the game is looked up again by its id as the string "7".
        service.CreateGameQueue(7, "Ann's game", "Infinity Isle (2)", 7778, new[] { "Ann", "Bob" }, new[] { "a", "b" }, new[] { 0, 0 }, new[] { 1, 2 }, new[] { 0, 1 });

        var game = service.GetGameInQueue("7");
        Assert.Equal("Ann's game", game.gameName);
        Assert.Equal("Ann,Bob", game.playerNames);
        Assert.Equal("1,2", game.playerColors);
        Assert.Equal(7778, game.port);
        Assert.Single(service.GetAllGamesInQueue());
    }
}
