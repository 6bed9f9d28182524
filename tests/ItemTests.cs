/*
 * Tests how items are handled in a running game. Each test starts a game from FightTests' Game
 * helper, hands Do command lines, then presses keys and waits for the spoken text. It then checks
 * the hero's bag, stats and the scene left afterwards. Meat and Me read their values on the UI
 * thread, after the key handlers have finished.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static 流光游戏编辑器.Tests.FightTests;
using static 流光游戏编辑器.Tests.GameHost;

namespace 流光游戏编辑器.Tests
{
    public class ItemTests : GameTest
    {
        static roles Me => GameScripts.SaveState.me;
        /// <summary>
        /// Gives 0 when no bag entry is labelled meat, which is also the case once the last meat
        /// has been taken.
        /// </summary>
        static long Meat => Ui(() => Me.bag.FirstOrDefault(p => p.label == "meat")?.many ?? 0);

        [Fact]
        public void PropAddsItemsAndIfpChecksAndTakesThem()
        {
            Start(Game());
            // Three meat, then ifp asks for two: the first branch is spoken and two are taken,
            // leaving one.
            Do("hero\thero", "prop\tmeat~3", "ifp\tmeat~2\ttts$有肉\ttts$没肉");
            Spoken("有肉");
            Assert.Equal(1, Meat);
            // With one left, asking for two takes the second branch and takes nothing.
            Do("ifp\tmeat~2\ttts$有肉\ttts$没肉");
            Spoken("没肉");
            // With true in the last field, the check for one passes but the count stays at one.
            Do("ifp\tmeat~1\ttts$留着\t\ttrue");
            Spoken("留着");
            Assert.Equal(1, Meat);
            // Taking the last one removes the entry, so the bag ends up empty rather than holding
            // a zero count.
            Do("prop\tmeat~-1");
            Assert.Equal(0, Meat);
            Ui(() => Assert.Empty(Me.bag));
        }

        [Fact]
        public void TheBagScreenUsesAnItemAndEscapeGoesBack()
        {
            var g = Game();
            g.props[0].waying = new[] { "hp\t10", "me\tbrief=饱" };
            Start(g, dir => Ogg(dir, @"sound\back.ogg"));
            // hp -50 leaves room for the item's hp 10, and the wait for 60 shows the hero started
            // at 100.
            Do("hero\thero", "prop\tmeat~2", "hp\t-50", "bags\tback.ogg");
            Press(Keys.Down);
            Spoken("肉，2个");
            Press(Keys.Space);
            Spoken("回血");
            Press(Keys.Return);
            WaitFor(() => Me.hp == 60);
            Assert.Equal(1, Meat);
            Assert.Equal("饱", Ui(() => Me.brief));
            // Clears the buffer so the next assertion sees only the sound that Escape plays.
            Output();
            Press(Keys.Escape);
            Assert.Contains("sound/back.ogg", Output());
            Assert.Equal(TargetKind.None, Ui(() => GameScripts.SaveState.scene_temp));
        }

        [Fact]
        public void EquipmentIsWornFromTheBagCountedAndTakenOffInTheColumn()
        {
            var g = Game();
            g.armed.Add(new armed { label = "sword", name = "剑", part = "arms", hp = 20, mp = 10, atk = 5, wear = new[] { "tts\t剑在手" }, off = new[] { "tts\t剑归鞘" } });
            Start(g);
            Do("hero\thero", "armed\tsword", "armeds");
            Press(Keys.Down);
            Spoken("剑，手持");
            Press(Keys.Space);
            Spoken("攻击+5");
            Press(Keys.Return);
            Spoken("剑在手");
            Ui(() => Assert.Empty(Me.armeds));
            // Wearing the sword takes attack from 30 to 35; after it comes off, attack is 30
            // again.
            Assert.Equal(35, Ui(() => Me.atk));
            Do("hp\t20", "mp\t10");
            // Taking the sword off later drops hp and mp by its own 20 and 10, to 100 and 20.
            Assert.Equal((120.0, 30.0), Ui(() => (Me.hp, Me.mp)));
            Press(Keys.Escape);
            Do("iarmed");
            // Home goes to the hand slot that holds the sword; Down and Up come back to that slot
            // before Return.
            Press(Keys.Home);
            Spoken("手持：剑");
            Press(Keys.Down);
            Spoken("头戴：无");
            Press(Keys.Up);
            Press(Keys.Return);
            Spoken("剑归鞘");
            Assert.Equal(30, Ui(() => Me.atk));
            Assert.Equal((100.0, 20.0), Ui(() => (Me.hp, Me.mp)));
            Assert.Equal("sword", Ui(() => Me.armeds.Single().label));
            Press(Keys.Escape);
            Assert.Equal(TargetKind.None, Ui(() => GameScripts.SaveState.scene_temp));
        }
    }
}
