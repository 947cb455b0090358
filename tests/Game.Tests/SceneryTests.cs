/*
 * Tests the pause menu's handling of Cancel, the clearing of focus by right-click, and time-driven
 * scenery. The scenery covers an opening cloud, water waves, saw and sign motion, the turn button
 * bounce and the depth of field that follows camera height. Each test starts a two-player game,
 * then advances simulated time with wait so the animations are sampled at known moments.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Xunit;
using static Game;
using static VillageTests;

public class SceneryTests
{
    /// <summary>
    /// Pause state is read from the pause menu object's activeSelf.
    /// </summary>
    static bool Paused { get { return Manager.GlobalUI.pauseMenu.activeSelf; } }

    [Fact]
    public void CancelTogglesThePauseMenu()
    {
        using (Game game = new Game())
        using (Peer bob = game.Start())
        {
            // Cancel toggles the menu, Continue closes it as well, and Exit from it sets the quit
            // flag.
            Do("key Cancel");
            Assert.True(Paused);
            Do("key Cancel");
            Assert.False(Paused);
            Do("key Cancel");
            Do("click Continue");
            Assert.False(Paused);
            Do("key Cancel");
            Do("click Exit");
            Assert.True(Player.quit);
        }
    }

    [Fact]
    public void CancelOpensNoPauseMenuOverAnotherMenu()
    {
        using (Game game = new Game())
        using (Peer bob = game.Start())
        {
            // Cancel must not open the pause menu over the permission dialog or a focused village.
            // Once right-click clears the focus, it does.
            Me.OpenPermissionMenu("Sure?", () => { });
            Do("key Cancel");
            Assert.False(Paused);
            Do("click Cancel");
            Flat();
            Tap(Pos(Found()));
            Do("key Cancel");
            Assert.False(Paused);
            Do("rightclick");
            Do("key Cancel");
            Assert.True(Paused);
        }
    }

    [Fact]
    public void RightClickClearsTheFocus()
    {
        using (Game game = new Game())
        using (Peer bob = game.Start())
        {
            Flat();
            Settler settler = MySettler;
            Tap(Pos(settler));
            // The tap must focus the settler, shown by its UI and by at least one highlight.
            Assert.True(TurnTests.Highlights > 0 && settler.UI.gameObject.activeSelf);
            Do("rightclick");
            Assert.Null(Me.focus);
            Assert.Equal(0, TurnTests.Highlights);
            Assert.False(settler.UI.gameObject.activeSelf);
        }
    }

    [Fact]
    public void TheSceneryOnTheMapMoves()
    {
        using (Game game = new Game())
        using (Peer bob = game.Start())
        {
            Vector2Int w = new Vector2Int(0, 0), s = new Vector2Int(1, 0), f = new Vector2Int(2, 0);
            // Row 0 gets Water, Sawmill and Forest so each animated feature has a known tile.
            Flat((w, "Water"), (s, "Sawmill"), (f, "Forest"));
            // The first active cloud that is still closed is opened, and its shrinking is then
            // sampled.
            CloudController cloud = Me.clouds.Cast<CloudController>().First(c => c.gameObject.activeSelf && !c.open);
            cloud.Open();
            Manager.map.tiles[f.x, f.y].SpawnInfoSign();
            MovingSurfaceHandler handler = Manager.map.GetComponent<MovingSurfaceHandler>();
            MeshFilter water = Manager.map.tiles[w.x, w.y].GetComponentInChildren<MeshFilter>();
            Transform saw = Under(Manager.map.tiles[s.x, s.y].transform, "Saw").transform;
            Transform sign = Manager.map.tiles[f.x, f.y].InfoSign.transform.GetChild(0);
            // One frame runs before the baseline is taken. Water vertices at y of 1 or more form
            // the top surface.
            Player.Frame();
            float offset = handler.xOffset;
            float[] tops = water.mesh.vertices.Select(v => v.y).Where(y => y >= 1).ToArray();
            float signY = sign.localPosition.y;
            Vector3 signTurn = sign.TransformDirection(Vector3.forward), sawTurn = saw.TransformDirection(Vector3.up);
            Do("wait 0.25");
            // At 0.25 s the cloud is mid-shrink, scaled between 0 and 1 and still active.
            Assert.True(cloud.transform.localScale.x > 0 && cloud.transform.localScale.x < 1 && cloud.gameObject.activeSelf);
            Assert.True(handler.xOffset > offset && handler.zOffset > offset);
            float[] now = water.mesh.vertices.Select(v => v.y).Where(y => y >= 1).ToArray();
            // Exactly four top vertices must have moved and stay within 1 to 1 + power.
            Assert.Equal(4, now.Length);
            Assert.NotEqual(tops, now);
            Assert.All(now, y => Assert.InRange(y, 1, 1 + handler.power));
            Assert.True(sign.localPosition.y > signY + 0.01f);
            // A change of more than 0.3 between unit vectors is a turn of roughly 17° or more.
            Assert.True(Vector3.Distance(signTurn, sign.TransformDirection(Vector3.forward)) > 0.3f);
            Assert.True(Vector3.Distance(sawTurn, saw.TransformDirection(Vector3.up)) > 0.3f);
            Do("wait 0.3");
            // By about 0.55 s the cloud has finished, inactive and scaled to zero.
            Assert.False(cloud.gameObject.activeSelf);
            Assert.Equal(Vector3.zero, cloud.transform.localScale);
        }
    }

    [Fact]
    public void TheTurnButtonBouncesAndTheFocusDistanceFollowsTheCamera()
    {
        using (Game game = new Game())
        using (Peer bob = game.Start())
        {
            Transform button = Manager.GlobalUI.TurnButton.transform;
            Do("click TurnButton");
            Do("wait 0.08");
            // At 0.08 s the button is shrunk to between 0.95 and 1, and by 0.28 s it is back to
            // full scale.
            Assert.True(button.localScale.x < 1 && button.localScale.x >= 0.95f);
            Do("wait 0.2");
            Assert.Equal(Vector3.one, button.localScale);
            Find<PostProcessHandler>().GetComponent<Volume>().profile.TryGet(out DepthOfField dof);
            float y = Camera.main.transform.position.y;
            // Focus distance is 1.4 times camera height, so a height of 10 gives 14. After a
            // zoom-in it tracks the lower height, checked to 3 decimals.
            Assert.Equal(y * 1.4f, dof.focusDistance.value, 3);
            Do("scroll 1");
            Do("wait 0.05");
            Assert.True(Camera.main.transform.position.y < y);
            Assert.Equal(Camera.main.transform.position.y * 1.4f, dof.focusDistance.value, 3);
        }
    }
}
