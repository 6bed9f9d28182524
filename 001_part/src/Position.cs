/*
 * Holds a labelled map coordinate that converts to and from tab-separated text and can loop a
 * sound on a clock through its own player.
 */
using EditorTools;

namespace 流光游戏编辑器
{
    [System.Serializable]
    public class Position : every<Position>
    {
        public string data;
        public string label;
        public int x,y,xx,yy;
        public bool finish;
        [System.NonSerialized]
        public bool func_tf;
        public clock tm;
        /// <summary>
        /// Clock interval of the marker's voice, in milliseconds.
        /// </summary>
        public int length;
        public bass player = new bass();
        public Position() { }
        public Position(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
        public Position(string label, int x, int y)
        {
            this.label = label;
            this.x = x;
            this.y = y;
        }

        public string lxy_toString()
        {
            return $"{label}\t{x}\t{y}";
        }
        /// <summary>
        /// Reads text in the label, x, y tab-separated form that lxy_toString writes; coordinates
        /// are parsed as numbers and truncated to int.
        /// </summary>
        public Position lxy_toXy(string text)
        {
            var tx = new ArgSplitter(text, "\t", 0.0);
            label = tx[0];
            x = (int)tx.n[1];
            y = (int)tx.n[2];
            return this;
        }
        /// <summary>
        /// Each clock tick plays the marker's voice from the sound folder; GameMap starts this once
        /// per marker.
        /// </summary>
        public void setClockSign()
        {
            tm = new clock(label, length, new string[] { "" }, () =>
            {
                player.bf(GameScripts.prefixs() + "sound\\" + voice);
            });
        }
    }
}
