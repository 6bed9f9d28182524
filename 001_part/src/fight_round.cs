/*
 * Runs a turn-based battle between two role tables, our and your, driven by keys through action. A
 * skill call plays one round in order: the Actor's attack, automatic skills of allies marked
 * Other, ally effects, enemy skills and enemy effects. After that the round counter, cursors and
 * per-round scripts advance. ExecuteAttack resolves one skill over its targets, calling ApplyHit
 * for each hit and removing dead roles. Once the enemy table is empty, finish grants exp, restores
 * the scene and runs the win scripts.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using EditorTools;

namespace 流光游戏编辑器
{
    public class fight_round
    {
        /// <summary>
        /// Gates input: skill acts only while Phase is fight. ExecuteAttack sets it to none, and
        /// the end of a round or a refused player attack sets it back.
        /// </summary>
        public FightState Phase = FightState.fight;
        public enum FightState
        {
            none = 0, fight = 1, block
        }
        /// <summary>
        /// round counts from 1 and advances at the end of skill. round_prop is the number of props
        /// still usable this round; it is reset to 1 each round and lowered by prop.
        /// </summary>
        public int round = 1, round_prop = 1;
        /// <summary>
        /// Scripts that finish runs once the enemy side is empty.
        /// </summary>
        public string[] wins = new string[] { "" };
        public TargetKind scene;
        public EditorTools.table<roles> our, your;
        /// <summary>
        /// Index of the ally last browsed with move_our; ExecuteAttack starts team heals from it.
        /// </summary>
        public int SelectedOurIndex;
        /// <summary>
        /// The role last browsed on either side; the H key describes it.
        /// </summary>
        public roles l_obj;
        /// <summary>
        /// Per-battle text values passed to the win scripts. ExecuteAttack appends each dropped
        /// prop to temp["props"].
        /// </summary>
        private dicts<string, string> temp = new dicts<string, string>("");
        /// <summary>
        /// Whether the acting role may still be switched. set_roles clears it, and each completed
        /// round sets it again.
        /// </summary>
        public bool change = true;
        public double exp;
        public string[] fail;
        public long? tf_round;
        public string[] round_waying, round_ways;
        /// <summary>
        /// The player-controlled role whose skill slots the keys use. Once its hp drops below 1,
        /// the remaining ally and enemy actions of that round are skipped.
        /// </summary>
        public roles Actor;
        public bool show_your = true, show_our = true;
        public fight_round()
        {

        }
        /// <summary>
        /// The first our role becomes Self and Actor, and the rest become Other, which marks them
        /// for automatic skills in skill. Every role gets skill_zero and a scene tag for its side,
        /// and ExecuteAttack uses that tag to pick opponents.
        /// </summary>
        public fight_round(List<roles> our, List<roles> your)
        {
            for (int i = 0; i < our.Count; i++)
            {
                our[i].scene = TargetKind.Team;
                our[i].skill_zero();
                if (i > 0)
                {
                    our[i].our = TargetKind.Other;
                }
                else
                {
                    our[i].our = TargetKind.Self;
                    Actor = our[i];
                }
            }
            foreach (var item in your)
            {
                item.skill_zero();
                item.scene = TargetKind.your;
            }
            this.our = new EditorTools.table<roles>(our);
            this.your = new EditorTools.table<roles>(your);
        }
        /// <summary>
        /// Being async void, callers cannot await the win scripts. Every remaining ally gets the
        /// exp and is marked Other, then the saved player role becomes Self again. The scene,
        /// current role and fighting flag are restored before the win scripts run with temp, and a
        /// map scene re-enters the saved map.
        /// </summary>
        public async void finish()
        {
            foreach (var item in our.panel)
            {
                if (exp != 0)
                {
                    item.EXPS(exp, false);
                }
                item.our = TargetKind.Other;
            }
            GameScripts.SaveState.me.our = TargetKind.Self;
            GameScripts.scene(scene);
            GameScripts.SaveState.ro_obj = GameScripts.SaveState.me;
            GameScripts.SaveState.fighting = false; fail = new[] { "" };
            await GameScripts.action(wins, "\t", temp);
            switch (scene)
            {
                case TargetKind.map:
                    {
                        GameScripts.SaveState.map.enter();
                        break;
                    }
            }
        }
        /// <summary>
        /// 使用道具
        /// </summary>
        public void prop(int p)
        {
            // Uses prop slot p of the player's inventory, limited by round_prop. An empty slot
            // does nothing and costs nothing. After a use, dead roles are removed, and the battle
            // ends if no enemy is left.
            if (GameScripts.SaveState.me.props != null)
            {
                if (this.round_prop != 0)
                {
                    if (GameScripts.SaveState.me.props[p] != null)
                    {
                        GameScripts.SaveState.me.props[p].use();
                        remove();
                        this.round_prop--;
                        if (GameScripts.FightRound.your.panel.Count == 0)
                        {
                            this.finish();
                        }
                    }
                }
                else
                {
                    GameScripts.PlaySound("fight\\cd.ogg");
                }
            }
            else
            {
                GameScripts.PlaySound("null.ogg");
            }
        }
        /// <summary>
        /// 移除死亡角色
        /// </summary>
        public bool remove()
        {
            // Runs backwards so RemoveAt never shifts roles that are not yet checked; e.g.
            // removing index 2 of 4 leaves indexes 0 and 1 in place. Returns true when the enemy
            // table is empty.
            for (int i = this.our.panel.Count - 1; i >= 0; i--)
            {
                if (this.our.panel[i].hp < 1)
                {
                    this.our.panel.RemoveAt(i);
                }
                this.our.move(0);
            }
            for (int i = this.your.panel.Count - 1; i >= 0; i--)
            {
                if (this.your.panel[i].hp < 1)
                {
                    this.your.panel.RemoveAt(i);
                }
                your.move(0);
            }
            if (this.your.count == 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 使用技能
        /// </summary>
        /// <param name="j">技能的索引；-2为使用基础攻击或武器技能；-1为跳过攻击</param>
        public async Task<bool> skill(int j)
        {
            // Returns at once unless Phase is fight. action calls skill without awaiting it, so
            // key presses made while a round is still awaiting end here.
            if (this.Phase != FightState.fight)
            {
                return true;
            }
            skill k;
            // -2 goes to the basic attack below. -1 skips the actor's own attack and goes straight
            // to the other roles' turns.
            if (j != -2)
            {
                if (j != -1)
                {
                    // Each refusal below plays a cue and returns true before anything is spent, so
                    // no round is played.
                    if (Actor.SkillSlots[j] == null)
                    {
                        GameScripts.PlaySound("unskill.ogg");
                        return true;
                    }
                    if (Actor.mp < Actor.SkillSlots[j].mp || Actor.hp < Actor.SkillSlots[j].hp)
                    {
                        new skill().PlaySound("mp.ogg", Actor);
                        return true;
                    }
                    if (Actor.SkillSlots[j].Cooldown.n1 != 0)
                    {
                        GameScripts.PlaySound("fight\\cd.ogg");
                        return true;
                    }
                    // A false from ExecuteAttack stops the round here, so the other roles don't
                    // act; the keys are given back so the player can choose again.
                    if (!await ExecuteAttack(Actor, Actor.SkillSlots[j]))
                    {
                        GameScripts.scene_open();
                        this.Phase = FightState.fight;
                        return false;
                    }
                }
            }
            else
            {
                // The basic attack is a flat skill, replaced by the equipped weapon's skill when
                // that has a label. Its result is not checked, so the round continues even when
                // the attack was stopped.
                k = new skill() { flat = true };
                if (Actor.armed["arms"].skill != null && !string.IsNullOrEmpty(Actor.armed["arms"].skill.label))
                {
                    k = Actor.armed["arms"].skill;
                }
                await ExecuteAttack(Actor, k);
            }
            // Allies marked Other act next, each through its own skill_choice, where -1 means it
            // passes. Checking Actor.hp ends the round early once the player's role is dead.
            for (int i = 0; i < our.panel.Count; i++)
            {
                var me = our.panel[i];
                //判断敌我
                if (this.our.panel.Count != 0 && this.your.panel.Count != 0 && me.our == TargetKind.Other)
                {
                    int ski = me.skill_choice();
                    if (ski != -1)
                    {
                        if (Actor.hp < 1)
                        {
                            return true;
                        }
                        await Task.Delay(150);
                        await ExecuteAttack(me, me.Skill[ski]);
                    }
                }
            }
            // Ongoing effects tick for the allies. The i-- after RemoveAt revisits the index, so
            // the role that slid into it is not skipped; e.g. removing index 1 of 3 moves the old
            // index 2 into 1.
            for (int i = 0; i < this.our.panel.Count; i++)
            {
                await this.our.panel[i].effect();
                if (this.our.panel[i].hp < 1)
                {
                    this.our.panel.RemoveAt(i--);
                    this.our.move(0);
                }
            }
            await Task.Delay(100);
            // Enemies act in the same way, without the Other check, and then their effects tick.
            for (int i = 0; i < this.your.panel.Count; i++)
            {
                var me = your.panel[i];
                if (this.our.panel.Count != 0 && this.your.panel.Count != 0)
                {
                    int ski = me.skill_choice();
                    if (ski != -1)
                    {
                        if (Actor.hp < 1)
                        {
                            return true;
                        }
                        await Task.Delay(150);
                        await ExecuteAttack(me, me.Skill[ski]);
                    }
                }
            }
            await Task.Delay(50);
            for (int i = 0; i < this.your.panel.Count; i++)
            {
                await your.panel[i].effect();
                if (this.your.panel[i].hp < 1)
                {
                    your.panel.RemoveAt(i--);
                    this.your.move(0);
                }
            }
            // scene_open is called only while the player's role is alive.
            if (Actor.hp >= 1)
            {
                GameScripts.scene_open();
            }
            if (this.your.panel.Count == 0)
            {
                finish();
                return true;
            }
            // Advances the round: the counter goes up and one prop use is granted again. move(-l)
            // brings both cursors back to index 0, e.g. with l = 3 it moves by -3. The actor may
            // be switched again.
            this.round++;
            this.round_prop = 1;
            your.move(-your.l);
            our.move(-our.l);
            change = true;
            // Each entry has the form N=scripts and runs when N equals the new round, or every
            // round when N is 0. Because round was already increased, an entry "3=..." fires as
            // soon as the second round ends. The part after = goes through wbh with "|" and is
            // passed to GameScripts.action with "$".
            if (this.round_waying != null)
            {
                foreach (var item in this.round_waying)
                {
                    if (!string.IsNullOrEmpty(item))
                    {
                        var wa = EditorTools.StringUtil.obtain(item, "=");
                        var num = EditorTools.number.parse_long(wa[0]);
                        if (round == num || num == 0)
                        {
                            await GameScripts.action(EditorTools.StringUtil.wbh(wa[1], "|", 0), "$");
                        }
                    }
                }
            }
            this.Phase = FightState.fight;
            return true;
        }
        /// <summary>
        /// 技能攻击
        /// </summary>
        /// <param name="me">攻击者</param>
        /// <param name="k">攻击技能</param>
        public async Task<bool> ExecuteAttack(roles me, skill k)
        {
            // Resolves one skill by me against the opposing table, which is chosen from me.scene.
            // Returns false when the attacker is immobilized or the skill's waying script returns
            // false. Every other outcome returns true, including turns lost to seal or hemp; a
            // false lets skill hand control back for the player's role.
            this.Phase = FightState.none;
            EditorTools.table<roles> you = new EditorTools.table<roles>();
            switch (me.scene)
            {
                case TargetKind.Team:
                    {
                        you = this.your; break;
                    }
                case TargetKind.your:
                    {
                        you = this.our; break;
                    }
            }
            // scene_close is called for every attack. skill calls scene_open after a refused
            // player attack, or when the round ends with the actor alive.
            GameScripts.scene_close();
            if (me.state.Immobilize != 0)
            {
                k.PlaySound("cc.ogg", me);
                await Task.Delay(50);
                return false;
            }
            if (!k.flat)
            {
                k.bf_make(me);
            }
            else
            {
                GameScripts.Play3DSoundForRole(me.getBrowse(), me);
            }
            // Mana and cooldown are charged before the script, seal and hemp checks can stop the
            // attack, so a stopped attack still costs both.
            me.AddMp(-k.mp);
            k.Cooldown.n1 = k.Cooldown.n2;

            if (k.waying != null)
            {
                if (await GameScripts.action(k.waying, "\t", null, me) == false)
                {
                    return false;
                }
            }
            // Seal only blocks mana skills. A jl(50, 100) roll may lower the seal by one, and the
            // attack goes on only if that brings it to zero.
            if (k.mp != 0 && me.state.Seal != 0)
            {
                k.PlaySound("se.ogg", me);
                if (EditorTools.rand.jl(50, 100))
                {
                    me.state.Seal--;
                }
                if (me.state.Seal != 0)
                {
                    return true;
                }
            }
            if (me.state.hemp != 0 && EditorTools.rand.jl(50, 100))
            {
                k.PlaySound("hemp.ogg", me);
                await Task.Delay(50);
                return true;
            }
            await k.u_call(me);
            k.GainExp(1, me, false);
            k.u_atks(me);
            k.u_hot(me);
            k.MergeArmor(me);
            k.MergeReflect(me);
            // When the caster has ArmorPierce, a mana skill may cost the caster ArmorPierce.n1 hp
            // on a jl(50, 100) roll.
            if (me.state.ArmorPierce.n2 != 0 && k.mp != 0)
            {
                if (EditorTools.rand.jl(50, 100))
                {
                    me.AddHp(-me.state.ArmorPierce.n1);
                }
            }
            if (k.heal.n2 == 0)
            {
                k.u_heal(me);
            }
            else
            {
                // Heals heal.n2 roles of the caster's own side; the team's start from the selected
                // ally.
                var mine = me.scene == TargetKind.Team ? this.our : this.your;
                if (me.scene == TargetKind.Team)
                {
                    this.our.l = SelectedOurIndex;
                }
                mine.move(0);
                for (int i = 0; i < k.heal.n2; i++)
                {
                    k.u_heal(mine.obj);
                    mine.move(1);
                }
            }
            k.u_hot(me);
            k.UseMpRegen(me);
            k.UseDefense(me);
            await Task.Delay(k.time);
            // The outer loop runs once per AoeScale step and moves to the next target after each
            // pass. Enemies and AI allies first jump to a random target, while the player's role
            // keeps the one chosen with Tab.
            for (double aoe = 0; aoe < k.AoeScale; aoe++)
            {
                if (me.scene == TargetKind.your || me.our == TargetKind.Other)
                {
                    you.jump(EditorTools.rand.sj(0, you.panel.Count - 1));
                }
                // Makes both.n1 strikes at the current target, each followed by a wait of both.n2
                // ms. A dead target is removed first, and the attack ends early when no target is
                // left.
                for (double both = 0; both < k.both.n1; both++)
                {
                    you.move(0);
                    if (you.obj == null)
                    {
                        return true;
                    }
                    if (you.obj.hp < 1)
                    {
                        you.remove();
                    }
                    if (you.panel.Count == 0)
                    {
                        return true;
                    }
                    if (!k.flat)
                    {
                        k.PlayAttackSound(me);
                    }
                    else
                    {
                        armed ar = me.armed["arms"];
                        if (string.IsNullOrEmpty(ar.voice))
                        {
                            ar.voice = "fist";
                        }
                        GameScripts.bf_wave("armed\\" + ar.getVoice("wave"), me, k);
                    }
                    await Task.Delay((int)k.both.n2);
                    // even sets the hits per strike and the gap between them; without it, one hit
                    // with a 75 ms gap is used. Hitting stops as soon as the target dies.
                    EditorTools.number evenk = k.even;
                    if (evenk is null)
                    {
                        evenk = new EditorTools.number(1, 75);
                    }
                    for (double even = 0; even < evenk.n1; even++)
                    {
                        GameScripts.freeAdd();
                        await ApplyHit(k, me, you.obj);
                        if (you.obj.hp < 1)
                        {
                            break;
                        }
                        if (even < evenk.n1 && evenk.n1 > 1)
                        {
                            await Task.Delay((int)evenk.n2);
                        }
                    }
                    // On a kill, the attacker gets the target's exp and enemy drops are added. The
                    // skill then gains 1 + lv/10 exp, e.g. 3.5 for a level 25 target, before dead
                    // roles are removed from both tables.
                    if (you.obj.hp < 1)
                    {
                        await Task.Delay(50);
                        if (you.obj.exp != 0)
                        {
                            me.EXPS(you.obj.exp, false);
                        }
                        if (you.obj.scene == TargetKind.your)
                        {
                            foreach (var item in you.obj.prop)
                            {
                                // Each drop entry goes through GameScripts.replace and is split;
                                // d[0] is the prop name and d[1] its count, with an empty count
                                // taken as 1. Nonzero counts are added to temp["props"] as "、"
                                // plus name, "x" and count.
                                var d = EditorTools.StringUtil.wbh(EditorTools.StringUtil.sjs(GameScripts.replace(item), ",", '[', ']'), "~", 1);
                                if (d[0] != "")
                                {
                                    if (d[1] == "")
                                    {
                                        d[1] = "1";
                                    }
                                    double num = EditorTools.number.parse(d[1]);
                                    GameScripts.AddProp(d[0], num);
                                    if (num != 0)
                                    {
                                        temp["props"] += "、" + d[0] + "x" + num;
                                    }
                                }
                            }
                        }
                        k.GainExp(1 + you.obj.lv / 10.0, me, false);
                        remove();
                    }
                    you.move(0);
                }
                you.move(1);
            }
            return true;
        }
        /// <summary>
        /// 伤害辅助
        /// </summary>
        public async Task ApplyHit(skill k, roles me, roles you)
        {
            // Applies one hit from me on you. A stunned attacker may miss on a jl(50, 100) roll,
            // dealing no damage or effects. Otherwise the hit sound plays, the skill gains 1 exp,
            // damage is dealt and the status effects are applied in a fixed order.
            if (me.state.stun != 0 && EditorTools.rand.jl(50, 100))
            {
                k.PlaySound("stun1.ogg", you);
                await Task.Delay(75);
                return;
            }
            if (!k.flat)
            {
                k.PlayInSound(you);
            }
            else
            {
                armed ar = me.armed["arms"];
                // An unarmed role's weapon voice is set to "fist" and kept, so later sounds use it
                // too.
                if (string.IsNullOrEmpty(ar.voice))
                {
                    ar.voice = "fist";
                }
                GameScripts.Play3DSoundForRole("armed\\" + ar.getVoice("in"), you);
            }
            k.GainExp(1, me, false);
            await k.UseAttack(me, you);
            k.u_poison(me, you);
            k.UseArmorPierce(me, you);
            k.u_bleed(me, you);
            k.UseMagicBurn(me, you);
            k.u_hemp(me, you);
            k.u_stun(me, you);
            k.UseImmobilize(me, you);
            k.UseSeal(me, you);
        }
        /// <summary>
        /// Steps the ally cursor by value and announces the 1-based position and name. hp and mp
        /// are truncated to whole numbers, and omitted when show_our is off. Its sounds use 5 and
        /// enemy browsing uses -5 as the second Play3DSound argument. The chosen ally becomes the
        /// current role and the heal start.
        /// </summary>
        public void move_our(int value)
        {
            if (our.obj == null)
            {
                return;
            }
            this.our.move(value);
            string hp = $"\nhp{(long)this.our.obj.hp}/{(long)this.our.obj.MaxHp}；\nmp{(long)this.our.obj.mp}/{(long)this.our.obj.MaxMp}。";
            if (!this.show_our)
            {
                hp = "";
            }
            GameScripts.SpeakText($"{this.our.l + 1}:{this.our.obj.name}；" + hp);
            GameScripts.Play3DSound("fight\\tab.ogg", 5);
            GameScripts.Play3DSound(this.our.obj.getBrowse(), 5);
            this.SelectedOurIndex = this.our.l;
            GameScripts.SaveState.ro_obj = our.obj;
            this.l_obj = our.obj;
        }
        /// <summary>
        /// Gives the same announcement for the enemy side, with hp only and show_your as the
        /// switch. The heal start index is left unchanged.
        /// </summary>
        public void move_your(int value)
        {
            if (your.obj == null)
            {
                return;
            }
            this.your.move(value);
            string hp = $"\nhp{(long)this.your.obj.hp}/{(long)this.your.obj.MaxHp}。";
            if (!this.show_your)
            {
                hp = "";
            }
            GameScripts.SpeakText($"{this.your.l + 1}:{this.your.obj.name}；" + hp);
            GameScripts.Play3DSound("fight\\tab.ogg", -5);
            GameScripts.Play3DSound(this.your.obj.getBrowse(), -5);
            GameScripts.SaveState.ro_obj = your.obj;
            this.l_obj = your.obj;
        }
        /// <summary>
        /// Makes the browsed ally the Actor and Self, and marks every other ally Other, so they act
        /// automatically in skill. No further switch is allowed until the round ends.
        /// </summary>
        public void set_roles()
        {
            Actor = this.our.obj;
            GameScripts.Play3DSound("set.ogg", 5);
            GameScripts.Play3DSoundForRole(Actor.getBrowse(), Actor);
            change = false;
            Actor.our = TargetKind.Self;
            for (int i = 0; i < this.our.panel.Count; i++)
            {
                if (i != this.our.l)
                {
                    this.our.panel[i].our = TargetKind.Other;
                }
            }
        }
        public void action(Keys k)
        {
            switch (k)
            {
                case Keys.Tab:
                    {
                        this.move_your(1);
                        break;
                    }
                case Keys.OemPipe:
                    {
                        this.move_our(1);
                        break;
                    }
                case Keys.Shift | Keys.OemPipe:
                    {
                        this.move_our(-1);
                        break;
                    }
                case Keys.Control | Keys.OemPipe:
                    {
                        if (this.change == true)
                        {
                            set_roles();
                        }
                        break;
                    }
                case Keys.Shift | Keys.Tab:
                    {
                        this.move_your(-1);
                        break;
                    }
                case Keys.G:
                    {
                        GameScripts.SpeakText($"第{this.round}回合");
                        GameScripts.PlaySound("fight\\g.ogg");
                        break;
                    }
                case Keys.J:
                    {
                        this.skill(0);
                        break;
                    }
                case Keys.K:
                    {
                        this.skill(1);
                        break;
                    }
                case Keys.L:
                    {
                        this.skill(2);
                        break;
                    }
                case Keys.U:
                    {
                        this.skill(3);
                        break;
                    }
                case Keys.I:
                    {
                        this.skill(4);
                        break;
                    }
                case Keys.O:
                    {
                        this.skill(5);
                        break;
                    }
                case Keys.Control | Keys.Q:
                    {
                        GameScripts.scene_close();
                        this.skill(-1);
                        break;
                    }
                case Keys.F5:
                    {
                        GameScripts.skillsMe(Actor, "", "");
                        break;
                    }
                case Keys.F:
                    {
                        GameScripts.PlaySound("fight\\g.ogg");
                        GameScripts.SpeakText($"物品行动力：{this.round_prop}");
                        break;
                    }
                case Keys.H:
                    {
                        if (this.l_obj != null)
                        {
                            GameScripts.PlaySound("fight\\g.ogg");
                            GameScripts.SpeakText(this.l_obj.Describe());
                        }
                        break;
                    }
                case Keys.Space:
                    {
                        this.skill(-2);
                        break;
                    }
                case Keys.D1:
                    {
                        this.prop(0);
                        break;
                    }
                case Keys.D2:
                    {
                        this.prop(1);
                        break;
                    }
                case Keys.D3:
                    {
                        this.prop(2);
                        break;
                    }
                case Keys.D4:
                    {
                        this.prop(3);
                        break;
                    }
                case Keys.D5:
                    {
                        this.prop(4);
                        break;
                    }
                case Keys.D6:
                    {
                        this.prop(5);
                        break;
                    }
                case Keys.D7:
                    {
                        this.prop(6);
                        break;
                    }
                case Keys.D8:
                    {
                        this.prop(7);
                        break;
                    }
                case Keys.D9:
                    {
                        this.prop(8);
                        break;
                    }
                case Keys.D0:
                    {
                        this.prop(9);
                        break;
                    }
            }
        }
    }
}
