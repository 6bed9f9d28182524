/*
 * Holds an item that the player can own and use. ADD changes the count; once the count reaches
 * zero or below, it clamps it to 0, removes the item from the player's bag and clears every quick
 * slot that holds it. `use` spends one and runs the item's `waying` script, split on tabs, for the
 * player. The voice and browse helpers build sound paths under the "prop" kind.
 */
using System;
using System.Threading.Tasks;

namespace 流光游戏编辑器
{
    /// <summary>
    /// 物品。waying 是使用时执行的脚本，many 是持有数量
    /// </summary>
    [Serializable]
    public class ItemData : every<ItemData>
    {
        public long many;

        /// <summary>
        /// 增减数量；减到0时移出玩家背包和快捷栏
        /// </summary>
        public void ADD(double value)
        {
            // The cast truncates toward zero: ADD(2.7) adds 2 and ADD(-0.5) adds nothing.
            many += (long)value;
            if (many > 0)
            {
                return;
            }
            many = 0;
            roles me = GameScripts.SaveState.me;
            me.bag.Remove(this);
            // Slots are compared by reference, so every slot holding this same object is cleared,
            // duplicates included.
            for (int i = 0; i < me.props.Length; i++)
            {
                if (me.props[i] == this)
                {
                    me.props[i] = null;
                }
            }
        }

        public void losing(long value)
        {
            ADD(-value);
        }

        public string getVoice(string folder)
        {
            return get_Voice("prop", folder);
        }

        public string getBrowse()
        {
            return get_browse("prop");
        }

        public void bf_move()
        {
            GameScripts.PlaySound(getBrowse());
        }

        /// <summary>
        /// 用掉一个并执行物品脚本；数量为0时只播放null.ogg
        /// </summary>
        public async Task use()
        {
            if (many <= 0)
            {
                GameScripts.PlaySound("null.ogg");
                return;
            }
            // The count drops before the script runs, so when the last item is used it is already
            // out of the bag while its own script runs.
            losing(1);
            await GameScripts.action(waying, "\t", null, GameScripts.SaveState.me);
        }
    }
}
