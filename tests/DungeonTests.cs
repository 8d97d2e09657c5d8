/*
 * Checks the dungeon through the test Game host: one test runs floor generation frame by frame,
 * and the others start from a playing first floor. The helpers turn directions into input commands
 * and run exactly one turn. They can place characters directly in the level's moving-object map,
 * search walkable tiles breadth-first and list the lit tiles. The tests cover generator state
 * order and exit reachability, bumping and stepping, vision, the stage order of a waiting turn,
 * the exit popup and the map's outer ring. Each test resets scene and static state through Game's
 * constructor and Dispose.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Jobs 2, 3 and 9: floor generation, turns and movement with vision, the exit to the next floor; and the rules under them.
public class DungeonTests
{
    // Tiles reachable on foot from (x, y): 4-neighbours that are not walls.
    static HashSet<(int, int)> Reachable(scriptLevelCreate level, int x, int y)
    {
        // The start tile counts as reached without a wall check; seen.Add both marks a tile and
        // filters repeats, so each tile is queued at most once.
        var seen = new HashSet<(int, int)> { (x, y) };
        // The queue starts as a copy of seen, so it holds only the start tile.
        for (var queue = new Queue<(int x, int y)>(seen); queue.Count > 0;)
        {
            var p = queue.Dequeue();
            // Only the four orthogonal steps in Game.Dirs are followed; the Edges test asserts
            // that the outer ring is wall, which stops the search there.
            foreach (var n in Game.Dirs.Select(d => (p.x + d.x, p.y + d.y)))
                if (level.getLevelMap(n.Item1, n.Item2) != ObjectKeyNames.Wall && seen.Add(n)) queue.Enqueue(n);
        }
        return seen;
    }

    // One turn: the input held until the stepper is back at Deciding one step later, then released.
    static void Turn(Game game, params string[] hold)
    {
        // The step is read before any input, so the wait below can require exactly one more step.
        float step = game.Stepper.getStep();
        game.Run(hold);
        // Both conditions are needed because the step counter already changes in Moving, mid-turn;
        // waiting for Deciding too makes the turn finish. Until fails after 300 frames.
        game.Until(() => game.Stepper.getStep() >= step + 1 && game.Stepper.getStepStage() == StepStage.Deciding, 300);
        // Both axes and both wait buttons are reset, whichever were held, so the next command
        // starts from neutral input.
        game.Run("axis Horizontal 0", "axis Vertical 0", "release StandStill", "release SpeedUp");
    }

    /// <summary>
    /// A nonzero x picks the Horizontal axis, otherwise Vertical: (-1, 0) gives "axis Horizontal
    /// -1" and (0, 1) gives "axis Vertical 1".
    /// </summary>
    static string Axis((int x, int y) d) => d.x != 0 ? "axis Horizontal " + d.x : "axis Vertical " + d.y;

    // Arranges a situation: moves a character to a free tile as the level's map knows it.
    static void Place(scriptLevelCreate level, Transform who, (int x, int y) to)
    {
        // The old tile is cleared first; otherwise it would still report this character.
        var from = Game.Tile(who);
        level.updateLevelMovingObjects(from.x, from.y, null);
        // Tile (x, y) is world (x, 0, y), the inverse of Game.Tile, which reads position.z as y.
        who.position = new Vector3(to.x, 0, to.y);
        // The private desiredPos is set to the same position, so the stored target agrees with the
        // moved transform.
        typeof(scriptActiveObject).GetField("desiredPos", BindingFlags.Instance | BindingFlags.NonPublic)
            .SetValue(who.GetComponent<scriptActiveObject>(), who.position);
        level.updateLevelMovingObjects(to.x, to.y, who);
    }

    /// <summary>
    /// Returns the first direction, in Dirs order, whose tile is Blank and enterable; First throws
    /// if there is none.
    /// </summary>
    static (int x, int y) FreeNeighbour(scriptLevelCreate level, (int x, int y) at) =>
        Game.Dirs.Select(d => (at.x + d.x, at.y + d.y)).First(n => level.getLevelMap(n.Item1, n.Item2) == ObjectKeyNames.Blank && level.CanMoveTo(n.Item1, n.Item2));

    [Fact]
    public void Generation_PassesEveryStateAndTheExitIsReachableFromThePlayer()
    {
        // The floor counter, the saved player and identified spells are statics, so they are reset
        // here so that earlier tests leave nothing behind.
        scriptLevelCreate.ResetFloorNumber();
        scriptPlayer.UnloadPlayer();
        Spell.identified = null;
        using (var game = new Game("Generator", 12)) // five rooms
        {
            var states = new List<LevelCreatorState>();
            var loading = new List<string>();
            Bounds[] rooms = null;
            HashSet<(int, int)> joined = null;
            // The loading text is captured up front because the LoadingScreen object no longer
            // exists once generation ends.
            Text text = GameObject.Find("LoadingScreen").GetComponent<scriptLoadingScreen>().loadingText;
            game.Until(() =>
            {
                // A state is recorded only when it differs from the last one, so states lists each
                // distinct state in order.
                if (states.LastOrDefault() != game.Level.getState()) states.Add(game.Level.getState());
                // The null check takes the snapshot only on the first AddNoise frame: after the
                // tractors have dug and before noise is added.
                if (game.Level.getState() == LevelCreatorState.AddNoise && joined == null)
                {
                    rooms = Game.Private<Bounds[]>(game.Level, "rooms");
                    joined = Reachable(game.Level, (int)rooms[0].min.x, (int)rooms[0].min.z);
                }
                // The text is collected on every frame it is shown; only the last entry is
                // checked.
                if (text.gameObject.activeInHierarchy) loading.Add(text.text);
                return game.Stepper.getGameState() == GameState.Playing;
            }, 3000);

            // (Start sets CreateRooms and the same frame's Update makes the rooms: the first state a frame ends in is LayFloor.)
            Assert.Equal(new[] { LevelCreatorState.LayFloor, LevelCreatorState.ConnectRoomsFirstPass,
                LevelCreatorState.ConnectRoomsSecondPass, LevelCreatorState.ConnectRoomsThirdPass, LevelCreatorState.Tractors,
                LevelCreatorState.AddNoise, LevelCreatorState.AddEnemies, LevelCreatorState.AddItems, LevelCreatorState.CreateKeyItems,
                LevelCreatorState.Building, LevelCreatorState.ActivatePlayer, LevelCreatorState.ClearLoadingScreen, LevelCreatorState.Finished },
                states.SkipWhile(s => s == LevelCreatorState.Initial));
            Assert.Equal("Loading: 100%", loading.Last());
            Assert.False(GameObject.Find("LoadingScreen"));
            // A culling mask of -1 renders every layer.
            Assert.Equal(-1, Camera.main.cullingMask);
            Assert.Contains("Now entering floor 1!", game.Output.ToString());
            Assert.DoesNotContain(Host.AllObjects(), g => g.GetComponent<scriptTractor>());
            // the tractors have joined every room
            Assert.True(rooms.Length > 1);
            // Each room's min corner must lie in the region reached from room 0's corner, so every
            // room is joined to room 0.
            Assert.All(rooms, r => Assert.Contains(((int)r.min.x, (int)r.min.z), joined));

            // Player, exit, enemies, destructables and items are placed; the player can walk to the exit.
            Assert.True(game.Player.activeInHierarchy);
            var start = Game.Tile(game.Player.transform);
            HashSet<(int, int)> reachable = Reachable(game.Level, start.x, start.y);
            // Single requires exactly one exit tile in the player's walkable region.
            Assert.Single(reachable, p => game.Level.getLevelMap(p.Item1, p.Item2) == ObjectKeyNames.Exit);
            Assert.NotEmpty(GameObject.FindGameObjectsWithTag("Enemy"));
            Assert.NotEmpty(GameObject.FindGameObjectsWithTag("Destructable"));
            Assert.NotEmpty(GameObject.FindGameObjectsWithTag("Item"));
        }
    }

    [Fact]
    public void Turns_AStepMovesOneTileWallsEnemiesAndDestructablesOnlyTurnVisionFollowsAndEnemiesActInTheWaitingTurn()
    {
        using (var game = Game.Dungeon(1))
        {
            scriptLevelCreate level = game.Level;
            Transform player = game.Player.transform;
            var ao = player.GetComponent<scriptActiveObject>();
            var at = Game.Tile(player);
            // This relies on the seed-1 start tile having a wall neighbour; First throws
            // otherwise.
            var wall = Game.Dirs.First(d => level.getLevelMap(at.x + d.x, at.y + d.y) == ObjectKeyNames.Wall);
            var free = Game.Dirs.First(d => level.CanMoveTo(at.x + d.x, at.y + d.y));

            // Into a wall, an enemy or a destructable: the player faces it, no turn passes, both keep their tiles.
            float step = game.Stepper.getStep();
            // The blocker is read before any input, so the final check compares both tiles against
            // their occupants from before the bump.
            void Bump((int x, int y) d)
            {
                var from = Game.Tile(player);
                Transform blocker = level.getLevelMovingObject(from.x + d.x, from.y + d.y);
                // The direction is held for 30 frames, then released without waiting for a turn.
                game.Run(Axis(d), "frames 30", "axis Horizontal 0", "axis Vertical 0");
                Assert.Equal(from, Game.Tile(player));
                Assert.Equal(new Vector2(d.x, d.y), ao.getFacing());
                Assert.Equal((player, blocker), (level.getLevelMovingObject(from.x, from.y), level.getLevelMovingObject(from.x + d.x, from.y + d.y)));
            }
            Bump(wall);
            // The unchanged step shows the bump cost no turn.
            Assert.Equal(step, game.Stepper.getStep());

            // A free tile: one tile in one turn, and the level's map follows.
            var lit = LitTiles(level);
            Turn(game, Axis(free));
            var to = (at.x + free.x, at.y + free.y);
            Assert.Equal(to, Game.Tile(player));
            Assert.Equal(new Vector2(free.x, free.y), ao.getFacing());
            Assert.Equal(step + 1, game.Stepper.getStep());
            Assert.Equal(player, level.getLevelMovingObject(to.Item1, to.Item2));
            Assert.Null(level.getLevelMovingObject(at.x, at.y));

            // Vision: new tiles are lit, some behind go dark again but stay seen; walls and enemies in sight are shown.
            var nowLit = LitTiles(level);
            // Lighting must gain tiles ahead; lit still holds the view from before the step.
            Assert.NotEmpty(nowLit.Except(lit));
            var darkAgain = lit.Except(nowLit).ToList();
            Assert.NotEmpty(darkAgain);
            Assert.All(darkAgain, p => Assert.True(level.getLevelMapSeen(p.Item1, p.Item2)));
            // Only in-bounds walls are checked, which excludes the outer ring.
            foreach (var p in nowLit.Where(p => level.getLevelMap(p.Item1, p.Item2) == ObjectKeyNames.Wall && level.IsInBounds(p.Item1, p.Item2)))
                Assert.True(level.ObjectAtMapPos(p.Item1, p.Item2).Find("mmQuad").gameObject.activeSelf);
            foreach (Transform enemy in GameObject.FindGameObjectsWithTag("Enemy").Select(g => g.transform))
                Assert.Equal(!level.IsDark(Game.Tile(enemy).x, Game.Tile(enemy).y), enemy.Find("mmQuad").GetComponent<Renderer>().enabled);

            Transform crate = GameObject.FindGameObjectsWithTag("Destructable").First().transform;
            Transform kobold = GameObject.FindGameObjectsWithTag("Enemy").First().transform;
            // The crate goes on the tile the player just left and the kobold next to the player's
            // new tile; Place passes no turn.
            Place(level, crate, at);
            Place(level, kobold, FreeNeighbour(level, to));
            // Stepping back the way the player came runs into the crate.
            Bump((-free.x, -free.y));
            // The kobold is a direct neighbour through FreeNeighbour, so this difference is a unit
            // step.
            Bump((Game.Tile(kobold).x - to.Item1, Game.Tile(kobold).y - to.Item2));
            Assert.Equal(step + 1, game.Stepper.getStep());

            // StandStill + SpeedUp waits a turn: the step runs only in Moving, the kobold's attack comes after it, in Casting,
            // and the turn ends back at Deciding one step later.
            var frames = new List<(StepStage stage, float step, bool hit)>();
            game.Run("hold StandStill", "hold SpeedUp");
            game.Until(() =>
            {
                // Each frame records its stage, its step and whether the attack line has appeared
                // yet.
                frames.Add((game.Stepper.getStepStage(), game.Stepper.getStep(), game.Output.ToString().Contains("Kobold uses Melee Attack.")));
                return game.Stepper.getStep() >= step + 2 && game.Stepper.getStepStage() == StepStage.Deciding;
            }, 300);
            game.Run("release StandStill", "release SpeedUp");
            Assert.Equal(to, Game.Tile(player));
            // Consecutive equal stages are collapsed (i == 0 keeps the first), giving the order of
            // stage changes.
            Assert.Equal(new[] { StepStage.Deciding, StepStage.Moving, StepStage.Casting, StepStage.Ticks, StepStage.Deciding },
                frames.Select(f => f.stage).Where((s, i) => i == 0 || s != frames[i - 1].stage));
            // Wherever the step differs from the previous frame, that frame must be in Moving.
            for (int i = 1; i < frames.Count; i++)
                if (frames[i].step != frames[i - 1].step) Assert.Equal(StepStage.Moving, frames[i].stage);
            Assert.Equal(step + 2, frames.Last().step);
            // The first frame that shows the attack is in Casting, and the step has already become
            // step + 2.
            var hit = frames.First(f => f.hit);
            Assert.Equal((StepStage.Casting, step + 2), (hit.stage, hit.step));
        }
    }

    /// <summary>
    /// Lit means not dark; tiles that are seen but dark are left out.
    /// </summary>
    static HashSet<(int, int)> LitTiles(scriptLevelCreate level) => Tiles(level).Where(p => !level.IsDark(p.x, p.y)).ToHashSet();

    /// <summary>
    /// Index i walks row by row: x = i / getDim(1), y = i % getDim(1); for a getDim(1) of 40, i =
    /// 85 gives (2, 5).
    /// </summary>
    static IEnumerable<(int x, int y)> Tiles(scriptLevelCreate level) =>
        Enumerable.Range(0, level.getDim(0) * level.getDim(1)).Select(i => (i / level.getDim(1), i % level.getDim(1)));

    [Fact]
    public void NextFloor_TheExitAsksNoGoesOnPlayingYesBuildsFloorTwo()
    {
        using (var game = Game.Dungeon(1))
        {
            scriptLevelCreate level = game.Level;
            var exit = Tiles(level).Single(p => level.getLevelMap(p.x, p.y) == ObjectKeyNames.Exit);
            var before = FreeNeighbour(level, exit);
            // before is adjacent to the exit, so this is the unit step onto it.
            var onto = (exit.x - before.Item1, exit.y - before.Item2);
            Place(level, game.Player.transform, before);
            const string question = "popup: Would you like to advance to the next level? [No] [Yes]";

            Turn(game, Axis(onto));
            // Two extra frames let the popup be written to the output.
            game.Run("frames 2");
            Assert.Equal(exit, Game.Tile(game.Player.transform));
            Assert.Contains(question, game.Output.ToString());
            // on the exit the player still sees: the tiles around are lit
            Assert.All(Game.Dirs.Concat(new[] { (1, 1), (1, -1), (-1, 1), (-1, -1) }), d => Assert.False(level.IsDark(exit.x + d.Item1, exit.y + d.Item2)));
            game.Run("click No GetClicked", "frames 2");
            // After No, the Yes button is gone and play goes on.
            Assert.False(game.Commands.Find("Yes"));
            Assert.Equal(GameState.Playing, game.Stepper.getGameState());

            // Off and back on: asked again; Yes loads Generator at floor 2.
            Turn(game, Axis((-onto.Item1, -onto.Item2)));
            Assert.Equal(before, Game.Tile(game.Player.transform));
            Turn(game, Axis(onto));
            game.Run("frames 2");
            // Splitting on the question gives one more part than its count: "a Q b Q" has 3 parts,
            // so 2 questions.
            Assert.Equal(2, game.Output.ToString().Split(question).Length - 1);
            game.Run("click Yes GetClicked", "frames 1");
            game.Until(() => game.Stepper.getGameState() == GameState.Playing, 5000);
            Assert.Equal(2, scriptLevelCreate.getFloorNumber());
            // Only output after the last question is searched, so the Generator load must follow
            // the second question.
            Assert.Contains("scene Generator", game.Output.ToString().Split("Would you like").Last());
            Assert.Contains("Now entering floor 2!", game.Output.ToString());
        }
    }

    // The allowed area is the map less its outer ring: nothing is dug or placed on the ring, and off-map asks answer "wall".
    [Fact]
    public void Edges_IsInBoundsAndCanMoveToKeepToTheMap()
    {
        using (var game = Game.Dungeon(1))
        {
            scriptLevelCreate level = game.Level;
            int d = level.getDim(0);
            foreach (var (x, y) in Tiles(level))
            {
                // Inside means 1 to d - 2 on each axis; with d = 40, x runs from 1 to 38.
                bool inside = x > 0 && y > 0 && x < d - 1 && y < d - 1;
                Assert.Equal(inside, level.IsInBounds(x, y));
                // Only ring tiles go on to the wall and no-entry checks.
                if (inside) continue;
                Assert.Equal(ObjectKeyNames.Wall, level.getLevelMap(x, y));
                Assert.False(level.CanMoveTo(x, y));
            }
            // These points lie one past each edge, plus a corner; each must answer Wall and be
            // unenterable.
            foreach (var (x, y) in new[] { (-1, 5), (5, -1), (d, 5), (5, d), (-1, -1) })
                Assert.Equal((ObjectKeyNames.Wall, false), (level.AtMapPos(x, y), level.CanMoveTo(x, y)));
        }
    }
}
