/*
 * Implements the item bag screen over the player's bag list. browse_list handles movement and
 * Escape. Space speaks the name, count and brief; Enter uses the item and then re-seats the
 * cursor; the number keys put the current item into a quick slot.
 */
using System.Windows.Forms;

namespace 流光游戏编辑器
{
    /// <summary>
    /// 物品背包（玩家的 bag）：上下浏览，回车使用，数字键1到0放入战斗快捷栏，Esc 返回
    /// </summary>
    public class bag : browse_list<ItemData>
    {
        /// <summary>
        /// The cursor wraps the live bag list of the player at construction time, so removals made
        /// by ItemData.ADD show up here.
        /// </summary>
        public bag() : base(GameScripts.SaveState.me.bag)
        {
        }

        protected override void say()
        {
            if (cursor.obj == null)
            {
                GameScripts.SpeakText("没有物品");
                return;
            }
            GameScripts.SpeakText($"{cursor.obj.name}，{cursor.obj.many}个");
            cursor.obj.bf_move();
        }

        public async void action(Keys k)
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
                        GameScripts.SpeakText($"{cursor.obj.name}，{cursor.obj.many}个；\n{cursor.obj.brief}");
                    }
                    break;
                case Keys.Return:
                    if (cursor.obj != null)
                    {
                        GameScripts.SpeakText("使用" + cursor.obj.name);
                        // The cursor is re-seated only after the whole item script has finished.
                        await cursor.obj.use();
                        // 用完的物品已离开背包，光标落到相邻一项
                        cursor.jump(cursor.l);
                    }
                    break;
                case Keys.D1:
                case Keys.D2:
                case Keys.D3:
                case Keys.D4:
                case Keys.D5:
                case Keys.D6:
                case Keys.D7:
                case Keys.D8:
                case Keys.D9:
                case Keys.D0:
                    if (cursor.obj != null)
                    {
                        // D1 是第1格，D0 是第10格
                        int slot = (k - Keys.D1 + 10) % 10;
                        // `props` indexes run from 0 to 9. For D0, (-1+10)%10 = 9, which is spoken
                        // as slot 10. Whatever the slot held is overwritten, and one item may fill
                        // several slots.
                        GameScripts.SaveState.me.props[slot] = cursor.obj;
                        GameScripts.SpeakText($"{cursor.obj.name}放入快捷栏{slot + 1}");
                    }
                    break;
            }
        }
    }
}
