/*
 * Runs the game window. On load it starts GameScripts loading and polls until `loaded` is set,
 * then calls `background` if `password_bool` returns true. Every key press passes through
 * `ProcessCmdKey`, which records the key in keyclass and routes it through `use_key`; key releases
 * go to `keyclass.up`. `use_key` gives the key to the overlay named by `SaveState.scene_temp` when
 * that value matches one of its cases, and otherwise to the scene named by `SaveState.scene`. The
 * static `fw` holds the most recently constructed window so that clock can marshal script runs
 * onto its thread.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace 流光游戏编辑器
{
    /// <summary>
    /// 游戏窗口：加载游戏，把每个按键交给当前界面
    /// </summary>
    public class Form1 : Form
    {
        /// <summary>
        /// Assigned in the constructor; clock.elapsed reads it to BeginInvoke timer scripts onto
        /// this window's UI thread.
        /// </summary>
        public static Form1 fw;
        private PictureBox pictureBox = new PictureBox();

        public Form1()
        {
            fw = this;
            Text = "流光";
            ClientSize = new Size(800, 450);
            Controls.Add(pictureBox);
            Load += Form1_Load;
            KeyUp += (s, e) => keyclass.up(e.KeyCode);
            FormClosed += (s, e) =>
            {
                GameScripts.ShutdownAsync();
                GameScripts.dispose();
            };
        }

        /// <summary>
        /// draw 指令的画面
        /// </summary>
        public PictureBox picture()
        {
            return pictureBox;
        }

        /// <summary>
        /// The handler is async void so the loop can yield: `Task.Delay` lets the UI thread keep
        /// pumping messages while loading proceeds, and `loaded` is checked about every 50 ms.
        /// </summary>
        private async void Form1_Load(object sender, EventArgs e)
        {
            GameScripts.loading();
            // loading 完成时把 loaded 置为真
            while (!GameScripts.loaded)
            {
                await Task.Delay(50);
            }
            if (GameScripts.password_bool())
            {
                GameScripts.background();
            }
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Masking with `KeyCode` strips modifier bits, so keyclass records Ctrl+S as plain S,
            // while `use_key` still receives the full keyData with modifiers.
            keyclass.down(keyData & Keys.KeyCode);
            use_key(keyData);
            // Returning true marks every key as handled, so child controls and default form
            // processing, such as Tab focus moves, never see it.
            return true;
        }

        /// <summary>
        /// 按键交给最上层界面（弹出面板、菜单、背包等），否则交给当前场景
        /// </summary>
        public void use_key(Keys k)
        {
            // Until `scene_no` is true, no key reaches any overlay or scene.
            if (!GameScripts.scene_no)
            {
                return;
            }
            saves sv = GameScripts.SaveState;
            // Overlays take priority: each matched case returns, so the scene underneath gets
            // nothing. A `scene_temp` value not listed here, such as None, falls through to the
            // scene switch.
            switch (sv.scene_temp)
            {
                case TargetKind.panel:
                    // The panel overlay uses `panelPrev`, which is a separate object from
                    // `sv.panel` used by the panel scene below.
                    sv.panelPrev.action(k);
                    return;
                case TargetKind.show:
                    sv.show.action(k);
                    return;
                case TargetKind.prop:
                    GameScripts.PropBag.action(k);
                    return;
                case TargetKind.armed:
                    GameScripts.ArmedBag.action(k);
                    return;
                case TargetKind.armeds:
                    GameScripts.ArmedColumn.action(k);
                    return;
                case TargetKind.skill:
                    GameScripts.SkillBag.action(k);
                    return;
                case TargetKind.friend:
                    sv.me.Friend.action(k);
                    return;
            }
            // A scene value not listed here drops the key silently.
            switch (sv.scene)
            {
                case TargetKind.plot:
                    sv.plot.action(k);
                    break;
                case TargetKind.panel:
                    sv.panel.action(k);
                    break;
                case TargetKind.map:
                    sv.map.action(k);
                    break;
                case TargetKind.Front:
                    GameScripts.FightRound.action(k);
                    break;
                case TargetKind.stoory_plot:
                    GameScripts.CurrentStory.action(k);
                    break;
            }
        }
    }
}
