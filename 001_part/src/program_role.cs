/*
 * Editor screen for the game's role list, built on programs<roles> like the panel editor. ADD
 * prompts for each field of a new role and parses its data. move announces each role with its
 * level and brief. action supplies the edit and create callbacks and adds shortcuts that copy or
 * run role commands for the selected role.
 */
using EditorTools;
using System;
using System.Windows.Forms;

namespace 流光游戏编辑器
{
    public class program_role : programs<roles>
    {
        public program_role()
        {
            Cursor.panel = GameScripts.Game.role;
            Cursor.move(0);
        }

        /// <summary>
        /// The label suggestion uses Cursor.count + 1, so with two roles it offers 角色3; the name
        /// defaults to the label. data goes through GameScripts.writes, and birth then parses it.
        /// </summary>
        public roles ADD()
        {
            roles roles = new roles();
            roles.label = window.write(string.Format("角色{0}", Cursor.count + 1), "新角色的标签");
            roles.name = window.write(roles.label, roles.label + "的名称");
            roles.voice = window.write("", "请输入角色的音效");
            roles.brief = window.write("", "请输入角色的简介");
            roles.data = GameScripts.writes(roles.data, roles.label + "原始数据");
            roles.birth();
            return roles;
        }

        /// <summary>
        /// Ignores the voice and newLabel passed in: the voice is always "role", and the label text
        /// appends the level and then the brief. For example, lv 5 gives "；\nlv：5；\n" followed by
        /// the brief.
        /// </summary>
        public override bool move(int value, bool bf = true, bool label = true,string voice="", Func<roles,string> newLabel=null)
        {
            return base.move(value, bf, label,"role",(roles o)=>{
                return string.Format("；\nlv：{0}；\n", o.lv)+o.brief;
            });
        }

        public override void action(Keys keyData, Action enter = null, Func<roles> newObj = null)
        {
            base.action(keyData, delegate
            {
                Cursor.obj.data = window.writes(Cursor.obj.data, Cursor.obj.label + "编辑", GameScripts.plans);
                Cursor.obj.birth();
            }, () => ADD());
            // The Shift combos copy a tab-separated command line with the role label, using "fr",
            // "role", "hero" or "friend". The matching Control combos run the "hero", "friend" and
            // "fr" commands at once, with Control+E adding ".next" to the label. Control+Q also
            // plays the role's getBrowse sound.
            switch (keyData)
            {
                case Keys.E | Keys.Shift:
                    if (Cursor.obj != null)
                    {
                        total.copy("fr\t" + Cursor.obj.label);
                    }
                    break;
                case Keys.C | Keys.Shift:
                    if (Cursor.obj != null)
                    {
                        total.copy("role\t" + Cursor.obj.label);
                    }
                    break;
                case Keys.Q | Keys.Shift:
                    if (Cursor.obj != null)
                    {
                        total.copy("hero\t" + Cursor.obj.label);
                    }
                    break;
                case Keys.W | Keys.Shift:
                    if (Cursor.obj != null)
                    {
                        total.copy("friend\t" + Cursor.obj.label);
                    }
                    break;
                case Keys.Q | Keys.Control:
                    if (Cursor.obj != null)
                    {
                        GameScripts.action("hero\t"+Cursor.obj.label);
                        GameScripts.PlaySound(Cursor.obj.getBrowse());
                    }
                    break;
                case Keys.W | Keys.Control:
                    if (Cursor.obj != null)
                    {
                        GameScripts.action("friend\t" + Cursor.obj.label);
                    }
                    break;
                case Keys.E | Keys.Control:
                    if(Cursor.obj !=null)
                    {
                        GameScripts.action("fr\t" + Cursor.obj.label+".next");
                    }
                    break;
                case Keys.B | Keys.Control:
                    setBrief();
                    break;
            }
        }
    }
}
