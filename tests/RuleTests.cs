/*
 * Checks rules the other tests rest on. The first test works FlexibleGridLayout's cell sizes and
 * positions for each fit type from a 400 by 300 grid with 10 px side padding, 20 px top padding
 * and 10 px spacing. The second checks what the login and player scenes do when the server cannot
 * be reached.
 */
using System;
using UnityEngine;
using Xunit;

// The rules and error paths that the jobs rest on.
public class RuleTests : AppTest
{
    [Fact]
    public void FlexibleGridLayoutPlacesTilesByItsFitType()
    {
        Load("LoginScene");
        var grid = new GameObject("Grid").AddComponent<FlexibleGridLayout>();
        ((RectTransform)grid.transform).sizeDelta = new Vector2(400, 300);
        grid.padding.left = grid.padding.right = 10;
        grid.padding.top = 20;
        grid.spacing = new Vector2(10, 10);
        grid.cellSize = new Vector2(0, 50);
        grid.fitX = true;
        var tiles = new RectTransform[3];
        for (int i = 0; i < 3; i++)
            (tiles[i] = (RectTransform)new GameObject("Tile").transform).SetParent(grid.transform, false);

        // With fixed columns, each cell is (400 - 10 - 10 - 10) / 2 = 185 wide. Tile 1 sits at 10
        // + 185 + 10 = 205, and tile 2 wraps to the second row at -20 - 50 - 10 = -80.
        grid.fitType = FlexibleGridLayout.FitTypes.FIXED_COlUMNS;
        grid.columns = 2;
        Engine.Step(Dt);
        Assert.Equal((205f, -20f, 185f, 50f), (tiles[1].position.x, tiles[1].position.y, tiles[1].sizeDelta.x, tiles[1].sizeDelta.y));
        Assert.Equal((10f, -80f), (tiles[2].position.x, tiles[2].position.y));

        // One fixed row holds three columns of (400 - 20 - 2 * 10) / 3 = 120 each, which puts tile
        // 2 at 10 + 2 * 130 = 270.
        grid.fitType = FlexibleGridLayout.FitTypes.FIXED_ROWS;
        grid.rows = 1;
        Engine.Step(Dt);
        Assert.Equal((270f, -20f, 120f), (tiles[2].position.x, tiles[2].position.y, tiles[2].sizeDelta.x));

        // Uniform lays three tiles out 2 by 2 and fits the height as well: (300 - 20 - 10) / 2 =
        // 135.
        grid.fitType = FlexibleGridLayout.FitTypes.UNIFORM;
        Engine.Step(Dt);
        Assert.Equal((2, 2, 135f), (grid.rows, grid.columns, tiles[2].sizeDelta.y));
        // Destroy is deferred to the end of the frame, so one step removes the tiles and the next
        // lays out the empty grid. That grid falls back to one row and one column, with a cell
        // filling the padded area of 380 by 280.
        foreach (var tile in tiles)
            UnityEngine.Object.Destroy(tile.gameObject);
        Engine.Step(Dt);
        Engine.Step(Dt);
        Assert.Equal((1, 1, new Vector2(380, 280)), (grid.rows, grid.columns, grid.cellSize));
        UnityEngine.Object.Destroy(grid.gameObject);
        Engine.Step(Dt);
    }

    [Fact]
    public void AServerOutOfReachShowsItsErrorAndLeavesTheDemoSongs()
    {
        // Port 1 on the loopback address refuses the connection, so the login shows "refused" in
        // its error text.
        Environment.SetEnvironmentVariable("SERVER_URL", "http://127.0.0.1:1/");
        try
        {
            AtLogin("Username text ana@example.com", "Password text ana-pass", "LoginHandler Login");
            Until(() => Text("ErrorText") != "");
            Assert.Contains("refused", Text("ErrorText"));
            // With the guest flag cleared, the player scene also calls the server. The failure is
            // logged, and MixGrid keeps just the demo song.
            IsGuest.isGuest = false;
            var log = Log(() =>
            {
                Load("Player");
                Until(() => Children("MixGrid") == 1);
            });
            Assert.Contains("refused", log);
            Assert.Equal("Demo Mix", Text("MixGrid/0/TrackNameText"));
        }
        finally
        {
            // Restoring the AppTest url keeps the bad address from reaching other tests.
            Environment.SetEnvironmentVariable("SERVER_URL", url);
        }
    }
}
