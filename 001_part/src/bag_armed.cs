/*
 * Implements the equipment bag screen over the player's armeds list. browse_list handles movement;
 * Space speaks Describe, and Enter wears the current item. Wearing swaps the item into its part
 * slot and moves any previously worn item back to the list. It calls AddHp(0) and AddMp(0), then
 * runs the old item's off script before the new item's wear script.
 */
using System.Windows.Forms;

namespace 流光游戏编辑器
{
    /// <summary>
    /// 装备背包（玩家的 armeds）：上下浏览，回车穿上（替下的装备回到背包），Esc 返回
    /// </summary>
    public class bag_armed : browse_list<armed>
    {
        public bag_armed() : base(GameScripts.SaveState.me.armeds)
        {
        }

        protected override void say()
        {
            if (cursor.obj == null)
            {
                GameScripts.SpeakText("没有装备");
                return;
            }
            GameScripts.SpeakText($"{cursor.obj.name}，{armed_column.title(cursor.obj.part)}");
            GameScripts.PlaySound(cursor.obj.get_browse("armed"));
        }

        /// <summary>
        /// 穿到它的部位；原来的装备先执行 off 脚本并回到背包，再执行新装备的 wear 脚本
        /// </summary>
        private async void wear()
        {
            roles me = GameScripts.SaveState.me;
            armed ar = cursor.obj;
            // An item whose part is not a slot of the player is refused without changing anything.
            if (!me.armed.ContainsKey(ar.part))
            {
                GameScripts.SpeakText("无法穿戴");
                return;
            }
            armed old = me.armed[ar.part];
            // The new item leaves the list before the old one is appended, so the old item lands
            // at the end of armeds.
            me.armeds.Remove(ar);
            me.armed[ar.part] = ar;
            // A blank slot has an empty label, so nothing is put back into the list.
            bool had = !string.IsNullOrEmpty(old.label);
            if (had)
            {
                me.armeds.Add(old);
            }
            me.AddHp(0);
            me.AddMp(0);
            // The worn item has left the list, so the cursor is re-seated on a neighbouring entry.
            cursor.jump(cursor.l);
            GameScripts.SpeakText("穿上" + ar.name + (had ? "，卸下" + old.name : ""));
            if (had)
            {
                await GameScripts.action(old.off, "\t", null, me, null, null, old);
            }
            await GameScripts.action(ar.wear, "\t", null, me, null, null, ar);
        }

        public void action(Keys k)
        {
            if (browse(k))
            {
                return;
            }
            switch (k)
            {
                case Keys.Space:
                    if (cursor.obj != null)
                    {
                        GameScripts.SpeakText(cursor.obj.Describe());
                    }
                    break;
                case Keys.Return:
                    if (cursor.obj != null)
                    {
                        // Not awaited, so the key handler returns before the scripts finish.
                        wear();
                    }
                    break;
            }
        }
    }
}
