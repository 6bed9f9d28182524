using EditorTools;
using System.Windows.Forms;

namespace 流光游戏编辑器
{
    /// <summary>
    /// 物品背包（玩家的 bag）：上下浏览，回车使用，数字键1到0放入战斗快捷栏，Esc 返回
    /// </summary>
    public class bag
    {
        public string back_voice = "";
        private bool fresh = true;
        private table<ItemData> cursor = new table<ItemData>(GameScripts.SaveState.me.bag);

        private void say()
        {
            if (cursor.obj == null)
            {
                GameScripts.SpeakText("没有物品");
                return;
            }
            GameScripts.SpeakText($"{cursor.obj.name}，{cursor.obj.many}个");
            cursor.obj.bf_move();
        }

        private void move(int value)
        {
            // 打开后的第一次上下键先读当前项
            if (fresh)
            {
                fresh = false;
                value = 0;
            }
            if (cursor.count != 0 && cursor.limit(value))
            {
                return;
            }
            cursor.move(value);
            say();
        }

        private void jump(int value)
        {
            cursor.jump(value);
            say();
        }

        public async void action(Keys k)
        {
            switch (k)
            {
                case Keys.Up:
                    move(-1);
                    break;
                case Keys.Down:
                    move(1);
                    break;
                case Keys.Home:
                    jump(0);
                    break;
                case Keys.End:
                    jump(cursor.length);
                    break;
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
                        GameScripts.SaveState.me.props[slot] = cursor.obj;
                        GameScripts.SpeakText($"{cursor.obj.name}放入快捷栏{slot + 1}");
                    }
                    break;
                case Keys.Escape:
                    GameScripts.SaveState.scene_temp = TargetKind.None;
                    if (!string.IsNullOrEmpty(back_voice))
                    {
                        GameScripts.PlaySound(back_voice);
                    }
                    break;
            }
        }
    }
}
