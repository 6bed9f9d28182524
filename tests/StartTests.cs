/*
 * Starts the game over prepared data and checks which start-up paths open the editor. One starts a
 * plot, one starts an empty folder, and two are locked out: published data and a
 * password-protected game.
 */
using System.Windows.Forms;
using Xunit;
using static 流光游戏编辑器.Tests.GameHost;

namespace 流光游戏编辑器.Tests
{
    public class StartTests : GameTest
    {
        [Fact]
        public void StartsAndSpeaksPlotMainThenOpensTheEditor()
        {
            var g = new game();
            // The first line has tab-separated fields after its text. Only the text before the
            // first tab is spoken.
            g.plots.Add(Plot("main", "欢迎来到流光\tplot.ogg\t\t\nsecond line"));
            // A trigger variable named "door" gives the editor something it could announce.
            g.triggers.varp.Add(new EditorTools.triggers_obj("door", false));
            Start(g);
            Spoken("欢迎来到流光");
            Assert.Equal(TargetKind.plot, GameScripts.SaveState.scene);
            WaitFor(() => GameScripts.BackgroundForm != null && GameScripts.BackgroundForm.Visible);
            // The editor's opening speaks nothing over the plot's first line.
            Assert.DoesNotContain("tts输出：door", Ui(() => GameScripts.journal.ToArray()));
        }

        [Fact]
        public void AFolderWithoutGameDataStartsAnEmptyGame()
        {
            Start(null);
            Assert.Empty(GameScripts.Game.plots);
            WaitFor(() => GameScripts.BackgroundForm != null && GameScripts.BackgroundForm.Visible);
        }

        [Fact]
        public void PublishedDataOrAWrongPasswordNeverOpensTheEditor()
        {
            // Data saved straight into data\gameData.dat loads as a player build, which must not
            // pass the password check.
            Start(null, dir => EditorTools.storage.save(@"data\gameData.dat", new game()));
            Assert.True(GameScripts.Game.player);
            Assert.False(GameScripts.password_bool());
            // No password is entered for this game, so the check fails.
            Start(new game { password = "secret" });
            Assert.False(GameScripts.password_bool());
        }
    }
}
