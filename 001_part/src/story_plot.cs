/*
 * Browses the story plot list kept in GameScripts.SaveState.story_plot, where each entry is a
 * tuple of five strings. Each move speaks Item1 and then plays Item2 from the plot folder (or
 * plot.ogg when empty), Item3 as background music, Item4 as a loop and Item5 as dubbing. Escape
 * returns to the scene given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using EditorTools;
namespace 流光游戏编辑器
{
    public class story_plot
    {
        public TargetKind scene;
        /// <summary>
        /// Switches to the plot scene and keeps the caller's scene for Escape. It creates an empty
        /// saved list when none exists, so Cursor always receives a list.
        /// </summary>
        public story_plot(TargetKind scene)
        {
            GameScripts.scene(TargetKind.stoory_plot, false);
            this.scene = scene;
            if (GameScripts.SaveState.story_plot == null)
            {
                GameScripts.SaveState.story_plot = new List<Tuple<string, string, string, string, string>>();
            }

            Cursor.panel = GameScripts.SaveState.story_plot;
        }
        public table<Tuple<string, string, string, string, string>> Cursor = new table<Tuple<string, string, string, string, string>>();

        public void move(int value) {
            if (Cursor == null) { Cursor = new table<Tuple<string, string, string, string, string>>(); }
            // When the step is rejected nothing plays, not even a boundary sound.
            if (Cursor.limit(value)) { return; }
            Cursor.move(value);
            GameScripts.SpeakText(Cursor.obj.Item1);
            if (!String.IsNullOrEmpty(Cursor.obj.Item2))
            {
                GameScripts.PlaySound(@"plot\" + Cursor.obj.Item2, 0, 0, false);
            }
            else
            {
                GameScripts.PlaySound(@"plot\plot.ogg", 0, 0, false);
            }
            if (!String.IsNullOrEmpty(Cursor.obj.Item3))
            {
                GameScripts.bgm(Cursor.obj.Item3);
            }
            if(!String.IsNullOrEmpty(Cursor.obj.Item4))
            {
                GameScripts.PlayLoopOrDefault(Cursor.obj.Item4);
            }
            GameScripts.PlayDubbing(Cursor.obj.Item5);

        }
        /// <summary>
        /// Unlike the list editor's jump, this announces right away with no delay.
        /// </summary>
        public void jump(int value) { if (Cursor == null) { Cursor = new table<Tuple<string, string, string, string, string>>(); } Cursor.jump(value);move(0); }
        public void action(Keys keyData) {
            switch (keyData)
            {
                case Keys.Escape:
                    GameScripts.scene(scene, false);
                    GameScripts.PlaySound("map.ogg", 0, 0, false);
                    break;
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
                    jump(Cursor.length);
                    break;
                case Keys.Prior:
                    move(-10);
                    break;
                case Keys.Next:
                    move(10);
                    break;
                case Keys.Space:
                    // Space replays the current entry's text and sounds without moving.
                    move(0);
                    break;
            }
        }
    }
}
