/*
 * Builds a small game, then drives fights and role commands through script lines run by
 * GameScripts.action and through keys pressed in the fight. It checks hp, mp, levels, effects and
 * scene changes. Game supplies the roles, skills and item, and Start loads it. Do runs script
 * lines and waits for the returned task. Fight also makes hero the player's role and waits for the
 * fight scene before keys are sent. The expected numbers follow from the data lines in Game, so
 * changing an atk, hp or exp there changes them.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EditorTools;
using Xunit;
using static 流光游戏编辑器.Tests.GameHost;

namespace 流光游戏编辑器.Tests
{
    public class FightTests : GameTest
    {
        /// <summary>
        /// Each data entry is one key=value line of the role; hp=5/30 gives hp 5 and MaxHp 30.
        /// </summary>
        internal static roles Role(string label, params string[] data) => new roles { label = label, data = data };

        /// <summary>A hero (atk 30), a wolf (20 hp, 60 exp, drops 3 meat), an ally, a poison skill, meat that heals.</summary>
        internal static game Game()
        {
            var g = new game();
            g.role.Add(Role("hero", "name=侠", "lv=1", "hp=100/100", "mp=20/20", "atk=30", "def=0", "skill=slash"));
            // The prop line lists drops separated by tabs: meat~2 gives two, meat~0 none and a
            // bare meat one, so a win yields 3 meat.
            g.role.Add(Role("wolf", "name=狼", "lv=1", "hp=20/20", "atk=5", "def=0", "exp=60", "prop=meat~2\tmeat~0\tmeat"));
            g.role.Add(Role("bear", "name=熊", "lv=1", "hp=500/500", "atk=200", "def=0", "skill=claw"));
            g.role.Add(Role("ally", "name=友", "lv=1", "hp=50/50", "mp=10/10", "atk=4", "def=0", "skill=slash"));
            // poison is number(3, 2): 3 hp per turn, with the second value counting the turns
            // left.
            g.skill.Add(new skill { label = "slash", name = "斩", lv = 1, BaseAttack = 10, Attack = 10, mp = 5, poison = new number(3, 2) });
            g.skill.Add(new skill { label = "claw", name = "爪", lv = 1 });
            g.props.Add(new ItemData { label = "meat", name = "肉", brief = "回血", waying = new[] { "hp\t10" } });
            return g;
        }

        /// <summary>
        /// Both are read on each use, so they follow the current fight and hero.
        /// </summary>
        static fight_round Fr => GameScripts.FightRound;
        static roles Me => GameScripts.SaveState.me;

        /// <summary>Runs script lines as a game's scripts do and waits until they have finished.</summary>
        internal static void Do(params string[] ways)
        {
            // action returns a task that finishes once the lines have run. The task is fetched
            // inside Ui and polled from the test thread.
            var t = Ui(() => GameScripts.action(ways));
            WaitFor(() => t.IsCompleted);
        }

        static void Fight(params string[] ways)
        {
            Start(Game());
            // hero\thero makes the role labelled hero the player's role before the given lines
            // run.
            Do(new[] { "hero\thero" }.Concat(ways).ToArray());
            WaitFor(() => GameScripts.SaveState.scene == TargetKind.Front);
        }

        [Fact]
        public void AFightWonWithSpaceGivesExpAndLootRunsWinsAndReturns()
        {
            Start(Game(), dir => Ogg(dir, @"sound\fight\fight.ogg"));
            // The fourth fr field, 7, is exp given on the win. The wins line speaks 胜利 followed by
            // the drops through <temp.props>.
            Do("hero\thero", "fr\twolf\t\t7", "wins\ttts\t胜利<temp.props>");
            Assert.Contains("sound/fight/fight.ogg", Output());
            // Tab speaks the target, and one Space attack is enough to kill the 20 hp wolf.
            Press(Keys.Tab);
            Spoken("1:狼");
            Press(Keys.Space);
            // a drop without a count gives 1; a count of 0 gives nothing and is not spoken
            Spoken("胜利、meatx2、meatx1");
            Ui(() =>
            {
                Assert.Equal(TargetKind.plot, GameScripts.SaveState.scene);
                Assert.False(GameScripts.SaveState.fighting);
                Assert.Equal(3, Me.bag.Single(p => p.label == "meat").many);
                // 1 for the hit, 60 for the kill (level 2 at 50), 7 from fr
                Assert.Equal(2, Me.lv);
                // 68 exp in all, less the 50 needed for level 2, leaves 18.
                Assert.Equal(18, Me.exp);
            });
        }

        [Fact]
        public void FightKeysSpeakSelectAndUseTheSkillSetInTheSkillList()
        {
            // The wolf's hp is raised to 100 so it survives the hits counted below.
            Fight("role\twolf\thp=100/100", "fr\twolf.next");
            Press(Keys.G);
            Spoken("第1回合");
            Press(Keys.F);
            Spoken("物品行动力：1");
            Press(Keys.OemPipe);
            Spoken("1:侠");
            Press(Keys.Shift | Keys.OemPipe);
            Press(Keys.Shift | Keys.Tab);
            Spoken("1:狼");
            Press(Keys.H);
            Spoken("等级1");
            // J has no skill bound yet, so it uses nothing and the round stays 1.
            Press(Keys.J);
            Assert.Equal(1, Ui(() => Fr.round));
            // F5 opens the skill list, where J binds 斩 to J. After Escape, J uses it.
            Press(Keys.F5);
            Press(Keys.Down);
            Spoken("斩，等级1");
            Press(Keys.J);
            Spoken("斩设为按键J");
            Press(Keys.Escape);
            Press(Keys.J);
            WaitFor(() => Fr.round == 2 && GameScripts.scene_no);
            // 30 atk + 10 of the skill, then a poison tick of 3; mp 20 - 5 + 5% of 20
            Ui(() => Assert.Equal(57, Fr.your.obj.hp));
            Ui(() => Assert.Equal(16, Me.mp));
            // Ctrl+Q passes the turn with no attack, so only the second poison tick lands: 57 - 3
            // = 54.
            Press(Keys.Control | Keys.Q);
            WaitFor(() => Fr.round == 3 && GameScripts.scene_no);
            Ui(() => Assert.Equal(54, Fr.your.obj.hp));
        }

        [Fact]
        public void ThePartyScreenSendsAnAllyToFightAndCtrlBackslashHandsOverControl()
        {
            Start(Game());
            Do("hero\thero", "friend\tally", "friends");
            Spoken("友，等级1，气血50/50，休息");
            // Return on the ally in the party screen sets it to 出战, so it joins the next fight as
            // 2:友.
            Press(Keys.Return);
            Spoken("出战");
            Press(Keys.Escape);
            Do("fr\twolf");
            Press(Keys.OemPipe);
            Spoken("2:友");
            Press(Keys.Control | Keys.OemPipe);
            Assert.Equal("ally", Ui(() => Fr.Actor.label));
            // the ally skips; the hero, now played by the game, kills the wolf with 斩
            Press(Keys.Control | Keys.Q);
            WaitFor(() => GameScripts.SaveState.scene == TargetKind.plot);
            // the kill's exp went to the hero
            Ui(() => Assert.Equal(2, Me.lv));
        }

        [Fact]
        public void EnemiesAttackOnTheirTurnAndADeathRunsTheFailScript()
        {
            // The bear's 200 atk kills the 100 hp hero on its turn after Ctrl+Q passes. The fifth
            // fr field holds the script run on the loss.
            Fight("fr\tbear\t\t0\t\ttts$你输了");
            Press(Keys.Control | Keys.Q);
            Spoken("你输了");
            Ui(() =>
            {
                Assert.Equal(0, Me.hp);
                // ro_obj still points at the dead hero, and Fr.fail is empty once its script has
                // run.
                Assert.Same(Me, GameScripts.SaveState.ro_obj);
                Assert.Equal("", string.Join("", Fr.fail));
            });
        }

        [Fact]
        public void FleeingWithAQuickSlotItemAndWinningOnAMapReturnToTheMap()
        {
            var g = Game();
            var map = Map("村", 2, 2);
            map.path[0, 0].enter = new[] { "tts\t村口" };
            g.maps.Add(map);
            g.props.Add(new ItemData { label = "smoke", name = "烟", waying = new[] { "run" } });
            // The main plot's lines are split by #. They set the hero, give a smoke, place the
            // hero on 村 at 0,0 and end with ft.
            g.plots.Add(Plot("main", "开始#hero\thero#prop\tsmoke#qt\t村\t0\t0#ft"));
            Start(g);
            WaitFor(() => GameScripts.SaveState.scene == TargetKind.map && GameScripts.SaveState.place != null);
            // F2 opens the bag, and 1 there puts the smoke in quick slot 1.
            Press(Keys.F2);
            Press(Keys.Down);
            Spoken("烟，1个");
            Press(Keys.D1);
            Spoken("烟放入快捷栏1");
            Press(Keys.Escape);
            Do("fr\twolf");
            // Slot 1 in the fight uses the smoke; its run line ends the fight back on the map and
            // uses up the only smoke.
            Press(Keys.D1);
            WaitFor(() => GameScripts.SaveState.scene == TargetKind.map);
            Ui(() => Assert.Empty(Me.bag));
            Do("fr\twolf");
            // Winning the second fight returns to the map and runs the enter script of the hero's
            // tile, speaking 村口.
            Press(Keys.Tab);
            Press(Keys.Space);
            Spoken("村口");
            Assert.Equal(TargetKind.map, Ui(() => GameScripts.SaveState.scene));
        }

        [Fact]
        public void RoundScriptsFrshowFrfAndQfr()
        {
            // The fifth fr field maps round 2 to a script.
            Fight("fr\twolf\t\t0\t2=tts$第二回合");
            Press(Keys.Control | Keys.Q);
            Spoken("第二回合");
            // round adds a script keyed 0 that speaks on the next round. frshow 2 false keeps hp
            // out of the spoken target line.
            Do("round\t0=tts$又一回合", "frshow\t2\tfalse");
            Press(Keys.Control | Keys.Q);
            Spoken("又一回合");
            Press(Keys.Tab);
            Spoken("1:狼");
            Assert.DoesNotContain("hp", Ui(() => GameScripts.says));
            // ft and frf bring the fight scene back. qfr, ft and a new fr then replace the wolf
            // with the bear.
            Do("ft", "frf");
            Assert.Equal(TargetKind.Front, Ui(() => GameScripts.SaveState.scene));
            Do("qfr", "ft", "fr\tbear");
            Assert.Equal("bear", Ui(() => Fr.your.obj.label));
        }

        [Fact]
        public void AnImmobilisedOrSealedActorLosesTheSkillButTheFightGoesOn()
        {
            Fight("role\twolf\thp=100/100", "fr\twolf.next");
            // The skill goes straight into slot 0, bound to J, and the hold is set for one turn.
            Ui(() => { Me.SkillSlots[0] = Me.Skill[0]; Me.state.Immobilize = 1; });
            Press(Keys.J);
            WaitFor(() => GameScripts.scene_no);
            Ui(() => Assert.Equal(100, Fr.your.obj.hp));
            // Space while held loses the turn, and the hold wears off
            Press(Keys.Space);
            WaitFor(() => Fr.round == 2 && GameScripts.scene_no);
            // A Seal of 5 makes J lose the skill the same way, yet the round still advances.
            Ui(() => { Assert.Equal(0, Me.state.Immobilize); Me.state.Seal = 5; });
            Press(Keys.J);
            WaitFor(() => Fr.round == 3 && GameScripts.scene_no);
            Ui(() => Assert.Equal(100, Fr.your.obj.hp));
        }

        [Fact]
        public void AFractionalStrikeCountStillEndsTheAttack()
        {
            Fight("role\twolf\thp=100/100", "fr\twolf.next");
            // With both at 0.5 the attack still ends after one strike, so the wolf takes the same
            // 40 + 3 as with a whole count.
            Ui(() => { Me.SkillSlots[0] = Me.Skill[0]; Me.Skill[0].both = new number(0.5, 0); });
            Press(Keys.J);
            WaitFor(() => Fr.round == 2);
            Ui(() => Assert.Equal(57, Fr.your.obj.hp));
            // lv is read, and an area scale of 1.5 makes two passes: 57 - 40 - 40 kills
            Ui(() => { Me.Skill[0].setvalue("aoe=1.5"); Me.Skill[0].setvalue("lv=5"); Assert.Equal(5, Me.Skill[0].lv); });
            Press(Keys.J);
            WaitFor(() => Fr.round == 3 || !GameScripts.SaveState.fighting);
            Ui(() => Assert.Empty(Fr.your.panel));
        }

        [Fact]
        public void AnEffectTickRunsForTheRoleAfterOneItKilled()
        {
            Fight("fr\twolf+wolf");
            Ui(() =>
            {
                // The first wolf is left with 2 hp so the poison tick of 3 kills it. The second
                // wolf must still tick, 20 - 3 = 17, after the first has left the panel.
                Fr.your.panel[0].SetHp(2);
                foreach (var r in Fr.your.panel) r.state.poison = new number(3, 2);
            });
            Press(Keys.Control | Keys.Q);
            WaitFor(() => Fr.round == 2);
            Ui(() => Assert.Equal(17, Fr.your.panel.Single().hp));
        }

        [Fact]
        public void DamageCountsDefenceScaleShieldAndTrueDamage()
        {
            Start(Game());
            Ui(() =>
            {
                var a = GameScripts.GetRole("hero");
                var b = GameScripts.GetRole("bear");
                b.SetDefense(10);
                // The first hit lands 15, plus 7 true damage.
                var k = new skill { Attack = 10, HeightScale = 0.5, TrueDamage = 7 };
                k.UseAttack(a, b);
                Assert.Equal(500 - 15 - 7, b.hp);
                // A shield of 20 absorbs the whole 15 and keeps 5, so only the 7 true damage
                // passes.
                b.state.Armor = new number(20, 2);
                k.UseAttack(a, b);
                Assert.Equal(478 - 7, b.hp);
                Assert.Equal(5, b.state.Armor.n1);
                // With def 100, a skill with no attack values does no damage.
                b.SetDefense(100);
                new skill().UseAttack(a, b);
                Assert.Equal(471, b.hp);
                // a hit past the shield, then past the reflect, loses their value: 15 - 5 + 7
                b.SetDefense(10);
                b.state.Armor = new number(5, 2);
                k.UseAttack(a, b);
                Assert.Equal(454, b.hp);
                b.state.Reflect = new number(5, 2);
                k.UseAttack(a, b);
                Assert.Equal(437, b.hp);
            });
        }

        [Fact]
        public void EffectsTickOncePerTurn()
        {
            Start(Game());
            roles r = null;
            var t = Ui(() =>
            {
                r = GameScripts.GetRole("ally");
                r.SetMp(4);
                var s = r.state;
                s.poison = new number(3, 2); s.bleed = new number(2, 1); s.hot = new number(1, 1);
                s.ArmorPierce = new number(1, 1); s.MagicBurn = new number(1, 1); s.MpRegen = new number(4, 1);
                s.stun = 1; s.Seal = 2; s.hemp = 1; s.Immobilize = 1; s.Armor = new number(9, 1);
                // effect returns a task, which is polled until complete.
                return r.effect();
            });
            WaitFor(() => t.IsCompleted);
            Ui(() =>
            {
                var s = r.state;
                // hp 50 - 3 - 2 + 1; mp 4 + 0.5 (5%) - 1 - 1 + 4
                Assert.Equal(46, r.hp);
                Assert.Equal(6.5, r.mp);
                Assert.Equal(1, s.poison.n2);
                // Each counter drops by one: stun, hemp and Immobilize go from 1 to 0 and Seal
                // from 2 to 1. The shield of 9 with one turn is cleared to 0, and poison keeps one
                // turn.
                Assert.Equal(new double[] { 0, 1, 0, 0, 0 }, new[] { s.stun, s.Seal, s.hemp, s.Immobilize, s.Armor.n1 });
            });
        }

        [Fact]
        public void RoleCommandsReadAndWriteTheRolesTheyName()
        {
            Start(Game());
            // ro addresses the hero set by hero, and ro.state its state; role and state take a
            // role label first. se=1 shows up as Seal 1, and cc=2 stays in state.data.
            Do("hero\thero", "name\t大侠", "brief\t剑客", "ro\tatk=40", "ro\tspeed=3", "ro.state\tse=1", "ro.state\tcc=2",
               "role\twolf\thp=5/30", "state\twolf\tstun=2", "friend\tally");
            Ui(() =>
            {
                Assert.Same(Me, GameScripts.SaveState.ro_obj);
                Assert.Equal("hero", Me.label);
                Assert.Equal(40, Me.atk);
                Assert.Contains("atk=40", Me.data);
                Assert.Contains("name=大侠", Me.data);
                Assert.Equal(3, Me.speed);
                Assert.Contains("cc=2", Me.state.data);
                Assert.Equal("剑客", Me.brief);
                Assert.Equal(1, Me.state.Seal);
                var wolf = GameScripts.roling("wolf");
                Assert.Equal(new double[] { 5, 30, 2 }, new[] { wolf.hp, wolf.MaxHp, wolf.state.stun });
                Assert.Equal("ally", Me.Friend.our.Single().label);
            });
            // ro- drops wolf from the loaded roles, and friend ally - removes the friend.
            Do("ro-\twolf", "friend\tally\t-");
            Ui(() => Assert.DoesNotContain(GameScripts.SaveState.roleing, r => r.label == "wolf"));
            Ui(() => Assert.Empty(Me.Friend.our));
        }

        [Fact]
        public void StatVerbsChangeTheAddressedRole()
        {
            Start(Game());
            // hpa raises max hp by 50, to 150, while hp stays 100, so hp -30 leaves 70. hpm then
            // fills hp to 150.
            Do("hero\thero", "hpa\t50", "hp\t-30");
            Assert.Equal(new double[] { 70, 150 }, Ui(() => new[] { Me.hp, Me.MaxHp }));
            Do("hpm", "mpa\t10", "mp\t-15");
            Assert.Equal(new double[] { 150, 5, 30 }, Ui(() => new[] { Me.hp, Me.mp, Me.MaxMp }));
            // mpa and mpm work the same way for mp (20 - 15 = 5, then 30). atk and def add to the
            // current value.
            Do("mpm", "atk\t5", "def\t3");
            Assert.Equal(new double[] { 30, 35, 3 }, Ui(() => new[] { Me.mp, Me.atk, Me.def }));
            // The d verbs set values outright. Max hp 8 after hp 9 caps hp at 8, and max mp 3 caps
            // the mp of 4 at 3.
            Do("atkd\t1", "defd\t2", "hpd\t9", "mhpd\t8", "mpd\t4", "mmpd\t3", "speed\t2");
            Assert.Equal(new double[] { 1, 2, 8, 8, 3, 3, 2 }, Ui(() => new[] { Me.atk, Me.def, Me.hp, Me.MaxHp, Me.mp, Me.MaxMp, Me.speed }));
        }

        [Fact]
        public void ExpAndLvLevelUpTheHeroAndFriends()
        {
            Start(Game());
            // levels need 50, 100, 150: 300 exp gives three
            Do("hero\thero", "hp\t-50", "exp\t300");
            Ui(() =>
            {
                Assert.Equal(4, Me.lv);
                Assert.Equal(0, Me.exp);
                Assert.Equal(105, Me.MaxHp, 6);
                // Levelling up refills hp to the new max of 105 after the 50 taken first.
                Assert.Equal(Me.MaxHp, Me.hp);
                Assert.Equal(30 + 3 * (1 + 1 / 2.2), Me.atk, 6);
            });
            // lv 1 raises the hero one level, to 5. exp with a label gives it to that friend: 60 -
            // 50 makes level 2 with 10 left.
            Do("lv\t1", "friend\tally", "exp\t60\tally");
            Assert.Equal(5, Ui(() => Me.lv));
            Assert.Equal(new double[] { 2, 10 }, Ui(() => new[] { Me.Friend.our[0].lv, Me.Friend.our[0].exp }));
        }

        [Fact]
        public void SkillsAreLearntAndForgottenByTheAddressedRoleAndLevelWithExp()
        {
            Fight("fr\twolf\tally");
            Press(Keys.OemPipe);
            Spoken("2:友");
            // With the ally selected by |, skill lines address it. slash~3 adds a second slash at
            // level 3, and a repeated plain slash adds nothing.
            Do("skill\tslash~3", "skill\tslash");
            Ui(() =>
            {
                var ally = Fr.our.panel[1];
                Assert.Single(Me.Skill);
                Assert.Equal(2, ally.Skill.Count);
                // 10 + 10 x 0.3 + 10 x 0.4
                Assert.Equal(17, ally.Skill[1].Attack, 6);
                ally.SkillSlots[5] = ally.Skill[0];
                ally.Skill[0].GainExp(100, ally);
                // levels need 10, 40, 90: 100 exp gives two, 50 left
                Assert.Equal(new double[] { 3, 50 }, new[] { ally.Skill[0].lv, ally.Skill[0].exp });
            });
            // skill- removes every slash the ally has and empties the slot that held one.
            Do("skill-\tslash");
            Ui(() => Assert.Empty(Fr.our.panel[1].Skill));
            Ui(() => Assert.Null(Fr.our.panel[1].SkillSlots[5]));
            // a heal for two heals the hero's side from the selected one on
            Press(Keys.Shift | Keys.OemPipe);
            // The heal placed in slot 0 gives 10 to two roles: the hero from 50 to 60 and the ally
            // from 20 to 30, while the wolf's 20 hp is untouched.
            Ui(() => { Me.SetHp(50); Fr.our.panel[1].SetHp(20); Me.SkillSlots[0] = new skill { lv = 1, heal = new number(10, 2), HeightScale = 0 }; });
            Press(Keys.J);
            WaitFor(() => Fr.round == 2);
            Ui(() => Assert.Equal(new double[] { 60, 30, 20 }, new[] { Me.hp, Fr.our.panel[1].hp, Fr.your.obj.hp }));
        }
    }
}
