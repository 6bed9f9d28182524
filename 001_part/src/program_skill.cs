/*
 * Edits the game's skill list in a cursor panel. ADD asks for every field in turn with default
 * answers and builds the skill from its data text. action passes an edit step and ADD to the base
 * handler, then adds shortcuts to copy, describe, learn and preview a skill.
 */
using EditorTools;
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace 流光游戏编辑器
{
    public class program_skill : programs<skill>
    {
        int n;
        public program_skill()
        {
            Cursor.panel = GameScripts.Game.skill;
            Cursor.move(0);
        }
        public skill ADD()
        {
            skill sk = new skill();
            sk.label = window.write("技能" + (Cursor.panel.Count + 1), "请输入");
            sk.name = window.write(sk.label, "请输入技能的名称");
            sk.brief = window.write(sk.brief, "请输入技能的简介");
            sk.voice = window.write(sk.voice, "请输入技能的音效");
            // Numeric answers go through number.parse, so the defaults shown, such as 75, are the
            // values kept when the prompt is left unchanged.
            sk.time = (int)number.parse(window.write("75", "请输入技能的出招时长"));
            sk.both.n1 = number.parse(window.write("1", "请输入此技能的连击次数"));
            sk.both.n2 = number.parse(window.write("75", "请输入此技能的连击时长"));
            sk.even.n1 = number.parse(window.write("1", "请输入技能的命中次数"));
            sk.even.n2 = number.parse(window.write("75", "请输入技能的命中间隔"));
            sk.mp = number.parse(window.write("0", "请输入技能的mp消耗"));
            sk.hp = number.parse(window.write("0", "请输入技能的hp消耗"));
            sk.Attack = number.parse(window.write("1", "请输入技能的攻击力"));
            sk.data = window.writes(sk.data, "数据初始化", GameScripts.plans);
            sk.birth("\t");
            return sk;

        }
        public override async void action(Keys keyData, Action enter = null, Func<skill> newObj = null)
        {
            base.action(keyData, () =>
            {
                // Editing rewrites the data text and rebuilds the skill from it with the tab
                // separator, as ADD does.
                Cursor.obj.data = window.writes(Cursor.obj.data, Cursor.obj.label + "编辑", GameScripts.plans);
                Cursor.obj.birth("\t");
            }, ADD);
            switch (keyData)
            {
                case Keys.C | Keys.Shift:
                    //复制
                    if (Cursor.obj != null)
                    {
                        total.copy("skill\t" + Cursor.obj.label);
                    }
                    break;
                case Keys.B | Keys.Control://简介
                    setBrief();
                    break;
                case Keys.B | Keys.Shift://自定义
                    if (Cursor.obj != null)
                    {
                        Cursor.obj.show_brief = window.combo("请选择是否全自定义" + Cursor.obj.label + "简介");
                    }
                    break;
                case Keys.Q | Keys.Control: //学习
                    if (Cursor.obj != null)
                    {
                        GameScripts.skill_learn(Cursor.obj.label);
                        GameScripts.bf_play("st.dat");
                    }
                    break;
                case Keys.W | Keys.Control:
                    if (Cursor.obj != null)
                    {
                        skill sk = Cursor.obj;
                        // Previews timing: the cast sound, a wait of time ms, then for each
                        // AoeScale round both.n1 combo sounds, each followed by even.n1 hit
                        // sounds.
                        GameScripts.Play3DSound("skill\\" + sk.getVoice("make"), 7);
                        await Task.Delay(sk.time);
                        double aoe = 0;
                        while (aoe < sk.AoeScale)
                        {
                            double both = 0;
                            while (both < sk.both.n1)
                            {
                                GameScripts.PlayMovingSoundAsync("skill\\" + sk.getVoice("atk"), (int)sk.both.n2, 10, -5);
                                await Task.Delay((int)sk.both.n2);
                                if (sk.even == null)
                                {
                                    sk.even = new number(1, 75);
                                }
                                double even = 0;
                                while (even < sk.even.n1)
                                {
                                    GameScripts.freeAdd();
                                    GameScripts.Play3DSound("skill\\" + sk.getVoice("in"), -5);
                                    // The wait follows every hit when even.n1 is above 1: time 75,
                                    // both (1, 75) and even (2, 75) give cast, 75, atk, 75, in,
                                    // 75, in, 75 ms.
                                    if (even < sk.even.n1 && sk.even.n1 > 1)
                                    {
                                        await Task.Delay((int)sk.even.n2);
                                    }
                                    even++;
                                }
                                both++;
                            }
                            aoe++;
                        }
                    }
                    break;
                case Keys.N:
                    GameScripts.SpeakText(n);
                    break;
            }


        }
    }
}
